/*
 * Chooses the active sandbox brick set for one category, color or world, and keeps that choice in
 * the sandbox profile. On enable, the handler looks up the set whose name the profile stored for
 * its category. If none matches, it falls back to the first configuration the player holds the
 * reward for. It then pushes the result into both the selected binding and the palette UI binding.
 * The UI binding can change freely afterwards; its value is copied back into the selected binding
 * and saved only when the configured layer transition fires. The smaller classes read these
 * bindings or the handler's unlock check to drive labels and visibility.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TelroDex;
using TelroDex.Unlockables;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.States;
using UnityEngine;

/// <summary>
/// One instance serves one category, chosen by sandboxBrickSetType, and reads and writes only that
/// category's name field in the profile.
/// </summary>
public class SandboxBrickSetHandler : InitializationBehaviour
{
    public enum SandboxBrickSetType
    {
        Color,
        World
    }

    /// <summary>
    /// Inspector list pairing each selectable brick set with the reward that unlocks it; its order
    /// decides the fallback choice on enable.
    /// </summary>
    [SerializeField] List<BrickSetConfiguration> configurations;
    [SerializeField] SandboxBrickSetType sandboxBrickSetType;

    [Injected] RewardProfile rewardProfile;
    [Injected] SandboxProfile sandboxProfile;

    /// <summary>
    /// Holds the committed selection; it is resolved by the name in
    /// sandboxSelectedBrickSetBindingName.
    /// </summary>
    [Injected] RootBinding<BrickSet> sandboxSelectedBrickSetBinding;
    [SerializeField] string sandboxSelectedBrickSetBindingName;

    /// <summary>
    /// Holds the palette UI's tentative pick, which is committed only on updateTransition.
    /// </summary>
    [Injected] RootBinding<BrickSet> sandboxPaletteUISelectedBrickSetBinding;
    [SerializeField] string sandboxPaletteUISelectedBrickSetBindingName;

    [SerializeField] LayerStateTransition updateTransition;

    /// <summary>
    /// All services must resolve before any enable logic runs, since OnEnableEx dereferences the
    /// profiles and both bindings without null checks.
    /// </summary>
    protected override IEnumerable AwakeEx()
    {
        yield return WaitAll(base.AwakeEx(),
                             GetService(out rewardProfile),
                             GetService(out sandboxProfile),
                             GetService(out sandboxPaletteUISelectedBrickSetBinding, sandboxPaletteUISelectedBrickSetBindingName),
                             GetService(out sandboxSelectedBrickSetBinding, sandboxSelectedBrickSetBindingName));
    }

    protected override void OnEnableEx()
    {
        base.OnEnableEx();
        BrickSet brickSet = null;

        switch (sandboxBrickSetType)
        {
            case SandboxBrickSetType.Color:
                // Matches by asset name against the stored string, skipping configurations with no
                // brick set assigned.
                brickSet = configurations.FirstOrDefault(x => x.BrickSet != null && x.BrickSet.name == sandboxProfile.SerializedSandboxMode.SelectedSandboxModeColorBrickSet)?.BrickSet;
                break;
            case SandboxBrickSetType.World:
                brickSet = configurations.FirstOrDefault(x => x.BrickSet != null && x.BrickSet.name == sandboxProfile.SerializedSandboxMode.SelectedSandboxModeWorldBrickSet)?.BrickSet;
                break;
        }

        //Da ist wohl etwas geändert worden. Daher wird nun die erste Sandboxpalette geladen, die für den Spieler freigeschaltet ist.
        if (brickSet == null)
        {
            // A configuration with a blank requirement is taken here only if HasReward accepts it,
            // whereas IsBrickSetUnlocked treats blank as unlocked; if nothing qualifies, brickSet
            // stays null.
            brickSet = configurations.FirstOrDefault(x => rewardProfile.HasReward(x.UnlockRewardRequirement))?.BrickSet;
        }

        SetSelectedBrickSet(brickSet);
        // Seeds the UI binding with the same set so the palette opens showing the committed
        // choice.
        sandboxPaletteUISelectedBrickSetBinding.SetImmediate(brickSet);

        // Listens only on the layer of updateTransition; the handler then filters for that exact
        // transition.
        StateManager.AddListener(CurrentStateManager_LayerStateChanged, updateTransition.Layer.Yield(), null);
    }

    protected override void OnDisableEx()
    {
        base.OnDisableEx();
        StateManager.RemoveListener(CurrentStateManager_LayerStateChanged);
    }

    /// <summary>
    /// Updates the binding and persists the choice under the field for this handler's category; a
    /// null set is stored as an empty string.
    /// </summary>
    void SetSelectedBrickSet(BrickSet brickSet)
    {
        sandboxSelectedBrickSetBinding.SetImmediate(brickSet);

        switch (sandboxBrickSetType)
        {
            case SandboxBrickSetType.Color:
                sandboxProfile.SerializedSandboxMode.SelectedSandboxModeColorBrickSet = brickSet == null ? "" : brickSet.name;
                break;
            case SandboxBrickSetType.World:
                sandboxProfile.SerializedSandboxMode.SelectedSandboxModeWorldBrickSet = brickSet == null ? "" : brickSet.name;
                break;
        }
    }

    /// <summary>
    /// Commits whatever the palette UI currently holds, and does so only when the transition that
    /// fired is updateTransition.
    /// </summary>
    void CurrentStateManager_LayerStateChanged(StateManager stateManager, LayerStateTransition layerTransition)
    {
        if (updateTransition != layerTransition)
        {
            return;
        }

        SetSelectedBrickSet(sandboxPaletteUISelectedBrickSetBinding.Data);
    }

    /// <summary>
    /// Returns true when the set has no configuration or a blank requirement, otherwise defers to
    /// the reward profile. For example, a configuration requiring an unowned reward returns false.
    /// </summary>
    public bool IsBrickSetUnlocked(BrickSet brickSet)
    {
        var unlockRewardRequirement = configurations.FirstOrDefault(x => x.BrickSet == brickSet)?.UnlockRewardRequirement;
        return string.IsNullOrWhiteSpace(unlockRewardRequirement) || rewardProfile.HasReward(unlockRewardRequirement);
    }

    /// <summary>
    /// Read-only pair edited in the inspector; the properties expose the serialized fields.
    /// </summary>
    [System.Serializable]
    public class BrickSetConfiguration
    {
        [SerializeField] BrickSet _brickSet;
        [SerializeField] string _unlockRewardRequirement;

        public BrickSet BrickSet
        {
            get { return _brickSet; }
        }

        public string UnlockRewardRequirement
        {
            get { return _unlockRewardRequirement; }
        }
    }
}

/// <summary>
/// Shows its target when the brick set bound in Source2 is unlocked according to the handler in
/// Source. While Source2 is unbound, it passes the inherited invert value straight through as the
/// visibility.
/// </summary>
public class SandboxBrickSetUnlockedVisibility : Visibility<SandboxBrickSetHandler, IBinding<BrickSet>>
{
    protected override void OnServiceChanged()
    {
        base.OnServiceChanged();

        if (!Source2.IsBound)
        {
            SetVisible(invert, false);
            return;
        }

        SetVisible(Source.IsBrickSetUnlocked(Source2.Data), false);
    }
}

/// <summary>
/// Runs in edit mode as well as play mode through the ExecuteAlways attribute.
/// </summary>
[ExecuteAlways]
public class SandboxPaletteColorWheelPlacer : SandboxPaletteWheelPlacer
{
}

/// <summary>
/// Takes the color of the first brick in the bound set and builds the localization key by prefixing
/// that color configuration's name with "LC_". It returns empty text when nothing is bound, the set
/// has no bricks, or the color is null.
/// </summary>
public class SandboxPaletteSelectedColorNameText : UIText_Localized<IBinding<BrickSet>>
{
    protected override string GetText()
    {
        if (!Source.IsBound)
        {
            return "";
        }

        BrickColorConfiguration brickColorConfiguration = Source.Data.Bricks.FirstOrDefault()?.ShapeAndColor.brickColor;

        if (brickColorConfiguration == null)
        {
            return "";
        }

        return Localizer.Text("LC_" + brickColorConfiguration.LegoName);
    }
}

public class SandboxPaletteSelectedWorldNameText : UIText_Localized<IBinding<BrickSet>>
{
    protected override string GetText()
    {
        if (!Source.IsBound)
        {
            return "";
        }

        // Strips every occurrence of "Decoration_World_" and "_BrickSet" from the asset name, so
        // "Decoration_World_Forest_BrickSet" becomes the key "LC_WorldName_Forest".
        return Localizer.Text($"LC_WorldName_{Source.Data.name.Replace("Decoration_World_", "").Replace("_BrickSet", "")}");
    }
}

/// <summary>
/// Abstract base holding inspector settings and the brick set handler reference shared by the color
/// and world wheel placers.
/// </summary>
[ExecuteAlways]
public abstract class SandboxPaletteWheelPlacer : InitializationBehaviour
{
    [SerializeField] protected bool rotate;
    [SerializeField] protected float rotationOffset;
    [SerializeField] protected bool update;
    [SerializeField] protected float radius = 300f;
    [SerializeField] protected GameObject swatchPrefab;
    [Injected] protected SandboxBrickSetHandler brickSetHandler;
    [SerializeField] protected string brickSetHandlerName;
}

[ExecuteAlways]
public class SandboxPaletteWorldWheelPlacer : SandboxPaletteWheelPlacer
{
}
