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
                GetService(out wardrobe));
        }
        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();
            // The guard stops re-entry if ResetPreview's SetChanged triggers this handler again.
            if (changing) return;
            changing = true;

            wardrobe.ResetPreview();

            changing = false;
        }
    }
}
