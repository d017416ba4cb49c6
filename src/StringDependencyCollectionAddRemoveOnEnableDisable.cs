/*
 * Keeps one string, taken from a binding, present in a shared string collection while this
 * component is enabled. When the string changes, the old value is removed and the new one added
 * once, with blank values never added. If another party removes the current string, it is added
 * back. On disable, the handlers are detached and the string is removed.
 */
using System.Collections;
using System.Collections.Generic;
using ZALVETIA.Essentials;
using UnityEngine;

public class StringDependencyCollectionAddRemoveOnEnableDisable : InitializationBehaviour
{
    [Injected] IBinding<string> stringToAddBinding;
    [SerializeField] string stringToAddBindingName;

    [Injected] IBinding<DependencyCollection<string>> stringDependencyCollectionBinding;
    [SerializeField] string stringDependencyCollectionBindingName;

    protected override IEnumerable AwakeEx()
    {
        yield return WaitAll(base.AwakeEx(),
                             GetService(out stringToAddBinding, stringToAddBindingName),
                             GetService(out stringDependencyCollectionBinding, stringDependencyCollectionBindingName));
    }

    protected override void OnEnableEx()
    {
        base.OnEnableEx();
        stringToAddBinding.DataChanged += StringToAddBinding_DataChanged;
        stringDependencyCollectionBinding.Data.ItemRemoved += Data_ItemRemoved;

        // Seeds the collection with the current string; passing null as before means nothing is
        // removed first.
        if (enabled)
        {
            StringToAddBinding_DataChanged(null, stringToAddBinding.Data);
        }
    }

    protected override void OnDisableEx()
    {
        base.OnDisableEx();

        // Both handlers are detached before the removal below, so Data_ItemRemoved does not re-add
        // the string being withdrawn.
        stringToAddBinding.DataChanged -= StringToAddBinding_DataChanged;
        if (stringDependencyCollectionBinding.IsBound)
        {
            stringDependencyCollectionBinding.Data.ItemRemoved -= Data_ItemRemoved;
        }

        if (stringToAddBinding.IsBound && stringDependencyCollectionBinding.IsBound)
        {
            stringDependencyCollectionBinding.Data?.Remove(stringToAddBinding.Data);
        }
    }

    void StringToAddBinding_DataChanged(string before, string after)
    {
        if (!stringDependencyCollectionBinding.IsBound)
        {
            return;
        }

        if (before != null)
        {
            stringDependencyCollectionBinding.Data.Remove(before);
        }

        // Blank or whitespace-only strings are never added; AddDistinct keeps duplicates out.
        if (!string.IsNullOrWhiteSpace(after))
        {
            stringDependencyCollectionBinding.Data.AddDistinct(after);
        }
    }

    /// <summary>
    /// Re-adds the tracked string whenever it is removed from the collection by anything else while
    /// this component is enabled.
    /// </summary>
    void Data_ItemRemoved(string removedString)
    {
        if (!stringToAddBinding.IsBound)
        {
            return;
        }

        if (stringToAddBinding.Data == removedString)
        {
            stringDependencyCollectionBinding.Data.AddDistinct(stringToAddBinding.Data);
        }
    }
}

/// <summary>
/// A default-value root binding for a string dependency collection, with no added behaviour.
/// </summary>
public class StringDependencyCollectionDefaultValueRootBinding : DependencyCollectionDefaultValueRootBinding<string>
{
}
