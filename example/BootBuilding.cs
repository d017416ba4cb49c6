// A construction spot as the game's world scenes hold it: the spot with its brick
// registries, bounds, build and no-build volumes, an anchor brick and its saved construction; its palette (brick set handler
// and a slot per brick shape, shown while the spot is selected, entered and in build mode, which spawns the bricks to build with
// once the spot's construction is loaded); and the building handlers
// (brick translator, rotator, selection, errors, construction events, level finish, the constructions
// handler, the selected spot's savegame handler, the colour provider and the selection bindings); the spot's loader of its saved construction
// and its graph of paths to the anchor; the level's camera and the building's input (highlighting,
// selection, moving, jumping and removing bricks by mouse); and the spot's simulation (physics handler, spawner of
// simulated bricks, cluster manager, build environment). The brick configurations (with their build,
// navigate and simulate prefabs), colour and brick set are assets, made once in a run here in code with placeholder geometry
// (a 2x2 and a 2x4 brick, LDraw units).
// The boot scene's services are expected: profiles (the constructions profile among them), state manager (layers "Diorama", "ConstructionSpot",
// "Screens", "SpotHUD", "Sky"), input with cursor, reward profile and the consistent services stepper.
using System.Collections.Generic;
using TelroDex;
using TelroDex.Grid;
using UnityEngine;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.States;
using ZALVETIA.GameSDK.ConsistentPhysics;
using ZALVETIA.GameSDK.PlayerInput.Rewired.Vibration;
using ZALVETIA.MRBPhysics;
using static SceneData;

static class BootBuilding
{
    static BrickColorConfigurationContainer colors;
    static BrickShapeAndColor brick2x2, brick2x4;
    static BrickSet brickSet;

    /// <summary>The spot's assets (colour, shapes with their prefabs, brick set): made once in a run, as a build holds them, for every load of the hub.</summary>
    public static void MakeAssets()
    {
        var red = ScriptableObject.CreateInstance<BrickColorConfiguration>();
        red.name = "Red";
        Set(red, "legoId", 21);
        colors = ScriptableObject.CreateInstance<BrickColorConfigurationContainer>();
        Set(colors, "colors", new List<BrickColorConfiguration> { red });
        brick2x2 = ShapeAndColor(Configuration("3003", 2, 2, RotationalSymmetry.FourFold), red);
        brick2x4 = ShapeAndColor(Configuration("3001", 2, 4, RotationalSymmetry.TwoFold), red);
        brickSet = ScriptableObject.CreateInstance<BrickSet>();
        brickSet.name = "SpotBricks";
        brickSet.Bricks.Add(new BrickShapeAndColorCount(brick2x2, 6, -1));
        brickSet.Bricks.Add(new BrickShapeAndColorCount(brick2x4, 6, -1));
    }

