/*
 * On click, clears the construction of the currently bound construction spot, turns sandbox mode
 * off for that spot's selected slot, and then saves the current construction through the savegame
 * handler singleton. Both services are resolved together in AwakeEx.
 */
using System.Collections;
using ZALVETIA.Essentials;
using UnityEngine;

namespace TelroDex
{
    public class ClearConstructionButton : CSButton
    {
        [Injected] ConstructionsProfile constructionsProfile = null;
        [Injected] private IBinding<ConstructionSpot> constructionSpotBinding;
        [SerializeField] private string constructionSpotBindingName;

        protected override IEnumerable AwakeEx()
        {
            yield return WaitAll(
                base.AwakeEx(),
                GetService(out constructionsProfile),
                GetService(out constructionSpotBinding, constructionSpotBindingName, false, true, false)
            );
        }

        protected override void OnClicked()
        {
            // With no spot bound, the click does nothing: nothing is cleared, toggled or saved.
            if (!constructionSpotBinding.IsBound)
            {
                return;
            }

            var constructionSpot = constructionSpotBinding.Data;

            BrickInstantiator.ClearConstruction(constructionSpot, false);

            // Sandbox mode is switched off after clearing and before saving, so the saved
            // construction reflects both the clear and the toggle.
            constructionsProfile.ToggleSandboxModeOnSlot(constructionSpot, constructionsProfile.GetSelectedSlot(constructionSpot), false);
            
            SingletonInitializationBehaviour<SelectedConstructionSpotSavegameHandler>.instance.SaveCurrentConstruction();
        }
    }
}
