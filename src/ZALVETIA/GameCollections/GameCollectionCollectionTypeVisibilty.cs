/*
 * Shows the element only when the bound collection's Type equals visibleOn. When nothing is bound,
 * visibility is set to the inherited invert value.
 */
using ZALVETIA.Essentials;
using UnityEngine;

namespace ZALVETIA.GameCollections
{
	public class GameCollectionCollectionTypeVisibilty : Visibility<IBinding<GameCollection>>
	{
		protected override void OnServiceChanged ()
		{
			base.OnServiceChanged ();
			if (!Source.IsBound) {
				SetVisible (invert);
				return;
			}
			SetVisible (visibleOn == Source.Data.Type);
		}
		[SerializeField]
		private GameCollection.CollectionType visibleOn;
	}
}
