/*
 * Picks one of the bound world's game collections according to gameCollectionType, or gives null
 * when no world is bound.
 */
using ZALVETIA.Essentials;
using ZALVETIA.GameCollections;
using UnityEngine;

public class WorldToGameCollectionBinding : BindingToBinding<World, GameCollection>
{
	#region Methods
	protected override GameCollection GetData() =>
		!Source.IsBound
			? null
			: gameCollectionType switch
			{
				GameCollectionType.OverallProgress => Source.Data.GameCollection_OverallProgress,
				GameCollectionType.Story => Source.Data.GameCollection_Story,
				GameCollectionType.Chests => Source.Data.GameCollection_Chests,
				GameCollectionType.Shop => Source.Data.GameCollection_Shop,
				GameCollectionType.Collectibles => Source.Data.GameCollection_Collectibles,
				_ => Source.Data.GameCollection_OverallProgress
			};
	#endregion


	/// <summary>
	/// The values are distinct bits, but GetData matches only single values, so a combined value
	/// such as Story | Shop (2 + 8 = 10) falls through to OverallProgress.
	/// </summary>
	public enum GameCollectionType {
		OverallProgress = 1 << 0,
		Story = 1 << 1,
		Chests = 1 << 2,
		Shop = 1 << 3,
		Collectibles = 1 << 4
	}

	[SerializeField]
	private GameCollectionType gameCollectionType = GameCollectionType.OverallProgress;

}
