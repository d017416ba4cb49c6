/*
 * Drives the build-mode game code through a level scene built by hand. Build assembles a
 * construction spot with its anchor, volumes, palette, input and building services, adds level
 * bricks, waits until everything is initialized and switches to build mode. The tests use that
 * scene for several things: stud graph paths to the anchor; placing, stepping, rotating, deleting
 * and cloning bricks, each undone through ChangeHistory; no-build volumes; saving, loading,
 * matching and JSON conversion; finish criteria and areas; simulated brick copies and clusters;
 * and an instruction sequence that waits for a mask. Positions are in spot space, where one stud
 * step is 20 and one brick is 24 high.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelroDex;
using TelroDex.Grid;
using TelroDex.Unlockables;
using UnityEngine;
using Xunit;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.States;
using ZALVETIA.GameSDK;
using ZALVETIA.GameSDK.ConsistentPhysics;
using ZALVETIA.Undo;

namespace Tests
{
    public class BuildingTests : TestBase
    {
        /// <summary>A construction spot in build mode, as a level scene holds it, with its services.</summary>
        class Scene
        {
            public GameObject world;
            public ConstructionSpot spot;
            public StateManager stateManager;
            public ConstructionsProfile constructionsProfile;
            public BrickShapeAndColor brick2x2, brick2x4, brick1x2;
            public Brick anchor;
        }

        /// <summary>
        /// Each level brick is given as a shape index (0 the 2x2, 1 the 2x4, anything else the
        /// 1x2), a spot-space position and a yaw in degrees.
        /// </summary>
        static Scene Build(string data, params (int shape, Vector3Int position, int rotation)[] levelBricks)
        {
            DataFolder(data);

            var scene = new Scene();
            var red = ScriptableObject.CreateInstance<BrickColorConfiguration>();
            red.name = "Red";
            // Lego colour id 21 is the only colour. The serialized bricks below use it, and it is
            // also part of the material name Red_21.
            Set(red, "legoId", 21);
            var colors = ScriptableObject.CreateInstance<BrickColorConfigurationContainer>();
            Set(colors, "colors", new List<BrickColorConfiguration> { red });
            // The 2x2 looks the same after any quarter turn and the 2x4 only after half turns; the
            // save test's matching relies on this.
            scene.brick2x2 = BootBuilding.ShapeAndColor(BootBuilding.Configuration("3003", 2, 2, RotationalSymmetry.FourFold), red);
            scene.brick2x4 = BootBuilding.ShapeAndColor(BootBuilding.Configuration("3001", 2, 4, RotationalSymmetry.TwoFold), red);
            // Not in the spot's brick set.
            scene.brick1x2 = BootBuilding.ShapeAndColor(BootBuilding.Configuration("3004", 1, 2, RotationalSymmetry.TwoFold), red);
            var brickSet = ScriptableObject.CreateInstance<BrickSet>();
            brickSet.Bricks.Add(new BrickShapeAndColorCount(scene.brick2x2, 4, -1));
            brickSet.Bricks.Add(new BrickShapeAndColorCount(scene.brick2x4, 4, -1));

            var world = scene.world = Root("World");
            ProfileServices(world);
            scene.constructionsProfile = Add<ConstructionsProfile>(Child(world, "ConstructionsProfile"));
            Add<RewardProfile>(Child(world, "RewardProfile"));
            scene.stateManager = Add<StateManager>(Child(world, "StateManager"), "layerDefinitions", SceneData.LayerDefinitions("Screens", "Diorama", "ConstructionSpot", "SpotHUD", "Sky", "BuildModePalette", "BuildModePaletteCamera"));
            var bindings = Child(world, "Bindings");
            // The scene's spot is assigned to this binding only after initialization, once build
            // mode is set.
            var selectedSpot = Add<ConstructionSpotRootBinding>(bindings, "_injectName", "SelectedConstructionSpot");
            Add<BrickHandlerMetaRootBinding>(bindings, "_injectName", "SelectedBrickMeta");
            Add<BrickHandlerMetaRootBinding>(bindings, "_injectName", "ManipulatedBrickMeta");
            Add<BoolRootBinding>(bindings, "_injectName", "InputModifierDown");
            Add<BrickColorConfigurationsProvider>(Child(world, "Colors"), "brickColorsContainer", colors);
            // The boot scene's input: Rewired's input manager, pointer type, cursor and its snapper.
            var input = Child(world, "Input");
            InputServices(input, new Rewired.Data.UserData());
            input.AddComponent<ZALVETIA.GameSDK.PlayerInput.Rewired.CursorInputDelegator_Rewired>();
            input.AddComponent<ZALVETIA.GameSDK.Cursor.CursorPosition>();
            input.AddComponent<ZALVETIA.GameSDK.Cursor.CursorPositionSnapper>();
            var building = Child(world, "Building");
            Add<BrickTranslator2>(building, "selectedConstructionSpotBindingName", "SelectedConstructionSpot");
            Add<BrickRotator>(building, "selectedConstructionSpotBindingName", "SelectedConstructionSpot");
            Add<BrickRotator_Rewired>(building, "modifierBindingName", "InputModifierDown");
            Child(building, "RotateButton").AddComponent<UnityEngine.UI.Button>().gameObject.AddComponent<BrickRotateButton>();
            Add<ConstructionChangedEventHandler>(building, "selectedConstructionSpotBindingName", "SelectedConstructionSpot");
            Add<BrickErrorHandler>(building, "cinemachineImpulseTrigger", Add<CinemachineImpulseTrigger>(Child(building, "Shake")));
            Add<LevelFinishHandler>(building);
            // Consistent services step only while the ConstructionSpot layer is in SimulateMode.
            Add<ConsistentServicesStepper>(building, "simulatingLayerStates", new List<LayerState> { new LayerState("ConstructionSpot", "SimulateMode") },
                "pauseLayerStates", new List<LayerState>(), "resetLayerStateTransitions", new List<LayerStateTransition>());
            Add<BrickSelectionHandler>(building, "metaRootBindingName", "SelectedBrickMeta");

            var spotObject = Child(world, "Spot");
            // Centre y 100 and size 200 give bounds from 0 to 200 in height and from -200 to 200
            // across.
            var bounds = BootBuilding.Volume(spotObject, "Bounds", new Vector3(0, 100, 0), new Vector3(400, 200, 400));
            var buildVolumes = Child(spotObject, "BuildVolumes").AddComponent<CombinedBuildVolumes>();
            // The build volume spans x and z from -100 to 100 and y from 0 to 96.
            BootBuilding.Volume(buildVolumes.gameObject, "Volume", new Vector3(0, 48, 0), new Vector3(200, 96, 200));
            var instantiationParent = Child(spotObject, "Bricks");
            Add<BoolRootBinding>(spotObject, "_injectName", "ConstructionFinished");
            // The palette's brick set handler sits outside the world's services (the spot waits for it, and it for the spot).
            var palette = Root("Palette");
            Add<BrickSetListDefaultValueRootBinding>(palette, "_injectName", "BrickSets", "defaultValue", new List<BrickSet> { brickSet },
                "setDefaultOnEnable", DefaultValueRootBinding<List<BrickSet>>.RebindType.Always);
            spotObject.AddComponent<PointOfInterest>();
            scene.spot = Add<ConstructionSpot>(spotObject,
                "_brickRegistry", spotObject.AddComponent<BrickRegistry>(),
                "_navigateBrickRegistry", spotObject.AddComponent<NavigateBrickRegistry>(),
                "noBuildVolumeRegistry", spotObject.AddComponent<NoBuildVolumeRegistry>(),
                "_bounds", bounds,
                "_combinedBuildVolumes", buildVolumes,
                "_brickSetHandler", Add<BrickSetHandler>(palette, "brickSetsBindingName", "BrickSets"),
                "_instantiationParent", instantiationParent.transform,
                "_constructionFinishedBindingName", "ConstructionFinished",
                "selectedConstructionSpotBindingName", "SelectedConstructionSpot");
            // The no-build volume spans x -100 to -60 (centre -80, width 40) and z -20 to 20, next
            // to the anchor.
            var noBuild = BootBuilding.Volume(spotObject, "NoBuild", new Vector3(-80, 48, 0), new Vector3(40, 96, 40)).gameObject.AddComponent<NoBuildVolume>();
            // The anchor is a 2x4 at the spot's origin.
            scene.anchor = BootBuilding.BrickObject(Child(Child(spotObject, "Anchors"), "Anchor"), scene.brick2x4).GetComponent<Brick>();
            // Bricks the level holds, which the player may move (shape 0 is the 2x2, 1 the 2x4, 2 the 1x2).
            var levelParent = Child(instantiationParent, "ModifiableLevelBricks");
            foreach (var (shape, position, rotation) in levelBricks)
            {
                var brick = BootBuilding.BrickObject(Child(levelParent, "LevelBrick"), shape == 0 ? scene.brick2x2 : shape == 1 ? scene.brick2x4 : scene.brick1x2);
                brick.transform.localPosition = position;
                brick.transform.localRotation = Quaternion.Euler(0, rotation, 0);
            }

            // The world and the palette are activated separately, since the palette is a root of
            // its own.
            world.SetActive(true);
            palette.SetActive(true);
            // Frames run until the spot, the anchor and the profile report initialized, with a
            // limit of 100; if the limit is reached the assertion fails the test.
            Assert.True(UnityHost.RunUntil(() => scene.spot.IsInitialized() && scene.anchor.IsInitialized() && scene.constructionsProfile.IsInitialized(), 100));
            // The Diorama layer moves to ConstructionSpot first, and then the ConstructionSpot
            // layer moves to BuildMode.
            scene.stateManager.Set("Diorama", "ConstructionSpot");
            scene.stateManager.Set("ConstructionSpot", "BuildMode");
            selectedSpot.SetImmediate(scene.spot);
            Frames();
            return scene;
        }

        [Fact] // J42
        public void BricksConnectedStudToStudReachTheAnchorAndLooseOnesDoNot()
        {
            // On the anchor (a 2x4 at the origin), a 2x4 across on top of that, and a loose 2x2 beside;
            // a second 2x2 on the anchor's far end, apart from the first.
            var scene = Build("graph", (0, new Vector3Int(20, 24, 0), 0), (1, new Vector3Int(20, 48, 0), 90), (0, new Vector3Int(80, 24, 80), 0), (0, new Vector3Int(0, 24, -40), 0));
            // The code assumes the non-anchor bricks come back in the order they were passed to
            // Build.
            var bricks = scene.spot.ActiveBricks.Where(x => !x.IsAnchor).ToList();
            var (onAnchor, onTop, loose, onFarEnd) = (bricks[0], bricks[1], bricks[2], bricks[3]);

            var graph = new BuildModeGraph("Test");
            graph.CreateGraph(scene.spot.ActiveBricks);

            Assert.True(onAnchor.HasPathToAnchor);
            Assert.True(onTop.HasPathToAnchor);
            Assert.False(loose.HasPathToAnchor);
            // A brick is active exactly when it has a path to the anchor, as these pairs show.
            Assert.True(onTop.IsBrickActive);
            Assert.False(loose.IsBrickActive);

            // Taking the middle brick away leaves the top one without a path; putting it back joins them again.
            graph.RemoveBrick(onAnchor);
            Assert.False(onTop.HasPathToAnchor);
            graph.AddBrick(onAnchor);
            Assert.True(onTop.HasPathToAnchor);

            // Taking the anchor away leaves the bricks on it without a path; putting it back, they have one again.
            graph.RemoveBrick(scene.anchor);
            Assert.False(onTop.HasPathToAnchor);
            Assert.False(onFarEnd.HasPathToAnchor);
            graph.AddBrick(scene.anchor);
            Assert.True(onTop.HasPathToAnchor);
            Assert.True(onFarEnd.HasPathToAnchor);
        }

        /// <summary>The spot's bricks other than the anchor, as (lego id, position, rotation).</summary>
        static List<(string, Vector3Int, int)> Layout(Scene scene)
        {
            // Sorting by x gives the tests a fixed order when comparing layouts.
            return scene.spot.ActiveBricks.Where(x => !x.IsAnchor)
                .Select(x => (x.BrickConfiguration.LegoId, x.ConstructionSpotSpacePosition, x.ConstructionSpotSpaceRotation)).OrderBy(x => x.Item2.x).ToList();
        }

        /// <summary>Places a brick as the palette does, after saving the spot's state for undo.</summary>
        static Brick Placed(Scene scene, BrickShapeAndColor shapeAndColor, Vector3Int position)
        {
            // The spot's state is saved before the brick goes in, so a single Undo takes the
            // placement back.
            ChangeHistory.PerformCommand(SaveCurrentConstructionSpotStateCommand.CreateFromCurrentSpotState(scene.spot));
            Assert.True(BrickInstantiator.TryInstantiateBrickAtSpot(scene.spot, false, shapeAndColor, position, 0, true, out var brick));
            Frames();
            return brick;
        }

        [Fact] // J41
        public void BricksArePlacedSteppedRotatedAndDeletedAndEachIsUndone()
        {
            var scene = Build("build");
            var translator = scene.world.GetComponentInChildren<BrickTranslator2>();
            var rotateButton = scene.world.GetComponentInChildren<UnityEngine.UI.Button>();
            Assert.NotNull(ChangeHistory.CurrentContext);
            // The build prefab's material setter, first on it but late in order (1000), colours each brick from the world's material cachers.
            var template = new Material((Shader)null) { name = "Red" };
            var subMeshType = new BrickSubMeshType { legoColorId = 21 };
            subMeshType.variants.Add(new BrickSubMeshType.Variant { shaderKeywordFloat = ShaderKeywordFloat.TopAndSide__Default_AND__LowPrio, material = template });
            var subMeshTypes = ScriptableObject.CreateInstance<BrickSubMeshTypeContainer>();
            Set(subMeshTypes, "subMeshTypes", new List<BrickSubMeshType> { subMeshType });
            Add<BrickSubMeshTypeCacher>(scene.world, "brickSubMeshTypeContainer", subMeshTypes);
            scene.world.AddComponent<BrickColorMaterialCacher>();
            // The 2x4's build prefab becomes this object, so placing a 2x4 instantiates it
            // together with its material setter.
            var prefab = UnityHost.CreatePrefab("3001");
            prefab.AddComponent<BrickMaterialSetter>();
            Set(scene.brick2x4.brickConfiguration, "buildPrefab", BootBuilding.BrickObject(prefab, scene.brick2x4));

            var brick = Placed(scene, scene.brick2x4, new Vector3Int(0, 24, 0));
            Assert.Single(Layout(scene));
            Assert.Equal("Red_21", brick.VisualRenderer.sharedMaterial.name);
            // Undo restores the state saved before the placement, which leaves only the anchor.
            ChangeHistory.Undo();
            Frames();
            Assert.Empty(Layout(scene));

            brick = Placed(scene, scene.brick2x4, new Vector3Int(0, 24, 0));
            // A fresh save is needed before each change that should be undone on its own.
            ChangeHistory.PerformCommand(SaveCurrentConstructionSpotStateCommand.CreateFromCurrentSpotState(scene.spot));
            Assert.True(translator.MoveOrTeleportSelectedBricks(Vector3Int.right, true, new List<Brick> { brick }));
            // One step right moves the brick one stud, from x 0 to x 20.
            Assert.Equal(("3001", new Vector3Int(20, 24, 0), 0), Layout(scene).Single());
            // At x 20 the 2x4 stays well inside the build volume of x -100 to 100.
            Assert.True(brick.IsCompletelyInsideBuildVolume);
            ChangeHistory.Undo();
            Frames();
            Assert.Equal(("3001", new Vector3Int(0, 24, 0), 0), Layout(scene).Single());

            // The selected brick turns a quarter turn at a click on the rotate button.
            scene.world.GetComponentInChildren<BrickHandlerMetaRootBinding>().SetImmediate(new BrickHandlerMeta { Brick = scene.spot.ActiveBricks.Single(x => !x.IsAnchor) });
            Frames();
            // Clicking the button rotates the selected brick through BrickRotateButton. The yaw
            // goes from 0 to 90.
            rotateButton.onClick.Invoke();
            Assert.Equal(("3001", new Vector3Int(0, 24, 0), 90), Layout(scene).Single());
            ChangeHistory.Undo();
            Frames();
            Assert.Equal(("3001", new Vector3Int(0, 24, 0), 0), Layout(scene).Single());

            brick = scene.spot.ActiveBricks.Single(x => !x.IsAnchor);
            ChangeHistory.PerformCommand(SaveCurrentConstructionSpotStateCommand.CreateFromCurrentSpotState(scene.spot));
            // Deletion is saved first as well, and Undo brings the brick back with its position,
            // yaw and material.
            Assert.True(BrickInstantiator.TryDestroyBrickOfSpot(scene.spot, brick));
            Frames();
            Assert.Empty(Layout(scene));
            ChangeHistory.Undo();
            Frames();
            Assert.Equal(("3001", new Vector3Int(0, 24, 0), 0), Layout(scene).Single());
            Assert.Equal("Red_21", scene.spot.ActiveBricks.Single(x => !x.IsAnchor).VisualRenderer.sharedMaterial.name);
        }

        [Fact] // J41
        public void AStepTowardABrickJumpsBeyondWhatStandsInTheWayAndAJumpUpStopsAtTheSpotsTop()
        {
            var scene = Build("blocked", (0, new Vector3Int(60, 0, 0), 0));
            var translator = scene.world.GetComponentInChildren<BrickTranslator2>();
            // The placed 2x2 spans x 80 to 120, right next to the level brick on its left.
            var brick = Placed(scene, scene.brick2x2, new Vector3Int(100, 0, 0));

            // The level brick (x 40 to 80), then the anchor (x -20 to 20) stand in the way.
            Assert.True(translator.MoveOrTeleportSelectedBricks(Vector3Int.left, true, new List<Brick> { brick }));
            // The step skips the level brick (40 to 80) and the anchor (-20 to 20). It lands at x
            // -40, where the brick spans -60 to -20.
            Assert.Equal(new Vector3Int(-40, 0, 0), brick.ConstructionSpotSpacePosition);
            // With nothing above, the jump goes to the top of the spot's bounds (200 less the brick's 24).
            Assert.True(translator.MoveOrTeleportSelectedBricks(Vector3Int.up, false, new List<Brick> { brick }));
            // 176 is the bounds' top of 200 minus the brick's height of 24.
            Assert.Equal(new Vector3Int(-40, 176, 0), brick.ConstructionSpotSpacePosition);
        }

        [Fact] // J41
        public void InSandboxModeABrickFromOutsideTheSetIsClonedAndTheCloneIsUndone()
        {
            // The level brick is the 1x2 (3004), which is not in the spot's brick set.
            var scene = Build("clone", (2, new Vector3Int(0, 24, 20), 0));
            // Sandbox mode opens once the spot was finished, on the slot it is switched on for.
            scene.world.GetComponentInChildren<RewardProfile>().Reward(scene.spot.SpotFinishedReward);
            // The slot is selected first and sandbox mode is then turned on for that same slot.
            scene.constructionsProfile.SetSelectedSlot(scene.spot, "1");
            scene.constructionsProfile.ToggleSandboxModeOnSlot(scene.spot, "1", true);
            Assert.True(scene.spot.SandboxModeOn);
            var original = scene.spot.ActiveBricks.Single(x => !x.IsAnchor);

            ChangeHistory.PerformCommand(SaveCurrentConstructionSpotStateCommand.CreateFromCurrentSpotState(scene.spot));
            // With createCloneIfSandbox, the check also makes the clone, in the out parameter.
            Assert.True(original.IsCloneable(out var clone, createCloneIfSandbox: true));
            Frames();
            Assert.Equal(Brick.BrickSource.Palette, clone.Source);
            // The clone starts at the original's position, so both entries have the same position.
            Assert.Equal(new[] { original.ConstructionSpotSpacePosition, original.ConstructionSpotSpacePosition }, Layout(scene).Select(x => x.Item2));

            ChangeHistory.Undo();
            Frames();
            // Undo takes away only the clone and leaves the original level brick as it was.
            Assert.Equal(("3004", new Vector3Int(0, 24, 20), 0), Layout(scene).Single());
        }

        [Fact] // J41
        public void ABrickSteppedIntoANoBuildVolumeIsNotActive()
        {
            var scene = Build("nobuild");
            var translator = scene.world.GetComponentInChildren<BrickTranslator2>();
            var brick = Placed(scene, scene.brick2x2, new Vector3Int(-40, 24, 0));
            var graph = new BuildModeGraph("Test");

            // One step right takes the brick from x -40 to -20, where it spans -40 to 0, clear of
            // the no-build volume at -100 to -60.
            Assert.True(translator.MoveOrTeleportSelectedBricks(Vector3Int.right, true, new List<Brick> { brick }));
            graph.CreateGraph(scene.spot.ActiveBricks);
            Assert.False(brick.IsIntersectingNoBuildVolume);
            Assert.True(brick.IsBrickActive);

            // Two steps back it overlaps the no-build volume beside the anchor (x -100 to -60); the
            // step itself flips the brick's state.
            Assert.True(translator.MoveOrTeleportSelectedBricks(Vector3Int.left, true, new List<Brick> { brick }));
            // After two steps left the brick is at x -60 and spans -80 to -40, which overlaps the
            // no-build volume.
            Assert.True(translator.MoveOrTeleportSelectedBricks(Vector3Int.left, true, new List<Brick> { brick }));
            graph.CreateGraph(scene.spot.ActiveBricks);
            Frames();
            Assert.True(brick.IsIntersectingNoBuildVolume);
            // A brick in a no-build volume is left out of the rebuilt graph, so it has no path and
            // is not active.
            Assert.False(graph.IsInGraph(brick));
            Assert.False(brick.IsBrickActive);
        }

        [Fact] // J43
        public void AConstructionIsSavedLoadedMatchedAlsoRotatedAndConvertedToJson()
        {
            var scene = Build("save", (0, new Vector3Int(20, 24, 0), 0), (1, new Vector3Int(20, 48, 0), 90));
            // The construction is named 1, the slot it is saved to and loaded from.
            var saved = ConstructionSerializer.CreateSerializedConstruction(scene.spot.GetSerializableBricks(), "1");
            Assert.Equal(2, saved.Bricks.Count);
            // Saving with no slot named or selected is skipped instead of crashing.
            scene.constructionsProfile.SaveConstructionSpotSavegame(scene.spot, ConstructionSerializer.CreateSerializedConstruction(scene.spot.GetSerializableBricks(), ""), false);
            scene.constructionsProfile.SaveConstructionSpotSavegame(scene.spot, saved, false);

            // The profile goes through a full round trip: bytes out, data cleared, bytes back in.
            byte[] data = scene.constructionsProfile.Serialize();
            scene.constructionsProfile.ClearData();
            scene.constructionsProfile.Deserialize(data);
            var loaded = scene.constructionsProfile.GetConstructionSpotSavegame(scene.spot, "1", ConstructionsProfile.ConstructionLoadOrder.SlotSaved);

            Assert.Equal(2, ConstructionMatcher.GetIntersectingBricksCount(loaded.Bricks, saved.Bricks));
            // The 2x4 looks the same after half a turn about its centre, but not after a quarter turn.
            var brick2x4 = loaded.Bricks.Single(x => x.LegoBrickId == "3001");
            // The saved 2x4 has yaw 90. Yaw 270 differs from it by a half turn, which the 2x4's
            // two-fold symmetry maps onto itself, so both bricks still match.
            brick2x4.Rotation = 270;
            Assert.Equal(2, ConstructionMatcher.GetIntersectingBricksCount(loaded.Bricks, saved.Bricks));
            brick2x4.Rotation = 0;
            // Yaw 0 differs by a quarter turn, so only the 2x2 still matches.
            Assert.Equal(1, ConstructionMatcher.GetIntersectingBricksCount(loaded.Bricks, saved.Bricks));

            var json = saved.ToJson();
            var fromJson = SerializedConstructionExtensions.FromJson(json);
            Assert.Equal("1", fromJson.Name);
            Assert.Equal(2, ConstructionMatcher.GetIntersectingBricksCount(fromJson.Bricks, saved.Bricks));
        }

        [Fact] // J43
        public void ALoadedConstructionSkipsABrickWhoseShapeIsUnknownAndPlacesTheRest()
        {
            var scene = Build("unknown");
            var construction = new SerializedConstruction { Name = "1", Bricks = new List<SerializedBrick>
            {
                new SerializedBrick { LegoBrickId = "9999", LegoColorId = 21, Position = new Vector3(60, 0, 0), BrickValid = true },
                new SerializedBrick { LegoBrickId = "3003", LegoColorId = 21, Position = new Vector3(20, 24, 0), BrickValid = true },
            } };

            ConstructionSerializer.RuntimeLoadSerializedConstruction(construction, scene.spot, false);
            Frames();

            // Only the known 3003 remains, at its saved position with yaw 0.
            Assert.Equal(("3003", new Vector3Int(20, 24, 0), 0), Layout(scene).Single());
        }

        [Fact] // J44
        public void TheLevelFinishesWhenEnoughBricksAreActive()
        {
            var scene = Build("finish", (0, new Vector3Int(20, 24, 0), 0), (1, new Vector3Int(20, 48, 0), 90));
            var handler = scene.world.GetComponentInChildren<LevelFinishHandler>();
            int finished = 0;
            handler.LevelFinished += () => finished++;
            // The goal needs 3 valid bricks, and the scene starts with two on the anchor.
            var criteria = Add<FinishCriteria_ValidBrickCount>(Child(scene.spot.gameObject, "Goal"), "count", 3);
            // The frames let the handler pick up the new criteria.
            Frames(3);
            Assert.Contains(criteria, handler.FinishCriterias);
            Assert.False(criteria.Achieved);

            // A third brick on top of the others, then the graph makes all three active.
            var brick = Placed(scene, scene.brick2x2, new Vector3Int(20, 72, 0));
            new BuildModeGraph("Test").CreateGraph(scene.spot.ActiveBricks);
            Assert.True(brick.IsBrickActive);
            // An active third brick has not yet finished the level; the rotation that follows
            // changes the construction, and after it the criteria are met and LevelFinished is
            // raised once.
            Assert.Equal(0, finished);
            scene.world.GetComponentInChildren<BrickRotator>().RotateClockwise(new BrickHandlerMeta { Brick = brick });
            Frames(3);

            Assert.True(criteria.Achieved);
            Assert.True(handler.CanFinishLevel);
            Assert.Equal(1, finished);
        }

        [Fact]
        public void AMinifigureInTheAreaKeepsItsGoalWhenABrickFollowsIt()
        {
            var scene = Build("area");
            // ~0 sets every bit, so bodies on any layer count.
            var area = Add<FixedRigidbodyIntersectionArea>(Child(scene.spot.gameObject, "Area"), "allowedLayerMask", (LayerMask)~0);
            var criteria = Add<FinishCriteria_Area_Minifigure>(Child(area.gameObject, "Goal"));
            var figure = Child(scene.world, "Minifigure");
            figure.AddComponent<Rigidbody>();
            Add<MinifigureAnimatorUpdater>(figure, "animator", figure.AddComponent<Animator>(), "currentSkillConfigBindingName", "CurrentSkill");
            var brick = Child(scene.world, "Brick");
            brick.AddComponent<Rigidbody>();
            Frames(3);

            // SendMessage calls the area's trigger callback directly, standing for the physics
            // engine reporting the collider.
            area.SendMessage("OnTriggerEnter", figure.AddComponent<BoxCollider>());
            Assert.True(criteria.Achieved);
            // The brick entering too leaves the minifigure goal still achieved.
            area.SendMessage("OnTriggerEnter", brick.AddComponent<BoxCollider>());
            Assert.True(criteria.Achieved);
        }

        [Fact] // J45
        public void TheSimulatedBrickGraphConnectsTheCopiesAndBuildsOneClusterPerConnectedGroup()
        {
            // The third 2x2, at (80, 24, 80), is loose, as in the graph test.
            var scene = Build("simulate", (0, new Vector3Int(20, 24, 0), 0), (1, new Vector3Int(20, 48, 0), 90), (0, new Vector3Int(80, 24, 80), 0));
            new BuildModeGraph("Test").CreateGraph(scene.spot.ActiveBricks);
            var physics = Child(scene.world, "Physics");
            physics.AddComponent<GlobalEntityInstantiator>();
            // The physics manager gets a parameters object with default values.
            Add<PhysicsManager>(physics, "MRBPhysicsParameters", new ZALVETIA.MRBPhysics.PhysicsParameters());
            var clusterPrefab = UnityHost.CreatePrefab("Cluster");
            clusterPrefab.AddComponent<Rigidbody>();
            clusterPrefab.AddComponent<ZALVETIA.MRBPhysics.ClusterRootBinding>();
            var clusters = Add<ZALVETIA.MRBPhysics.BrickClusterManager>(physics, "clusterPrefab", clusterPrefab);
            var spawner = physics.AddComponent<SimulatedBrickSpawner>();
            Frames(3);

            // The anchor (it also anchors the simulation) and the two bricks with a path to it are
            // active and get simulated copies; the loose brick does not.
            var simulated = new List<SimulatedBrick>();
            var clusterable = new List<SimulatedBrick>();
            spawner.CreateSimulatedBricks(scene.spot.ActiveBricks, simulated, clusterable);
            Frames();
            // The anchor and the two bricks with a path to it give three copies; the loose brick
            // gives none.
            Assert.Equal(3, simulated.Count);

            var edgePool = new Pool<BrickGraphStudEdge<SimulatedBrick>>();
            var nodePool = new Pool<BrickGraphNode<SimulatedBrick>>();
            var graph = new BrickGraph<SimulatedBrick>(new BrickGraphNodeFactory<SimulatedBrick>(nodePool), new SimulatedBrickNodesAtStudConnector(edgePool), nodePool, edgePool);
            new SimulatedGraph(graph).CreateGraph(simulated);
            Assert.Equal(3, graph.nodes.Count);
            var lower = simulated.Single(x => x.BrickConfiguration.LegoId == "3003");
            var upper = simulated.Single(x => !x.IsAnchor && x.BrickConfiguration.LegoId == "3001");
            // The chain runs upper 2x4, then the 2x2, then the anchor, each brick having one
            // connection down.
            Assert.Same(lower, upper.connectionsDown.Single().ConnectedBrick);
            Assert.Single(lower.connectionsUp);
            Assert.True(lower.connectionsDown.Single().ConnectedBrick.IsAnchor);

            clusters.RebuildAllClusters(clusterable, graph);
            // All three copies are connected, so they form a single cluster and nothing is broken.
            Assert.Single(clusters.Clusters);
            Assert.False(clusters.ConstructionBroken);

            // The physics step reports two bodies in an area; its count binding follows.
            var area = Add<FixedRigidbodyIntersectionArea>(Child(physics, "Area"), "allowedLayerMask", (LayerMask)~0);
            var count = area.gameObject.AddComponent<AreaToIntersectionCountBinding>();
            var colliders = new List<BoxCollider>();
            foreach (var body in new[] { Child(physics, "Body1"), Child(physics, "Body2") })
            {
                body.AddComponent<Rigidbody>();
                colliders.Add(body.AddComponent<BoxCollider>());
                // colliders[^1] is the collider just added for this body.
                area.SendMessage("OnTriggerEnter", colliders[^1]);
            }
            Frames();
            Assert.Equal(2, count.Data);
            // The second body leaves: only the first is still reported staying, and the count falls once the hop protection has passed.
            Assert.True(UnityHost.RunUntil(() => { area.SendMessage("OnTriggerStay", colliders[0]); return count.Data == 1; }, 20));
        }

        [Fact] // J50
        public void AWaitForAMaskEndsOnceTheBricksPlacedAfterItMatchTheMask()
        {
            var scene = Build("mask");
            var mask = new SerializedConstruction { Name = "Mask", Bricks = new List<SerializedBrick> { new SerializedBrick { LegoBrickId = "3003", LegoColorId = 21, Position = new Vector3(20, 24, 0), BrickValid = true } } };
            object named = new NamedConstruction();
            Set(named, "name", "Mask");
            // The mask is stored as Base64 of its binary form.
            Set(named, "dataString", Convert.ToBase64String(mask.ToBinary()));
            Set(scene.spot, "_constructionSpotConstructions", Add<SerializedConstructionSpotConstructions>(scene.spot.gameObject, "constructions", new List<NamedConstruction> { (NamedConstruction)named }));
            var sequence = Child(scene.world, "Sequence");
            // The sequence is kept inactive until its handler's binding name is set below.
            sequence.SetActive(false);
            // The sheet holds one block, BuildMask, with a single WaitForMask instruction whose
            // parameter is the construction named Mask.
            var machine = ProgressionTests.Sequencer(sequence, "Block,Label,Instruction,Parameters\nBuildMask,,WaitForMask,Mask\n",
                (typeof(WaitForMatchIntersectionEqualsMaskInstructionHandler), "WaitForMask")).GetComponent<ZALVETIA.InstructionMachine.InstructionMachine>();
            Set(machine.GetComponent<WaitForMatchIntersectionEqualsMaskInstructionHandler>(), "selectedConstructionSpotBindingName", "SelectedConstructionSpot");
            sequence.SetActive(true);
            Frames();

            // The wait started on an empty spot ends once the player places the mask's brick.
            machine.ExecuteInstructionBlock("BuildMask");
            // The spot is still empty, so the machine stays busy waiting.
            Assert.False(machine.Idle);
            Placed(scene, scene.brick2x2, new Vector3Int(20, 24, 0));
            // Placing the mask's 2x2 at (20, 24, 0) matches the mask, and the machine becomes idle
            // within 10 frames.
            Assert.True(UnityHost.RunUntil(() => machine.Idle, 10));
        }
    }
}
