/*
 * Builds the options menu once the OptionsManager service is available. Each platform entry is
 * instantiated either under the root transform or under a group object cloned from the group
 * prefab, and consecutive Selectables are linked with explicit navigation. Entries that carry an
 * AOptionEntry are kept, and their Changed events are forwarded through SetChanged, so this
 * component's listeners see every entry change. SomethingToApply reports whether any kept entry
 * has pending edits, and the subscriptions are removed again on destroy.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Essentials;
using UnityEngine;
using UnityEngine.UI;

public class OptionsViewCreator : InitializationBehaviour
{
    /// <summary>
    /// None skips all navigation wiring. The other two values chain each entry's first Selectable
    /// to the previous one along that axis.
    /// </summary>
    public enum NaviationList
    {
        None,
        Vertical,
        Horizontal
    }

    [SerializeField]
    private Transform instantiationParent;
    [SerializeField, Tooltip("if set: optionGroupPrefabs are created and options are grouped as childs undeneath based on group settings in optionsManager")]
    private GameObject optionGroupPrefab;

    [SerializeField, Tooltip("All created entries get searched for their Selectable. The navigation is set to Explicit and they are chained vertically or horizontally")]
    private NaviationList naviagtionList = NaviationList.Vertical;
    
    /// <summary>
    /// When true, entries whose OptionGroup is null or whitespace still go inside a group object
    /// named "[DefaultGroup]" instead of directly under instantiationParent.
    /// </summary>
    [SerializeField]
    private bool putElementsWithEmptyOptionHeadersIntoGroupPrefab;

    /// <summary>
    /// Controls both the ordering pass and whether consecutive header-less entries share one
    /// default group object or each get their own.
    /// </summary>
    [SerializeField]
    private bool groupElementsWithEmptyOptionHeaders;

    /// <summary>
    /// Holds only entries whose instance has an AOptionEntry component; the same list drives
    /// unsubscription on destroy.
    /// </summary>
    private List<AOptionEntry> createdOptions = new List<AOptionEntry>(); 
    
    [Injected]
    private OptionsManager optionsManager;

    protected override IEnumerable AwakeEx()
    {
        // BuildOptionsView runs only after this wait completes, so optionsManager is set when the
        // entries are read.
        yield return
            WaitAll(
                base.AwakeEx(),
                GetService(out optionsManager)
            );

        BuildOptionsView();
    }

    private void Option_Changed(IDependencyObject obj)
    {
        SetChanged();
    }

    protected override void OnServiceChanged()
    {
        base.OnServiceChanged();
        SetChanged();
    }

    public bool SomethingToApply()
    {
        // Returns false for an empty list, e.g. before the view has been built.
        return createdOptions.Any(x => x.SomethingToApply());
    }

    private void BuildOptionsView()
    {
        List<OptionEntry> entriesToBuild = optionsManager.PlatformEntries;

        bool useOptionGroupStuff = optionGroupPrefab != null;

        if (useOptionGroupStuff)
        {
            if (groupElementsWithEmptyOptionHeaders)
            {
                // GroupBy keeps groups in the order their key first appears and keeps the original
                // order within a group, so this only makes same-group entries contiguous; e.g.
                // [A:g1, B:g2, C:g1] becomes [A, C, B]. Null, empty and whitespace keys form
                // separate groups here.
                entriesToBuild = entriesToBuild.GroupBy(x => x.OptionGroup).SelectMany(x => x).ToList();
            }
            else
            {
                var elementsWithEmptyOptionHeaders = entriesToBuild.Where(x => string.IsNullOrWhiteSpace(x.OptionGroup)).ToList();
                var elementsWithOptionHeaders = entriesToBuild.Where(x => !string.IsNullOrWhiteSpace(x.OptionGroup)).GroupBy(x => x.OptionGroup).SelectMany(x => x).ToList();

                // Header-less entries go back to their original index in ascending order, which
                // keeps each index within the list's current count. For example, [A:g1, B:"",
                // C:g2, D:g1] gives grouped [A, D, C], and inserting B at index 1 yields [A, B, D,
                // C].
                for (int i = 0; i < elementsWithEmptyOptionHeaders.Count; i++)
                {
                    OptionEntry elementToInsert = elementsWithEmptyOptionHeaders[i];
                    int originalIndex = entriesToBuild.IndexOf(elementToInsert);
                    elementsWithOptionHeaders.Insert(originalIndex, elementToInsert);
                }

                entriesToBuild = elementsWithOptionHeaders;
            }
        }

        // Holds the group name of the group object currently used as parent; "" together with the
        // root parent means no group is open.
        string currentOptionGroup = "";
        Transform currentParentForInstantiation = instantiationParent;
        Selectable predecessor = null;

        using (Initializer.Lock())
        {
            for (int i = 0; i < entriesToBuild.Count; i++)
            {
                OptionEntry currentOptionEntry = entriesToBuild[i];

                if (useOptionGroupStuff)
                {
                    bool hasOptionGroup = !string.IsNullOrWhiteSpace(currentOptionEntry.OptionGroup);
                    bool createNewOptionGroup = false;

                    // A named entry opens a new group object whenever its name differs from the
                    // open group's name, so a name that reappears after another group gets a
                    // second group object.
                    if (hasOptionGroup && currentOptionEntry.OptionGroup != currentOptionGroup)
                    {
                        createNewOptionGroup = true;
                    }

                    if (!hasOptionGroup && putElementsWithEmptyOptionHeadersIntoGroupPrefab)
                    {
                        // At the root, or right after a named group, a header-less entry needs a
                        // fresh default group. Inside an already open default group, it reuses
                        // that group only when groupElementsWithEmptyOptionHeaders is set.
                        if (currentParentForInstantiation == instantiationParent || currentOptionGroup != "")
                        {
                            createNewOptionGroup = true;
                        }
                        else
                        {
                            createNewOptionGroup = !groupElementsWithEmptyOptionHeaders;
                        }

                    }
                    else if (!hasOptionGroup)
                    {
                        // Ungrouped entries kept out of group prefabs go directly under the root.
                        currentOptionGroup = "";
                        currentParentForInstantiation = instantiationParent;
                    }

                    if (createNewOptionGroup)
                    {
                        // For a header-less entry this stores its null, empty or whitespace name,
                        // which is how the next header-less entry recognizes the open default
                        // group.
                        currentOptionGroup = currentOptionEntry.OptionGroup;
                        GameObject optionGroupGo = GameObjectHelper.Instantiate(optionGroupPrefab, instantiationParent, name: string.IsNullOrWhiteSpace(currentOptionEntry.OptionGroup) ? "[DefaultGroup]" : currentOptionEntry.OptionGroup);

                        // The group object's RootBinding<string>, when present, receives the raw
                        // group name, not the "[DefaultGroup]" object name.
                        var groupRootBinding = optionGroupGo.GetComponent<RootBinding<string>>();

                        if (groupRootBinding != null)
                        {
                            groupRootBinding.SetImmediate(currentOptionEntry.OptionGroup);
                        }

                        currentParentForInstantiation = optionGroupGo.transform;
                    }
                }

                // Group objects are always created under instantiationParent while entries go
                // under the current parent, so groups never nest.
                GameObject createdGameObject = GameObjectHelper.Instantiate(entriesToBuild[i].ObjectReference as GameObject, currentParentForInstantiation);
                AOptionEntry createdOptionEntry = createdGameObject.GetComponent<AOptionEntry>();

                if (naviagtionList != NaviationList.None)
                {
                    // Searches inactive children too and takes the first Selectable in the entry's
                    // hierarchy.
                    Selectable createdSelectable = createdGameObject.GetComponentInChildren<Selectable>(true);

                    // The first entry's navigation stays unchanged until a second entry arrives.
                    if (predecessor == null)
                    {
                        predecessor = createdSelectable;
                    }
                    else
                    {
                        if (naviagtionList == NaviationList.Vertical)
                        {
                            // Assigning a new Navigation replaces the whole struct, so the
                            // predecessor keeps only its old up link plus the new down link. The
                            // new Selectable gets just an up link, so the last entry ends with no
                            // down link.
                            predecessor.navigation = new Navigation() { mode = Navigation.Mode.Explicit, selectOnUp = predecessor.navigation.selectOnUp, selectOnDown = createdSelectable };
                            createdSelectable.navigation = new Navigation() { mode = Navigation.Mode.Explicit, selectOnUp = predecessor};
                        }
                        else
                        {
                            // Horizontal mode keeps the predecessor's existing left link.
                            predecessor.navigation = new Navigation() { mode = Navigation.Mode.Explicit, selectOnLeft= predecessor.navigation.selectOnLeft, selectOnRight= createdSelectable};
                            createdSelectable.navigation = new Navigation() { mode = Navigation.Mode.Explicit, selectOnLeft = predecessor};
                        }

                        predecessor = createdSelectable;
                    }
                }

                // Entries without an AOptionEntry are still instantiated and navigable, but they
                // are neither tracked nor forwarded.
                if (createdOptionEntry != null)
                {
                    createdOptions.Add(createdOptionEntry);
                    createdOptionEntry.Changed += Option_Changed;
                }
            }
        }

        // Raised once after the whole build rather than once per entry.
        SetChanged();
    }

    protected override void OnDestroyEx()
    {
        base.OnDestroyEx();
        // Undoes the subscriptions made in BuildOptionsView.
        createdOptions.ForEach(x => x.Changed -= Option_Changed);
    }
}
