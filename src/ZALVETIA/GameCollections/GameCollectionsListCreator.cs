/*
 * List creator that, when onlyStartedCollections is set, returns null instead of an instance for
 * collections that are unstarted at creation time.
 */
using ZALVETIA.Essentials;
using UnityEngine;

namespace ZALVETIA.GameCollections
{
	public class GameCollectionsListCreator : AListBindingListCreator<GameCollection>
	{
		protected override GameObject CreateInstance (GameCollection element)
		{
			if (onlyStartedCollections && !element.Started) {
				return null;
			}
			return base.CreateInstance (element);
		}
		[SerializeField]
		private bool onlyStartedCollections;
	}
}
