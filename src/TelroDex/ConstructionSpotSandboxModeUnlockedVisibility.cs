/*
 * Shows the element when the bound construction spot has sandbox mode unlocked; with no spot
 * bound, visibility is set to the invert flag. Startup also waits for a LevelFinishHandler
 * service.
 */
using System.Collections;
using ZALVETIA.Essentials;


namespace TelroDex
{
    public class ConstructionSpotSandboxModeUnlockedVisibility : ZALVETIA.Essentials.Visibility<IBinding<ConstructionSpot>>
    {
        protected override IEnumerable AwakeEx()
        {
            yield return InitializationBehaviour.WaitAll(base.AwakeEx(), GetService(out LevelFinishHandler levelFinishHandler,
                startAtParent: false));
        }

        protected override void OnServiceChanged()
        {
            if (!Source.IsBound)
            {
                SetVisible(invert, false);
                return;
            }

            SetVisible(Source.Data.SandboxModeUnlocked, false);
        }
    }
}
