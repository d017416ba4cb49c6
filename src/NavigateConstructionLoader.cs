/*
 * Rebuilds the saved construction of one named spot as navigation-mode brick objects. A spot
 * construction change from the profile only marks the loader dirty. LateUpdate then reloads once
 * reloadStateCondition evaluates true, while a service change reloads whenever the loader is
 * dirty, without checking the condition or clearing the flag. Each load clears the instantiation
 * parent and asks the profile for the selected slot's save. It instantiates every valid brick at
 * its rounded grid position plus the offset, optionally filtered by a per-brick predicate, then
 * raises OnConstructionLoaded and schedules a navmesh rebuild.
 */
using System;
using System.Collections;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.Math;
using ZALVETIA.Essentials.States;
using TelroDex;
using UnityEngine;
using ExtensionMethods = ZALVETIA.Essentials.ExtensionMethods;

public class NavigateConstructionLoader : InitializationBehaviour
{
    [SerializeField] string spotName = null;
    /// <summary>
    /// When set, an unfinished save is not shown; the earlier bricks are still cleared.
    /// </summary>
    [SerializeField] bool onlyFinished = true;
    [SerializeField, Tooltip("Is only used as a parent and will not influence the position of the instantiated bricks. Can be uses for example as a rotation pivot.")]
    Transform parentOverride = null;
    /// <summary>
    /// Logical expression over layer:state pairs; the default allows reloading only in Diorama
    /// Navigate.
    /// </summary>
    [SerializeField, TextArea] string reloadStateCondition = "Diorama:Navigate";
    /// <summary>
    /// Added in grid units before conversion to world space.
    /// </summary>
    [SerializeField] Vector3Int positionOffset = Vector3Int.zero;
    public Vector3Int PositionOffset => positionOffset;

    Transform InstantiationParent => parentOverride != null ? parentOverride : transform;

    [Injected] NavMeshBuilder navMeshBuilder;
    [Injected] ConstructionsProfile constructionsProfile;
    [Injected] StateManager stateManager;

    /// <summary>
    /// Starts true so the first frame that meets the condition loads the construction.
    /// </summary>
    bool dirty = true;

    public event Action<SerializedConstruction> OnConstructionLoaded;

    [SerializeField]
    NavigateConstructionLoaderPerBrickPredicate predicate = null;

    protected override IEnumerable AwakeEx()
    {
        yield return WaitAll(
            base.AwakeEx(),
            GetService(out navMeshBuilder),
            GetService(out stateManager),
            GetService(out constructionsProfile)
           );

        constructionsProfile.SpotConstructionChanged += ConstructionsProfile_SpotConstructionChanged;
    }

    protected override void OnServiceChanged()
    {
        base.OnServiceChanged();
        if(dirty)
            InstantiateSpotSave();
    }

    protected override void OnDestroyEx()
    {
        base.OnDestroyEx();

        constructionsProfile.SpotConstructionChanged -= ConstructionsProfile_SpotConstructionChanged;
    }

    /// <summary>
    /// Changes reported for other spots are ignored.
    /// </summary>
    void ConstructionsProfile_SpotConstructionChanged(string spotName)
    {
        if (spotName != this.spotName) return;

        dirty = true;
    }

    /// <summary>
    /// Adapts StateManager.IsSet to the parser's evaluation callback and passes lookup errors
    /// through as wasError.
    /// </summary>
    LogicalExpressionEvalFunctionOutput LayerState_EvalFunction(LayerState arg)
    {
        bool inStateHadError;
        return new LogicalExpressionEvalFunctionOutput()
        {
            retValue = stateManager.IsSet(arg, out inStateHadError),
            wasError = inStateHadError
        };
    }

    void LateUpdate()
    {
        if(!dirty) return;

        bool valid;
        // If evaluation returns false or reports the expression invalid, the loader stays dirty
        // and tries again next frame.
        if(!LogicalExpressionParser<LayerState>.EvaluateExpression(
            reloadStateCondition, LayerState.LayerState_ParseFunction, this.LayerState_EvalFunction,
            out valid) || !valid)
            return;

        dirty = false;

        InstantiateSpotSave();
    }

    void InstantiateSpotSave()
    {
        // A null result means there is nothing to show.
        var construction = constructionsProfile.GetConstructionSpotSavegame(spotName, constructionsProfile.GetSelectedSlot(spotName), ConstructionsProfile.ConstructionLoadOrder.SlotSavedIfFinished_LastFinished_Null);

        // Children are cleared before the null and finished checks, so a missing or unfinished
        // save leaves the spot empty.
        ExtensionMethods.DestroyChildrenImmediate(InstantiationParent);

        if(construction == null || onlyFinished && !construction.Finished) return;

        var parent = new GameObject("ConstructionParent").transform;

        parent.SetParent(InstantiationParent);
        parent.Reset();


        for (int i = 0; i < construction.Bricks.Count; i++)
        {
            var brickInfo = construction.Bricks[i];

            if(!brickInfo.BrickValid) continue;

            // Uses this transform rather than InstantiationParent, so parentOverride changes only
            // the hierarchy. For example, a brick at (2.4, 0, 1.6) with offset (1, 0, 0) becomes
            // local (3, 0, 2) before TransformPoint.
            var position = transform.TransformPoint(
                Vector3Int.RoundToInt(brickInfo.Position) + positionOffset);
            // Applies the brick's angle in degrees about this transform's up axis on top of its
            // world rotation.
            var rotation = Quaternion.AngleAxis(brickInfo.Rotation, transform.up) * transform.rotation;
            
            var shapeAndColor = PlayModeBrickShapeAndColorCreator.Create(brickInfo);

            if(predicate != null && !predicate.Predicate(shapeAndColor.brickConfiguration, position, rotation))
            {
                continue;
            }

            // Each brick is bound to its shape and colour before its Brick_Base is positioned.
            using(Initializer.Lock())
            {
                var newBrick = GameObjectHelper.Instantiate(shapeAndColor.brickConfiguration.NavigatePrefab, parent, name: shapeAndColor.brickConfiguration.NavigatePrefab.name).GetComponent<RootBinding<BrickShapeAndColor>>();
                newBrick.SetImmediate(shapeAndColor);

                var actor = newBrick.GetComponent<Brick_Base>();
                actor.transform.position = position;
                actor.transform.rotation = rotation;
            }
        }

        OnConstructionLoaded?.Invoke(construction);

        // Runs after all bricks exist, so the rebuild sees the complete construction.
        navMeshBuilder.ScheduleForceUpdate();
    }
}
