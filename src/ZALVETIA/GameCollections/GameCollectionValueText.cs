/*
 * Builds display text from the bound collection. A pattern is chosen by Type and, for thresholds,
 * by Direction, and its placeholders are then filled in. When unbound, the text is empty.
 */
using ZALVETIA.Essentials;
using System.Globalization;
using UnityEngine;

namespace ZALVETIA.GameCollections
{
	public class GameCollectionValueText : UIText<IBinding<GameCollection>>
	{
		[SerializeField]
		private
		string
			progressPattern = "{P}";
		[SerializeField]
		private string overcomePattern = "{V} < {B}";
		[SerializeField]
		private string undergoPattern = "{V} > {B}";
		protected override string GetText ()
		{
			if (!Source.IsBound) {
				return "";
			}
			switch (Source.Data.Type) {
				case GameCollection.CollectionType.Progress:
					return ReplacePattern (progressPattern, Source.Data);
				case GameCollection.CollectionType.Threshold:
					if (Source.Data.Direction == GameCollection.ThresholdDirection.Overcome) {
						return ReplacePattern (overcomePattern, Source.Data);
					} else {
						return ReplacePattern (undergoPattern, Source.Data);
					}
				default:
					return "";
			}
		}
		private string ReplacePattern (string pattern, GameCollection collection)
		{
			// P0 with invariant culture turns a Completion of 0.5 into "50 %". For an Overcome
			// collection with value 3 and Border 5, the pattern "{V} < {B}" becomes "3 < 5".
			pattern = pattern.Replace ("{P}", collection.Completion.ToString ("P0", CultureInfo.InvariantCulture));
			pattern = pattern.Replace ("{B}", collection.Border.ToString (CultureInfo.InvariantCulture));
			pattern = pattern.Replace ("{V}", collection.GetValue ().ToString (CultureInfo.InvariantCulture));
			return pattern;
		}
	}
}
