/*
 * Provides a debug-build cheat GUI panel that lists every point of interest carrying a
 * ConstructionSpot, ordered by name, and lets the user either select one or swap the brick-set
 * variant it is built from. Inspector-configured Spot entries are matched to points of interest
 * through CurrentSpotName, which appends the active variant's postfix to the spot name. The
 * BrickSetHandler's brick-set field and its UpdateAvailableBrickSets method are looked up by name
 * through reflection once and cached in static fields. Switching a variant writes the variant's
 * brick sets through that field and then invokes the method. The first time a spot with variants
 * is drawn, the handler's current brick sets are captured as an unnamed default variant, so the
 * user can switch back to them.
 */
using ZALVETIA.Essentials;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TelroDex;
using ZALVETIA.Essentials.CheatGui;
using ZALVETIA.Essentials.States;
using ZALVETIA.InstructionMachine;
using UnityEngine;
using Cursor = ZALVETIA.Essentials.CheatGui.Cursor;

public class ConstructionSpotDebugHandler : SingletonInitializationBehaviour<ConstructionSpotDebugHandler>
{
    /// <summary>
    /// Name of the instruction block that runs after a point of interest is picked from the list.
    /// </summary>
    public const string
        spotUnlockedBlockName = "Spot_Default_Unlocked";

    [System.Serializable]
    public class Spot
    {
        [SerializeField] string _spotName = "";

        public string OriginalSpotName
        {
            get { return _spotName; }
        }

        /// <summary>
        /// Must equal the point of interest's Name for DrawSpotConfigs to find this entry. With no
        /// selected variant it is the plain spot name; for example, spot "Bridge" with postfix "B"
        /// gives "Bridge_B".
        /// </summary>
        public string CurrentSpotName
        {
            get
            {
                if(SelectedVariant != null) return _spotName + "_" + SelectedVariant.PostFix;
                else return _spotName;
            }
        }

        [SerializeField] List<SpotVariant> _spotVariants;

        public List<SpotVariant> SpotVariants
        {
            get { return _spotVariants; }
        }

        /// <summary>
        /// Null while the default variant is active; it is set only by the variant buttons in
        /// DrawSpotConfigs.
        /// </summary>
        internal SpotVariant SelectedVariant { get; set; }
        /// <summary>
        /// Not serialized, so it starts null each session and is rebuilt from the handler's live
        /// brick sets on first draw.
        /// </summary>
        internal SpotVariant DefaultVariant { get; set; }
    }

    [System.Serializable]
    public class SpotVariant
    {
        [SerializeField] string _postFix = "";
        public string PostFix { get { return _postFix; } }

        [SerializeField] List<TelroDex.BrickSetHandler.BrickSetConfiguration> _brickSets;

        public List<TelroDex.BrickSetHandler.BrickSetConfiguration> BrickSets
        {
            get { return _brickSets; }
        }

        /// <summary>
        /// Stores the given list reference as is, so the default variant shares the list the
        /// BrickSetHandler held when it was captured.
        /// </summary>
        internal SpotVariant(List<TelroDex.BrickSetHandler.BrickSetConfiguration> brickSetConfigurations)
        {
            _brickSets = brickSetConfigurations;
        }
    }

    [SerializeField] List<Spot> spotVariants;

    /// <summary>
    /// Shared by all instances and resolved lazily on the first GUI draw.
    /// </summary>
    static FieldInfo BrickSetHandlerBrickSetsField;
    static MethodInfo BrickSetHandlerUpdateMethod;

    protected override IEnumerable AwakeEx()
    {
        yield return base.AwakeEx();

        // Outside debug builds the component logs an error and disables itself.
        if (!Config_Essentials.DebugBuild)
        {
            CSDebug.LogError("Handler not allowed in Release-Build. Deactivated!", null);
            this.enabled = false;
        }
    }

    [InjectedAttribute] StateManager stateManager;
    [InjectedAttribute]
    RootBinding<PointOfInterest> selectedPointOfInterestBinding;
    [SerializeField] string selectedPointOfInterestBindingName;

