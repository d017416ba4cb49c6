using ZALVETIA.Essentials;
using ZALVETIA.Essentials.CheatGui;
using UnityEngine;


public class CheatGuiButton : CSButton
{
	protected override void OnClicked()
	{
		CheatGui cheatGui = SingletonInitializationBehaviour<CheatGui>.instance;
		// Clicking disables the cheat GUI in non-debug builds instead of opening it.
		cheatGui.enabled = Config_Essentials.DebugBuild;        //- WARNING Make sure not to remove this checkforpublish, otherwise the cheat gui will open on release build        
	}
}
