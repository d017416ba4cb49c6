/*
 * Writes a fixed or toggled bool into a named root binding when the component is enabled,
 * disabled, or both. A companion button writes the same way on click.
 */
using System;
using ZALVETIA.Essentials;
using System.Collections;
using UnityEngine;

public class SetBoolRootBindingOnEnable : InitializationBehaviour
{
    [Flags]
    enum Set
    {
        /// <summary>
        /// -1 sets every bit, so HasFlag is true for both OnEnable and OnDisable.
        /// </summary>
        OnEnableAndOnDisable = -1,
        OnEnable = 1 << 0,
        OnDisable = 1 << 1,
    }

    [SerializeField] Set set = Set.OnEnable;
    [SerializeField] bool setToValue = true;
    [SerializeField] bool flipValue;

    [Injected] RootBinding<bool> rootBinding;
    [SerializeField] string rootBindingName;

    protected override IEnumerable AwakeEx()
    {
        yield return WaitAll(base.AwakeEx(),
                             GetService(out rootBinding, rootBindingName));
    }

    protected override void OnEnableEx()
    {
        base.OnEnableEx();

        if (set.HasFlag(Set.OnEnable))
        {
            // flipValue takes precedence over setToValue, inverting the current data, so enabling
            // with flip turns true into false.
            rootBinding.SetImmediate(flipValue ? !rootBinding.Data : setToValue);
        }
    }

    protected override void OnDisableEx()
    {
        base.OnDisableEx();

        if (set.HasFlag(Set.OnDisable))
        {
            rootBinding.SetImmediate(flipValue ? !rootBinding.Data : setToValue);
        }
    }
}

public class SetBoolRootBindingValueButton : CSButton<RootBinding<bool>>
{
    [SerializeField] bool setToValue = true;
    [SerializeField] bool flipValue;

    /// <summary>
    /// Toggles the bound value when flipValue is set, otherwise assigns setToValue.
    /// </summary>
    protected override void OnClicked()
    {
        if (flipValue)
        {
            Source.SetImmediate(!Source.Data);
        }
        else
        {
            Source.SetImmediate(setToValue);
        }
    }
}
