using ZALVETIA.Essentials;
using ZALVETIA.Essentials.CheatGui;


/// <summary>
/// Shown only while a CheatGui instance exists and is enabled, rechecked every frame.
/// </summary>
public class IsCheatGuiActiveVisibility : Visibility
{

	// Update is called once per frame
	void Update()
	{
		// set visibility
		SetVisible(
			SingletonInitializationBehaviour<CheatGui>.DoesSingletonInstanceExist(false)
			&& SingletonInitializationBehaviour<CheatGui>.instance.enabled
		);
	}
}
