/*
 * Binds a UI Toggle to one boolean option in the options profile. When mustBeApplied is set, a
 * toggle change is only marked as pending, and lastValue keeps the last loaded or applied value,
 * which cancel writes back. Otherwise each change is saved at once. The listener is detached while
 * the toggle is set from the profile, so a loaded value is not taken for a user edit.
 */
using ZALVETIA.Essentials;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ToggleOptionEntry : AOptionEntry
{
    [SerializeField]
    private SavedOptionConfig savedOption = default;

    [SerializeField]
    private bool mustBeApplied = true;

    private Toggle toggle = default;

    private bool lastValue = default;

    
    /// <summary>
    /// Guards against adding the listener twice, which would make each change mark and save twice.
    /// </summary>
    private bool callbackRegistered = false;
    private void RegisterCallback()
    {
        if (callbackRegistered)
        {
            return;
        }
        callbackRegistered = true;
        toggle.onValueChanged.AddListener(ValueChanged);
    }

    private void UnRegisterCallback()
    {
        if (!callbackRegistered)
        {
            return;
        }
        callbackRegistered = false;

        toggle.onValueChanged.RemoveListener(ValueChanged);
    }

    protected override IEnumerable AwakeEx()
    {
        yield return base.AwakeEx();
        toggle = GetComponentInChildren<Toggle>(true);
    }

    protected override void OnDisableEx()
    {
        base.OnDisableEx();

        UnRegisterCallback(); ;

    }

    protected override void CancelOption()
    {
        if (mustBeApplied)
        {
            SaveValue(lastValue);
        }
    }

    protected override void ApplyOption()
    {
        if (mustBeApplied)
        {
            // The assignment updates lastValue first, so SomethingToApply reports nothing pending
            // afterwards.
            SaveValue(lastValue = toggle.isOn);
        }
    }

    protected override void SetValueFromProfile()
    {
        UnRegisterCallback();
        bool profileValue = optionsProfile.GetBoolOptionValue(savedOption);
        toggle.isOn = profileValue;
        lastValue = profileValue;
        RegisterCallback();
    }

    private void ValueChanged(bool value)
    {
        SetChanged();

        if (!mustBeApplied)
        {
            SaveValue(value);
        }
    }

    private void SaveValue(bool value)
    {
        optionsProfile.SetBoolOptionValue(savedOption, value);
    }

    public override bool SomethingToApply()
    {
        return mustBeApplied && !(lastValue == toggle.isOn);
    }
}
