using ZALVETIA.Essentials;
using ZALVETIA.GameSDK.PlayerInput.Rewired;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// Replaces each action tag, e.g. &lt;action="Jump"&gt;, with the sprite tag of that action's glyph
/// from the controller meta handler.
/// </summary>
public class RewiredInputActionControllerTMPTagReplacerUITextUpdater : AUITextUpdater
{
    /// <summary>
    /// The lazy group with nothing after it always matches empty, so only the tag itself is
    /// captured.
    /// </summary>
    static readonly Regex ActionRegex = new Regex(@"<action=""[^>]*"">(.*?)");

    protected override void UpdateText(string newText)
    {
        uiText.text = ActionRegex.Replace(newText, x => RewiredControllerMetaHandler.GetActionMeta(x.Value.Split('"')[1]).TMPTextSpriteTag);
    }
}
