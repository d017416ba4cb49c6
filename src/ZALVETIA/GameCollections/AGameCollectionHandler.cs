/*
 * Base component that owns one GameCollection asset and keeps it in Registry<GameCollection> from
 * AwakeEx until OnDestroyEx. Subclasses provide the raw value through GetValue. UpdateCollection
 * writes that value into the asset and then reports the asset's completion to GamersNetwork.
 */
using System.Collections;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.CheatGui;
using ZALVETIA.GamersNetwork;
using UnityEngine;
using Cursor = ZALVETIA.Essentials.CheatGui.Cursor;

namespace ZALVETIA.GameCollections
{
	[CheatGuiExtendedComponentTitle]
	public abstract class AGameCollectionHandler : InitializationBehaviour
	{
		public GameCollection Collection
		{
			get
			{
				return _collection;
			}
		}
		protected override IEnumerable AwakeEx ()
		{
			yield return base.AwakeEx ();
			// The serialized field may be left empty, so registration and removal are skipped when
			// there is no asset.
			if (Collection != null) {
				Registry<GameCollection>.AddDistinct (Collection);
			}
		}
		protected override void OnDestroyEx ()
		{
			base.OnDestroyEx ();
			if (Collection != null) {
				Registry<GameCollection>.Remove (Collection);
			}
		}
		protected virtual void UpdateCollection ()
		{
			int value;
			bool started;
			GetValue (out value, out started);
			// SetValue raises Changed only when the value or started flag actually differs.
			_collection.SetValue (value, started);
			// Reports a percentage, so a Completion of 0.25 is sent as 25. Nothing is reported
			// while the collection is unstarted or no achievement id is set.
			if (_collection.Started && !string.IsNullOrWhiteSpace (gNConnectedAchievement)) {
				GamersNetwork.GamersNetwork.ReportAchievement (gNConnectedAchievement, _collection.Completion * 100.0f);
			}
		}
		protected abstract void GetValue (out int value, out bool started);
		[SerializeField]
		private GameCollection _collection;
		[SerializeField]
		[Tooltip ("If not empty this collection is automatically connected to the corresponding Achievement in GamersNetwork")]
		private
		string
			gNConnectedAchievement;
		[CheatGuiCustomContent]
		private Cursor DrawRewards (Cursor cursor, bool isRenderPass)
		{
			Rect rect = cursor.Allocate (CheatGui.lineHeight);
			// On non-render passes only space is reserved, which keeps the layout the same as in
			// the drawing pass.
			if (!isRenderPass) {
				return cursor;
			}
			GUI.Label (rect, (Collection.Started ? "[Started]" : "[Not Started]")
				+ " " + (Collection.Type == GameCollection.CollectionType.Progress ? Collection.Completion.ToString ("P") : (Collection.Completed ? "Completed" : "Not Completed")) + " ", CheatGui.labelStyle);
			return cursor;
		}
	}
}
