/*
 * Handler whose collection summarises a list of sub-collections. On enable, it removes a
 * self-reference and subscribes to each sub-collection's Changed event. Any sub-collection change,
 * or a service change, calls UpdateCollection. GetValue sums either sub-collection completions or
 * completed sub-collections, divides by the list size, scales by the own Border and floors the
 * result.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZALVETIA.GameCollections
{
	public class GameCollectionHandler_SubGameCollections : AGameCollectionHandler
	{
		public enum SubCollectionCompletionType
		{
			AvgOfSubCollectionCompletions,
			CompletedSubCollections,
		}
		protected override void OnEnableEx ()
		{
			base.OnEnableEx ();
			// Remove drops only the first occurrence of the own collection from the list.
			if (collections.Remove (Collection)) {
				CSDebug.LogError ("Collection cannot reference itself!", this);
			}
			foreach (var i in collections) {
				i.Changed += Collection_Changed;
			}
		}
		protected override void OnDisableEx ()
		{
			base.OnDisableEx ();
			foreach (var i in collections) {
				i.Changed -= Collection_Changed;
			}
		}
		private void Collection_Changed (Essentials.IDependencyObject collection)
		{
			UpdateCollection ();
		}
		protected override void OnServiceChanged ()
		{
			base.OnServiceChanged ();
			UpdateCollection ();
		}
		protected override void GetValue (out int value, out bool started)
		{
			value = 0;
			float completion = 0.0f;
			switch (completionType) {
				case SubCollectionCompletionType.AvgOfSubCollectionCompletions:
					foreach (var i in collections) {
						completion += i.Completion;
					}
					break;
				case SubCollectionCompletionType.CompletedSubCollections:
					foreach (var i in collections) {
						if (i.Completed) {
							completion += 1;
						}
					}
					break;
			}
			// For completions 1, 0.5 and 0, the average is 1.5 / 3 = 0.5. With Border 10, that
			// gives a value of 5.
			completion /= collections.Count;
			value = Mathf.FloorToInt (completion * Collection.Border);
			// The aggregate counts as started only once some sub-collection contributes progress.
			started = completion != 0;
		}
		[SerializeField]
		private
		List<GameCollection>
			collections;
		[SerializeField]
		private SubCollectionCompletionType completionType;
	}
}