    public static void BuildSpot()
    {

        // The building's services sit on its root and are found from the spot up the hierarchy.
        var building = new GameObject("Building");
        building.SetActive(false);
        // The selected spot is found from anywhere through its services provider (the boot's instruction handlers read it).
        var selectedSpot = Child(building, "SelectedConstructionSpot");
        selectedSpot.AddComponent<HierarchyServicesProvider>();
        Set(selectedSpot.AddComponent<ConstructionSpotRootBinding>(), "_injectName", "SelectedConstructionSpot");
        Set(building.AddComponent<BrickHandlerMetaRootBinding>(), "_injectName", "SelectedBrickMeta");
        Set(building.AddComponent<BrickHandlerMetaRootBinding>(), "_injectName", "ManipulatedBrickMeta");
        Set(building.AddComponent<BrickColorConfigurationsProvider>(), "brickColorsContainer", colors);
        Set(building.AddComponent<BrickTranslator2>(), "selectedConstructionSpotBindingName", "SelectedConstructionSpot");
        Set(building.AddComponent<BrickRotator>(), "selectedConstructionSpotBindingName", "SelectedConstructionSpot");
        Set(building.AddComponent<ConstructionChangedEventHandler>(), "selectedConstructionSpotBindingName", "SelectedConstructionSpot");
        Set(building.AddComponent<BrickSelectionHandler>(), "metaRootBindingName", "SelectedBrickMeta");
        var shake = Child(building, "CameraShake").AddComponent<CinemachineImpulseTrigger>();
        // A rumble on each error (not one on its own every 0.1 s).
        var rumble = Child(building, "Rumble").AddComponent<VibrationImpulseTrigger>();
        Set(rumble, "autoTriggerInLateUpdateInterval", -1f);
        var errors = building.AddComponent<BrickErrorHandler>();
        Set(errors, "cinemachineImpulseTrigger", shake);
        Set(errors, "vibrationImpulseTrigger", rumble);
        building.AddComponent<LevelFinishHandler>();
        building.AddComponent<ConstructionsHandler>();
        // The selected spot's build is loaded on entering it and saved on leaving it and on leaving build mode, into its slot.
        Set(building.AddComponent<IntRootBinding>(), "_injectName", "SelectedSlotIdx");
        var savegame = building.AddComponent<SelectedConstructionSpotSavegameHandler>();
        Set(savegame, "selectedConstructionSpotBindingName", "SelectedConstructionSpot");
        Set(savegame, "selectedSlotIdxBindingName", "SelectedSlotIdx");
        Set(savegame, "autoSaveSelectedSpotTransitions", new List<LayerStateTransition> { LayerStateTransition.FromSpecificToAnyBut(new LayerState("ConstructionSpot", "BuildMode")) });

        var spotObject = Child(building, "Spot");
        var bounds = Volume(spotObject, "Bounds", new Vector3(0, 100, 0), new Vector3(400, 200, 400));
        var buildVolumes = Child(spotObject, "BuildVolumes").AddComponent<CombinedBuildVolumes>();
        Volume(buildVolumes.gameObject, "Volume", new Vector3(0, 48, 0), new Vector3(200, 96, 200));
        Volume(spotObject, "NoBuild", new Vector3(-80, 48, 0), new Vector3(40, 96, 40)).gameObject.AddComponent<NoBuildVolume>();
        Set(spotObject.AddComponent<BoolRootBinding>(), "_injectName", "ConstructionFinished");
        spotObject.AddComponent<PointOfInterest>();
        BrickObject(Child(Child(spotObject, "Anchors"), "Anchor"), brick2x4);

        // The palette: brick set handler and, shown while the spot is selected, entered and in build mode, a slot per shape.
        var palette = Child(spotObject, "Palette");
        var brickSets = palette.AddComponent<BrickSetListDefaultValueRootBinding>();
        Set(brickSets, "_injectName", "BrickSets");
        Set(brickSets, "defaultValue", new List<BrickSet> { brickSet });
        Set(brickSets, "setDefaultOnEnable", DefaultValueRootBinding<List<BrickSet>>.RebindType.Always);
        var brickSetHandler = palette.AddComponent<BrickSetHandler>();
        Set(brickSetHandler, "brickSetsBindingName", "BrickSets");
        // Selected and entered (Diorama:ConstructionSpot), and inside it in build mode.
        var slots = palette;
        foreach (var state in new[] { new LayerState("Diorama", "ConstructionSpot"), new LayerState("ConstructionSpot", "BuildMode") })
        {
            slots = Child(slots, "Slots");
            var shown = slots.AddComponent<ConstructionSpotVisibility>();
            Set(shown, "SourceName", "SelectedConstructionSpot");
            Set(shown, "constructionSpotState", state);
            Set(shown, "visibleWhenInNoSpot", false);
        }
        Slot(slots, brick2x2, new Vector3(-40, 0, 140));
        Slot(slots, brick2x4, new Vector3(40, 0, 140));

        var spot = spotObject.AddComponent<ConstructionSpot>();
        Set(spot, "_hasSandboxMode", false);
        Set(spot, "_brickRegistry", spotObject.AddComponent<BrickRegistry>());
        Set(spot, "_navigateBrickRegistry", spotObject.AddComponent<NavigateBrickRegistry>());
        Set(spot, "noBuildVolumeRegistry", spotObject.AddComponent<NoBuildVolumeRegistry>());
        Set(spot, "_bounds", bounds);
        Set(spot, "_combinedBuildVolumes", buildVolumes);
        Set(spot, "_brickSetHandler", brickSetHandler);
        Set(spot, "_instantiationParent", Child(spotObject, "Bricks").transform);
        Set(spot, "_constructionFinishedBindingName", "ConstructionFinished");
        Set(spot, "selectedConstructionSpotBindingName", "SelectedConstructionSpot");
        // The spot's saved construction, which instruction lines load by name: a 2x2 on the anchor.
        var saved = new SerializedConstruction { Name = "Default" };
        saved.Bricks.Add(new SerializedBrick { LegoBrickId = "3003", LegoColorId = 21, Position = new Vector3(0, 24, 0) });
        Set(spot, "_constructionSpotConstructions", Child(spotObject, "Constructions").AddComponent<SerializedConstructionSpotConstructions>());
        Set(spot.ConstructionSpotConstructions, "constructions", new List<NamedConstruction> { new NamedConstruction("Default", saved.ToBinary()) });

        // The level's camera, looking straight down on the spot.
        var camera = new GameObject("Main Camera");
        camera.tag = "MainCamera";
        camera.transform.SetPositionAndRotation(new Vector3(0, 500, 0), Quaternion.Euler(90, 0, 0));
        var lens = camera.AddComponent<Camera>();
        lens.orthographic = true;
        lens.orthographicSize = 250;

        // The building's input: while the spot is in build mode the brick under the cursor is highlighted, a click
        // selects it, a drag moves the selected brick and the remove action removes the brick under the cursor.
        var input = Child(building, "Input");
        foreach (var name in new[] { "HighlightedBrickMeta", "GizmoBrickMeta" })
        {
            Set(input.AddComponent<BrickHandlerMetaRootBinding>(), "_injectName", name);
        }
        foreach (var name in new[] { "BuildDown", "AxisWasLockedOnDown", "InputModifierDown" })
        {
            Set(input.AddComponent<BoolRootBinding>(), "_injectName", name);
        }
        var highlighting = input.AddComponent<BrickHighlightingHandler>();
        Set(highlighting, "metaRootBindingName", "HighlightedBrickMeta");
        Set(highlighting, "activeStates", new List<LayerState> { new LayerState("ConstructionSpot", "BuildMode") });
        Set(input.AddComponent<BrickSelector_Rewired>(), "buildDownBindingName", "BuildDown");
        Set(input.AddComponent<BrickMoving_InputDelegator>(), "modifierBindingName", "InputModifierDown");
        Set(input.AddComponent<BrickJump_InputDelegator>(), "modifierBindingName", "InputModifierDown");
        var mover = input.AddComponent<BrickMover>();
        Set(mover, "buildDownBindingName", "BuildDown");
        Set(mover, "axisWasLockedOnDownBindingName", "AxisWasLockedOnDown");
        Set(mover, "modifierBindingName", "InputModifierDown");
        input.AddComponent<BrickRemover_Rewired>();
        Set(input.AddComponent<BrickBuilder>(), "selectedConstructionSpotBindingName", "SelectedConstructionSpot");

        // The spot's saved construction is loaded when it starts, and its bricks' paths to the anchor are kept in a graph.
        var navMesh = spotObject.AddComponent<TelroDex.NavMeshBuilder>();
        Set(navMesh, "navMeshSurface", spotObject.AddComponent<UnityEngine.AI.NavMeshSurface>());
        Set(navMesh, "visibilityCondition", "Diorama:Navigate");
        Set(navMesh, "selectedMinifigureBindingName", "SelectedMinifigure");
        Set(building.AddComponent<SelectedMinifigureBinding>(), "_injectName", "SelectedMinifigure");
        spotObject.AddComponent<ConstructionSpotInitialSavegameLoader>();
        Set(spotObject.AddComponent<ConstructionSpotBuildGraphHandler>(), "selectedConstructionSpotBindingName", "SelectedConstructionSpot");

        // The spot is simulated; what it copies into the simulation beside its bricks: nothing here.
        Set(spot, "_spotType", ConstructionSpot.ConstructionSpotType.Simulated);
        Set(spot, "_copyOnSimulate", Child(spotObject, "CopyOnSimulate").transform);
        Set(spot, "_copyOnSimulate_SimulateOnly", Child(spotObject, "CopyOnSimulate_SimulateOnly").transform);
        building.SetActive(true);

        // The spot's simulation: copies of its active bricks (their simulate prefabs), joined into clusters, in a physics
        // scene of their own, into which the build environment around the spot moves while it runs.
        var environment = new GameObject("BuildEnvironment");
        environment.AddComponent<HierarchyServicesProvider>();
        Set(environment.AddComponent<TransformDefaultValueRootBinding>(), "_injectName", "BuildEnvironmentPivot");
        new GameObject("GlobalEntityInstantiator").AddComponent<GlobalEntityInstantiator>();
        var simulation = new GameObject("Simulation");
        simulation.SetActive(false);
        var physics = simulation.AddComponent<ConstructionSpotPhysicsHandler>();
        Set(physics, "constructionSpotBindingName", "SelectedConstructionSpot");
        Set(physics, "buildEnvironmentPivotBindingName", "BuildEnvironmentPivot");
        simulation.AddComponent<SimulatedBrickSpawner>();
        var cluster = UnityHost.CreatePrefab("Cluster");
        cluster.AddComponent<Rigidbody>();
        cluster.AddComponent<ClusterRootBinding>();
        Set(simulation.AddComponent<BrickClusterManager>(), "clusterPrefab", cluster);
        Set(simulation.AddComponent<PhysicsManager>(), "MRBPhysicsParameters", ScriptableObject.CreateInstance<PhysicsParameters>());
        simulation.AddComponent<ChecksumWatcher>();
        Set(simulation.AddComponent<BoolRootBinding>(), "_injectName", "PlayableSimulationLock");
        simulation.SetActive(true);
    }

