/*
 * Shows the localized interaction text from the current state config of a bound point of interest
 * state. On each service change it takes the text updater from the named injected binding and
 * starts that updater's initialization if needed. Only then does it let the base class refresh the
 * text.
 */
using System.Collections;
using TelroDex;
using ZALVETIA.Essentials;
using UnityEngine;

public class PointOfInterestStateBindingInteractionText : 
UIText_Localized<IBinding<PointOfInterestState>>
{
    [Injected]
    IBinding<IUITextUpdater> textUpdaterBinding;
    [SerializeField]
    string textUpdaterBindingName;

    protected override IEnumerable AwakeEx()
    {
        yield return InitializationBehaviour.WaitAll(base.AwakeEx(), GetService(out textUpdaterBinding, textUpdaterBindingName));
    }

    protected override void OnServiceChanged()
    {
        // A bound value that is not an AUITextUpdater leaves textUpdater null.
        textUpdater = textUpdaterBinding.IsBound
            ? textUpdaterBinding.Data as AUITextUpdater
            : null;
        
        if (textUpdater != null && !textUpdater.IsInitialized())
        {
            Initializer.StartInitialization(textUpdater);
        }

        base.OnServiceChanged();
    }

    protected override string GetText()
    {
        if (!Source.IsBound)
        {
            return "";
        }

        // A state without a current config passes a null key to Localizer.Text.
        var keyToUse = Source.Data.CurrentStateConfig?.InteractionLokaKey;

        return Localizer.Text(keyToUse);
    }
}
