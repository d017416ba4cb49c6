/*
 * Asset holding savegames as Base64 strings keyed by a name, serialized by Unity so the entries
 * can be edited as data.
 */
using ZALVETIA.Essentials.CheatGui;
using UnityEngine;

public class CheatGUISavegameLoaderData : ScriptableObject
{
    [SerializeField]
    private GenericDictionary<string, string> base64Savegames = new GenericDictionary<string, string>();
    public GenericDictionary<string, string> Base64Savegames { get { return (base64Savegames); } }
}
