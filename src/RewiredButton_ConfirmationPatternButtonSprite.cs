/*
 * Shows the glyph for a confirmation pattern's action on the Image on this object. Once the
 * pattern service and the Image are resolved, each service change looks up the sprite and material
 * for the action and assigns both to the Image.
 */
using ZALVETIA.Essentials;
using ZALVETIA.GameSDK;
using ZALVETIA.GameSDK.PlayerInput;
using ZALVETIA.GameSDK.PlayerInput.Rewired;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class RewiredButton_ConfirmationPatternButtonSprite : InitializationBehaviour
{
    [Injected]
    RewiredButton_ConfirmationPattern rewiredButtonConfirmationPattern;

    Image img;

    protected override IEnumerable AwakeEx()
    {
        yield return WaitAll(
            base.AwakeEx(),
            GetService(out rewiredButtonConfirmationPattern)
            );

        img = GetComponent<Image>();
    }

    protected override void OnServiceChanged()
    {
        base.OnServiceChanged();

        // A blank or whitespace-only action leaves the current sprite and material unchanged.
        if(string.IsNullOrWhiteSpace(rewiredButtonConfirmationPattern.Action))
        {
            return;
        }
        
        var spriteAndMaterial = RewiredActionToSpriteMapping.GetSprite(rewiredButtonConfirmationPattern.Action);

        img.sprite = spriteAndMaterial.sprite;
        img.material = spriteAndMaterial.spriteMaterial;
    }
}