    /// <summary>A palette slot: the brick it hands out, its counts, and a reference brick with the slot's area where new ones appear.</summary>
    static void Slot(GameObject palette, BrickShapeAndColor shapeAndColor, Vector3 position)
    {
        var slot = Child(palette, shapeAndColor.LegoBrickId);
        slot.transform.position = position;
        var shape = slot.AddComponent<BrickShapeAndColorDefaultValueRootBinding>();
        Set(shape, "_injectName", "SlotBrick");
        Set(shape, "defaultValue", shapeAndColor);
        Set(shape, "setDefaultOnEnable", DefaultValueRootBinding<BrickShapeAndColor>.RebindType.Always);
        Set(slot.AddComponent<BrickSetHandlerToBrickShapeAndColorCountBinding>(), "SourceName", "SlotBrick");
        slot.AddComponent<BrickShapeAndColorCountToCountBinding>();
        slot.AddComponent<BrickPalette>();
        // The slot's area, where the palette looks for the brick it handed out.
        Collider(Shown<Brick_Base>(Child(slot, "Reference"), shapeAndColor).gameObject, shapeAndColor.brickConfiguration, false);
    }

    /// <summary>A brick that is shown but not built (a palette's reference, a navigate or a simulated brick): its shape and visual.</summary>
    static T Shown<T>(GameObject go, BrickShapeAndColor shapeAndColor) where T : Brick_Base
    {
        Set(go.AddComponent<BrickShapeAndColorDefaultValueRootBinding>(), "defaultValue", shapeAndColor);
        return Visual(go.AddComponent<T>());
    }

