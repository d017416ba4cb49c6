using System.Collections.Generic;
using TelroDex.Inventories;

/// <summary>
/// Something bought with inventory resources: buying grants BoughtReward.
/// </summary>
public interface IBuyable
{
	bool IsBought { get; }
	bool CanBuy { get; }
	string BoughtReward { get; }
	List<InventoryHandler.ResourceCosts> UnlockCosts { get; }
}
