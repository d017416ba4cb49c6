/*
 * Exposes the bound collection's Completion as a float, yielding 0 when nothing is bound.
 */
using ZALVETIA.Essentials;

namespace ZALVETIA.GameCollections
{
	public class GameCollectionToCompletionBinding : BindingToBinding<GameCollection, float>
	{
		protected override float GetData ()
		{
			if (!Source.IsBound) {
				return 0.0f;
			}
			return Source.Data.Completion;
		}
	}
}