    /// <summary>The brick's visual: a child with its renderer.</summary>
    static T Visual<T>(T brick) where T : Brick_Base
    {
        var visual = Child(brick.gameObject, "Visual").AddComponent<MeshRenderer>();
        Set(brick, "visualRenderer", visual);
        Set(brick, "visualTransform", visual.transform);
        Set(brick, "renderersToToggleInPaletteGhostBrick", new Renderer[0]);
        return brick;
    }

    /// <summary>A brick shape as its asset holds it.</summary>
    internal static BrickConfiguration Configuration(string legoId, int studsX, int studsZ, RotationalSymmetry symmetry)
    {
        var configuration = ScriptableObject.CreateInstance<BrickConfiguration>();
        configuration.name = legoId;
        int sizeX = studsX * 20, sizeZ = studsZ * 20;
        var up = new BrickConfiguration.Studs();
        var down = new BrickConfiguration.Studs();
        // Brick space: origin at the centre of the brick's bottom, studs on top (y 24), tubes under it (y 0).
        for (int x = 0; x < studsX; x++)
        {
            for (int z = 0; z < studsZ; z++)
            {
                up.studs.Add(new Vector3Int(x * 20 + 10 - sizeX / 2, 24, z * 20 + 10 - sizeZ / 2));
                down.studs.Add(new Vector3Int(x * 20 + 10 - sizeX / 2, 0, z * 20 + 10 - sizeZ / 2));
            }
        }
        Set(configuration, "legoId", legoId);
        Set(configuration, "localBounds", new BoundsInt(-sizeX / 2, 0, -sizeZ / 2, sizeX, 24, sizeZ));
        Set(configuration, "boxColliderTileCount", studsX * studsZ * 3);
        Set(configuration, "upStuds", up);
        Set(configuration, "downStuds", down);
        Set(configuration, "rotationalSymmetry", symmetry);
        Set(configuration, "brickSize", new Vector3Int(studsX, 3, studsZ));
        // The first stud's cell in brick space (its centre lies on a half cell, rounded up), from which the studs count.
        Set(configuration, "studSpaceOrigin", new Vector3Int(-((studsX - 1) / 2), 0, -((studsZ - 1) / 2)));
        return configuration;
    }

