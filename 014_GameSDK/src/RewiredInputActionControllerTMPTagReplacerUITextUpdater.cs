using ZALVETIA.Essentials;
using ZALVETIA.GameSDK.PlayerInput.Rewired;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// Declares only the pattern for action tags, e.g. &lt;action="Jump"&gt;, with no replacement logic
/// here.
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
        uiText.text = newText;
    }
}
