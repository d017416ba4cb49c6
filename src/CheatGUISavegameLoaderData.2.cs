/*
 * Asset holding savegames as Base64 strings, keyed by the name shown for each.
 */
using ZALVETIA.Essentials;
using UnityEngine;

[CreateAssetMenu(menuName = "GameSDK/CheatGUI/CheatGUISavegameLoader")]
public class CheatGUISavegameLoaderData : ScriptableObject
{
	public GenericDictionary<string, string> Base64Savegames;
}
