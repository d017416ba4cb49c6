/*
 * Shows the element while the bound collection is Completed. When unbound, visibility takes the
 * inherited invert value.
 */
using ZALVETIA.Essentials;

namespace ZALVETIA.GameCollections
{
	public class GameCollectionCompletedVisibility : Visibility<IBinding<GameCollection>>
	{
		protected override void OnServiceChanged ()
		{
			base.OnServiceChanged ();
			if (!Source.IsBound) {
				SetVisible (invert);
				return;
			}
			SetVisible (Source.Data.Completed);
		}
	}
}