    /// <summary>
    /// Called by the cheat GUI for both layout and render passes and returns the advanced cursor.
    /// It lazily resolves the reflection handles, the state manager and the named selection
    /// binding, and returns the cursor unchanged while either service is missing.
    /// </summary>
    [CheatGuiCustomContent]
    private Cursor DrawSpotConfigs(Cursor cursor, bool isRenderPass)
    {
        if(BrickSetHandlerBrickSetsField == null)
        {
            BrickSetHandlerBrickSetsField = ReflectionExtensions.GetField(typeof(BrickSetHandler), "brickSets", false).field;
        }

        if(BrickSetHandlerUpdateMethod == null)
        {
            BrickSetHandlerUpdateMethod = ReflectionExtensions.GetMethod(typeof(BrickSetHandler), "UpdateAvailableBrickSets", false).method;
        }

        if(stateManager == null)
        {
            stateManager = Injection.Get<StateManager>(this);
        }

        if(stateManager == null)
            return cursor;

        if(selectedPointOfInterestBinding.IsNull())
        {
            selectedPointOfInterestBinding = Injection.Get<RootBinding<PointOfInterest>>(this, selectedPointOfInterestBindingName);
        }

        if(selectedPointOfInterestBinding.IsNull())
            return cursor;

        // Buttons respond only while the Diorama layer is in its Navigate state.
        GUI.enabled = stateManager.IsSet("Diorama", "Navigate");

        int count = 0;

        foreach( var poi in Registry<PointOfInterest>.Elements.OrderBy(p => p.Name))
        {
            var constructionSpot = poi.GetComponent<ConstructionSpot>();

            if(constructionSpot == null) continue;

            count++;

            var lineHeight = CheatGui.lineHeight;
            var rect = cursor.Allocate(lineHeight);

            // Picking a spot pushes it into the binding immediately and runs the unlock block,
            // then stops drawing for this pass.
            if(CheatGui.Button(ref rect, ref cursor, isRenderPass, poi.Name, TextAnchor.MiddleLeft))
            {
                selectedPointOfInterestBinding.SetImmediate(poi);
                UnityEngine.Object.FindObjectOfType<InstructionMachine>().ExecuteInstructionBlock(spotUnlockedBlockName);
                return cursor;
            }

            var variantSettings = spotVariants.FirstOrDefault((x) => x.CurrentSpotName == poi.Name);
            if(variantSettings != null && variantSettings.SpotVariants.Count > 0)
            {
                // Drops every blank-postfix variant except the default, so the captured default is
                // the only unnamed entry and is never duplicated.
                variantSettings.SpotVariants.RemoveAll((x) => x != variantSettings.DefaultVariant && string.IsNullOrWhiteSpace(x.PostFix));

                //current solution is the default solution -> add default variant
                if(variantSettings.DefaultVariant == null)
                {
                    // Because variants can only be applied after this capture, the list read here
                    // is the spot's configuration before any switch.
                    var currentBrickSets = (List<BrickSetHandler.BrickSetConfiguration>)BrickSetHandlerBrickSetsField.GetValue(constructionSpot.BrickSetHandler);

                    variantSettings.DefaultVariant = new SpotVariant(currentBrickSets);
                    // Index 0 lists the default first.
                    variantSettings.SpotVariants.Insert(0, variantSettings.DefaultVariant);
                }

                foreach(var variant in variantSettings.SpotVariants)
                {
                    cursor.Indent(20);

                    var constructionName = variantSettings.OriginalSpotName;
                    if(!string.IsNullOrWhiteSpace(variant.PostFix))
                        constructionName += "_" + variant.PostFix;

                    // The spot is deactivated while its brick sets are replaced and
                    // UpdateAvailableBrickSets runs. It is then reactivated and its initial
                    // savegame is reloaded, so the construction is rebuilt from the new sets.
                    if(CheatGui.Button(ref cursor, isRenderPass, constructionName, TextAnchor.MiddleLeft))
                    {
                        constructionSpot.gameObject.SetActive(false);
                        // Storing null for the default keeps CurrentSpotName equal to the original
                        // spot name.
                        variantSettings.SelectedVariant = variant == variantSettings.DefaultVariant ? null : variant;
                        // Gives the object the same string that CurrentSpotName now yields.
                        constructionSpot.name = constructionName;
                        BrickSetHandlerBrickSetsField.SetValue(constructionSpot.BrickSetHandler, variant.BrickSets);
                        BrickSetHandlerUpdateMethod.Invoke(constructionSpot.BrickSetHandler, null);
                        constructionSpot.gameObject.SetActive(true);
                        constructionSpot.GetComponentInChildren<TelroDex.ConstructionSpotInitialSavegameLoader>().Load();
                    }

                    cursor.Indent(-20);
                }
            }
        }

        GUI.enabled = true;
        return cursor;
    }
}
