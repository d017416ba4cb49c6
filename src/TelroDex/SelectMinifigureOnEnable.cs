/*
 * Makes its injected minifigure the selected one whenever it is enabled. AwakeEx waits for the
 * minifigure service and the root binding named by the serialized field, so both exist before
 * OnEnableEx uses them.
 */
using ZALVETIA.Essentials;
using System.Collections;

namespace TelroDex
{
    public class SelectMinifigureOnEnable : InitializationBehaviour
    {
        [Injected]
        private MinifigureAnimatorUpdater minifigure;
        [Injected]
        private RootBinding<MinifigureAnimatorUpdater> selectedMinifigureRootBinding;
        [UnityEngine.SerializeField]
        private string selectedMinifigureRootBindingName;

        protected override IEnumerable AwakeEx()
        {
            return WaitAll(
                base.AwakeEx(),
                GetService(out minifigure),
                GetService(out selectedMinifigureRootBinding,selectedMinifigureRootBindingName));
        }
        protected override void OnEnableEx()
        {
            base.OnEnableEx();
            // Runs on every enable, so re-enabling this object selects this minifigure again.
            selectedMinifigureRootBinding.SetImmediate(minifigure);
        }
    }
}
