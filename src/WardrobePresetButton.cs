/*
 * Steps the bound preset slot index forward or back, wrapping around within the preset slot count.
 */
using TelroDex;
using ZALVETIA.Essentials;
using UnityEngine;

public class WardrobePresetButton : CSButton<RootBinding<int>>
{
	public enum Direction {
		Next,
		Prev,
	}
	
	[SerializeField] private Direction direction;
	
	protected override void OnClicked()
	{
		switch (direction)
		{
			case Direction.Next:
				Source.SetImmediate((Source.Data + 1) % Config_Lego.WardrobePresetSaveSlotCnt);
				break;
			case Direction.Prev:
				// Adding the count before % keeps the result non-negative, since C# % keeps the
				// sign of the left operand; from 0, Prev gives the count minus 1.
				Source.SetImmediate((Source.Data - 1 + Config_Lego.WardrobePresetSaveSlotCnt) % Config_Lego.WardrobePresetSaveSlotCnt);
				break;
		}
	}
}