    /// <summary>The build, navigate and simulate prefabs (assets) of the shape, and the shape with its colour.</summary>
    internal static BrickShapeAndColor ShapeAndColor(BrickConfiguration configuration, BrickColorConfiguration color)
    {
        var shapeAndColor = new BrickShapeAndColor(configuration, color);
        Set(configuration, "buildPrefab", BrickObject(UnityHost.CreatePrefab(configuration.LegoId), shapeAndColor));
        Set(configuration, "navigatePrefab", Shown<Brick_Base>(UnityHost.CreatePrefab(configuration.LegoId + "_Navigate"), shapeAndColor).gameObject);
        var simulated = Shown<SimulatedBrick>(UnityHost.CreatePrefab(configuration.LegoId + "_Simulate"), shapeAndColor).gameObject;
        Collider(simulated, configuration);
        Set(configuration, "simulatePrefab", simulated);
        return shapeAndColor;
    }

    /// <summary>The brick's collider, on the Brick layer if it is a brick (a palette slot's is not).</summary>
    static BoxCollider Collider(GameObject go, BrickConfiguration configuration, bool brick = true)
    {
        go.layer = LayerMask.NameToLayer(brick ? "Brick" : "Default");
        var collider = go.AddComponent<BoxCollider>();
        collider.center = new Vector3(0, 12, 0);
        collider.size = configuration.LocalBounds.size;
        return collider;
    }

    /// <summary>A brick as its build prefab holds it: collider, state bindings (highlighted and selected too), shape binding, the Brick and its visual.</summary>
    internal static GameObject BrickObject(GameObject go, BrickShapeAndColor shapeAndColor)
    {
        var collider = Collider(go, shapeAndColor.brickConfiguration);
        var bools = new Dictionary<string, BoolRootBinding>();
        foreach (var name in new[] { "HasPathToAnchor", "InsideBuildVolume", "BrickError", "InPalette", "Highlighted", "Selected" })
        {
            Set(bools[name] = go.AddComponent<BoolRootBinding>(), "_injectName", name);
        }
        var active = go.AddComponent<BrickActiveBinding>();
        Set(active, "_injectName", "BrickActive");
        Set(active, "hasPathToAnchorBindingName", "HasPathToAnchor");
        Set(active, "isCompletelyInsideBuildVolumeBindingName", "InsideBuildVolume");
        var shape = go.AddComponent<BrickShapeAndColorDefaultValueRootBinding>();
        Set(shape, "defaultValue", shapeAndColor);
        Set(shape, "setDefaultOnEnable", DefaultValueRootBinding<BrickShapeAndColor>.RebindType.Always);
        var brick = Visual(go.AddComponent<Brick>());
        Set(brick, "hasPathToAnchorBindingName", "HasPathToAnchor");
        Set(brick, "isCompletelyInsideBuildVolumeBindingName", "InsideBuildVolume");
        Set(brick, "brickActiveBindingName", "BrickActive");
        Set(brick, "brickErrorBindingName", "BrickError");
        Set(brick, "inPaletteBindingName", "InPalette");
        Set(brick, "boxColliders", new[] { collider });
        Set(brick, "highlightedBinding", bools["Highlighted"]);
        Set(brick, "selectedBinding", bools["Selected"]);
        return go;
    }

    internal static TransformLegoGridBounds Volume(GameObject parent, string name, Vector3 center, Vector3 size)
    {
        var go = Child(parent, name);
        go.transform.localPosition = center;
        go.transform.localScale = size;
        return go.AddComponent<TransformLegoGridBounds>();
    }
}
