/*
 * A button that toggles a shared bool root binding on each click. The binding comes from the
 * inspector reference if that is a RootBinding<bool>, and otherwise from a service lookup by name.
 */
using System.Collections;
using ZALVETIA.Essentials;
using UnityEngine;

public class FlipBoolRootBindingButton : CSButton
{
    [SerializeField] private InitializationBehaviour rootBindingBehaviour;
    [Injected] private RootBinding<bool> rootBinding;
    [SerializeField] private string rootBindingName;
    protected override IEnumerable AwakeEx()
    {
        yield return base.AwakeEx();

        // The inspector reference wins, so the named service lookup runs only when no matching
        // component was assigned.
        if (rootBindingBehaviour is RootBinding<bool> tmp) rootBinding = tmp;
        
        if(rootBinding.IsNull())
            yield return WaitAll(GetService(out rootBinding, rootBindingName));
    }
    
    protected override void OnClicked()
    {
        // Writes the negation of the current value immediately, so true becomes false and false
        // becomes true.
        rootBinding.SetImmediate(!rootBinding.Data);
    }
}
