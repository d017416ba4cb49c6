using System.Collections;
using ZALVETIA.Essentials;

namespace TelroDex.Wardrobe
{
    /// <summary>
    /// Clears all previews whenever the bound drawer changes.
    /// </summary>
    public class MinifigureWardrobe_ResetPreviewOnDrawerBindingChanged : InitializationBehaviour<IBinding<MinifigureWardrobe_Drawer>>
    {
        [Injected] MinifigureWardrobe wardrobe;
        bool changing;
        protected override IEnumerable AwakeEx()
        {
            yield return WaitAll(
                base.AwakeEx(),
                GetService(out wardrobe, null, false, true, false));
        }
        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();
            // The wardrobe is got without registering on its change, so ResetPreview's SetChanged does
            // not call this again; the guard stops a re-entry within the call.
            if (changing) return;
            changing = true;

            wardrobe.ResetPreview();

            changing = false;
        }
    }
}
