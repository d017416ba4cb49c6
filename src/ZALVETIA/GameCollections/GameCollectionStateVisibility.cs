/*
 * Shows the element when the bound collection's state matches any flag set in visibleOn.
 */
using System;
using ZALVETIA.Essentials;
using UnityEngine;

namespace ZALVETIA.GameCollections
{
	public class GameCollectionStateVisibility : Visibility<IBinding<GameCollection>>
	{
		/// <summary>
		/// Flags can be combined; for example, Started | Finished shows any started collection.
		/// </summary>
		[System.Flags]
		public enum CollectionStateFlags
		{
			Unstarted = 1 << 0,
			Started = 1 << 1,
			Finished = 1 << 2,
		}
		protected override void OnServiceChanged ()
		{
			base.OnServiceChanged ();
			if (!Source.IsBound) {
				SetVisible (invert);
				return;
			}
			// When no selected state matches, visibility falls back to invert.
			var newVisibility = invert;
			if (visibleOn.HasFlag (CollectionStateFlags.Finished) && Source.Data.Completed) {
				newVisibility = true;
			} else if (visibleOn.HasFlag (CollectionStateFlags.Started) && Source.Data.Started && !Source.Data.Completed) {
				newVisibility = true;
			} else if (visibleOn.HasFlag (CollectionStateFlags.Unstarted) && !Source.Data.Started) {
				newVisibility = true;
			}
			SetVisible (newVisibility);
		}
		[SerializeField]
		private CollectionStateFlags visibleOn = CollectionStateFlags.Started;
	}
}
