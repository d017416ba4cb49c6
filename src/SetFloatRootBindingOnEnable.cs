/*
 * Writes valueOnEnable into a named float root binding when enabled and valueOnDisable when
 * disabled; with defaults, enabling writes 1 and disabling writes 0.
 */
using ZALVETIA.Essentials;
using System.Collections;
using UnityEngine;

public class SetFloatRootBindingOnEnable : InitializationBehaviour
{
    [SerializeField] float valueOnEnable = 1f;

    [Injected] RootBinding<float> rootBinding;
    [SerializeField] string rootBindingName;
    [SerializeField] float valueOnDisable;

    protected override IEnumerable AwakeEx()
    {
        yield return WaitAll(base.AwakeEx(),
                            GetService(out rootBinding, rootBindingName));
    }

    protected override void OnEnableEx()
    {
        base.OnEnableEx();

        rootBinding.SetImmediate(valueOnEnable);
    }

    protected override void OnDisableEx()
    {
        base.OnDisableEx();

        rootBinding.SetImmediate(valueOnDisable);
    }
}
