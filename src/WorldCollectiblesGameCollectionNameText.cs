/*
 * Shows the localized collectibles collection name of the bound world, and keeps the last text
 * while nothing is bound.
 */
using ZALVETIA.Essentials;

public class WorldCollectiblesGameCollectionNameText : UIText_Localized<IBinding<World>>
{
	private string lastValue;
	#region Methods
	protected override string GetText()
	{
		if (!Source.IsBound)
		{
			// This is null until a world has been bound at least once.
			return lastValue;
		}
		
		return lastValue = Localizer.Text(Source.Data.GameCollection_Collectibles_LC);
	}
	#endregion
}
