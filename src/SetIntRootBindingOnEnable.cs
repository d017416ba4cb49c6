/*
 * Sets or adds a fixed int on a named root binding when the component is enabled, disabled, or
 * both. The Perform flags choose when, and Mode chooses how.
 */
using System;
using ZALVETIA.Essentials;
using System.Collections;
using UnityEngine;

public class SetIntRootBindingOnEnable : InitializationBehaviour
{
    [Flags]
    enum Perform
    {
        /// <summary>
        /// -1 sets every bit, so both the enable and disable flags test true.
        /// </summary>
        OnEnableAndOnDisable = -1,
        OnEnable = 1 << 0,
        OnDisable = 1 << 1,
    }
    [SerializeField] Perform perform = Perform.OnEnable;

    public enum Mode
    {
        Set,
        Add
    }

    [Injected] RootBinding<int> rootBinding;
    [SerializeField] string rootBindingName;
    [SerializeField] Mode mode;
    [SerializeField] int value;

    protected override IEnumerable AwakeEx()
    {
        yield return WaitAll(base.AwakeEx(),
            GetService(out rootBinding, rootBindingName));
    }

    protected override void OnEnableEx()
    {
        base.OnEnableEx();
        if (perform.HasFlag(Perform.OnEnable))
        {
            PerformNow();
        }
    }

    protected override void OnDisableEx()
    {
        base.OnDisableEx();
        if (perform.HasFlag(Perform.OnDisable))
        {
            PerformNow();
        }
    }

    /// <summary>
    /// Set writes value directly. Add writes value plus the current data, treating an unbound
    /// binding as 0: with data 3 and value 2 the result is 5.
    /// </summary>
    void PerformNow()
    {
        if (rootBinding == null)
        {
            return;
        }

        switch (mode)
        {
            case Mode.Set:
                rootBinding.SetImmediate(value);
                break;
            case Mode.Add:
                rootBinding.SetImmediate(value + (rootBinding.IsBound ? rootBinding.Data : 0));
                break;
        }
    }
}
