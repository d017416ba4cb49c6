/*
 * Puts a given RewiredSelectable into a root selection binding whenever this item's bound value
 * equals the currently selected value. AwakeEx resolves four named services. On each service
 * change, OnServiceChanged compares the two bound values and, on a match, sets the root binding to
 * the selectable immediately. SelectRewiredSelectableOnIntBindingMatch fixes the type parameter to
 * int.
 */
using System.Collections;
using ZALVETIA.Essentials;
using ZALVETIA.GameSDK.PlayerInput;
using ZALVETIA.GameSDK.PlayerInput.Rewired;
using UnityEngine;

public class SelectRewiredSelectableOnBindingMatch<T> : InitializationBehaviour
{
    [Injected]
    protected RootBinding<RewiredSelectable> selectableRootBinding;
    [SerializeField] string selectableRootBindingName;

    [Injected]
    protected RewiredSelectable selectable;
    [SerializeField] string selectableName;

    [Injected]
    protected IBinding<T> thisBinding;
    [SerializeField] string thisBindingName;
    
    [Injected]
    protected IBinding<T> selectedBinding;
    [SerializeField] string selectedBindingName;


    protected override IEnumerable AwakeEx()
    {
        yield return WaitAll(
            base.AwakeEx(),
            GetService(out thisBinding, thisBindingName, false, true, false), 
            GetService(out selectedBinding, selectedBindingName), 
            GetService(out selectableRootBinding, selectableRootBindingName, false, true, false), 
            GetService(out selectable, selectableName, false, true, false)
            );
    }

    bool changing;
    protected override void OnServiceChanged()
    {
        base.OnServiceChanged();

        // Guards against re-entry: SetImmediate may raise service changes that call this method
        // again, and that inner call then returns at once.
        if(changing)
        {
            return;
        }

        // Nothing is compared until both bindings hold data.
        if (!thisBinding.IsBound || ! selectedBinding.IsBound)
        {
            return;
        }

        changing = true;

        // Values are compared with GenericEqualityComparer; a mismatch leaves the root binding
        // untouched, so it never clears a selection.
        if(GenericEqualityComparer.Equals(thisBinding.Data, selectedBinding.Data))
        {
            selectableRootBinding.SetImmediate(selectable);
        }

        changing = false;
    }
}

public class SelectRewiredSelectableOnIntBindingMatch : SelectRewiredSelectableOnBindingMatch<int>
{
  
}
