/*
 * Publishes a spline's total length into a float root binding found by name during awake. The
 * value is written on each service change, so it holds the length from that moment and changes
 * only when a service changes again.
 */
using System.Collections;
using ZALVETIA.Essentials;
using SwissArmySpline;
using UnityEngine;

public class SAS_SplineLengthFloatBinder : InitializationBehaviour
{
    [Injected]
    private RootBinding<float> floatRootBinding;
    [SerializeField]
    private string floatRootBindingName;

    [SerializeField]
    private SAS_CurveTools spline;

    protected override IEnumerable AwakeEx()
    {
        yield return WaitAll(
            base.AwakeEx(),
            this.GetService(out floatRootBinding, floatRootBindingName)
        );
    }

    protected override void OnServiceChanged()
    {
        base.OnServiceChanged();

        floatRootBinding.SetImmediate(spline.totalLength);
    }
}
