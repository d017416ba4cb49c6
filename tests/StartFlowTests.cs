/*
 * These tests run the game's start-up and several hub, camera, input, minifigure, sandbox, reward
 * and demo features inside a hosted Unity loop, step frames and then check scenes, bindings and
 * saved profiles. Start is the shared path: it points the host at a data folder, registers the
 * Boot scene's builders, runs the game assemblies' runtime-initialize methods around the first
 * scene load, and steps frames until BootGame reports done. Tests that restart call
 * UnityHost.Reset and then Start again with the same data folder, so whatever the first run saved
 * is read back by the second. Other tests skip Start and build their own inactive root: services,
 * bindings and the component under test are added with field-name and value pairs, then the root
 * is activated and frames are stepped so the components enable and resolve their bindings before
 * anything is asserted.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Rewired;
using Rewired.Data;
using TelroDex;
using TelroDex.Unlockables;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.States;
using ZALVETIA.GameSDK;
using ZALVETIA.GameSDK.PlayerInput;
using ZALVETIA.GameSDK.PlayerInput.Rewired;
using ZALVETIA.GameSDK.PlayerInput.Rewired.Vibration;
using ZALVETIA.GameSDK.Profiles;
using ZALVETIA.InstructionMachine;
using ZALVETIA.InstructionMachine.Excel;
using ZALVETIA.UserHandling;

namespace Tests
{
    /// <summary>
    /// Each test depends on the host's frame stepping: most state changes appear only after Frames
    /// or RunUntil, so asserting straight after an input or a Set would see the old state.
    /// </summary>
    public class StartFlowTests : TestBase
    {
        /// <summary>The start as example/ plays it, until the handler has swapped to the world and saved the profile.</summary>
        internal static void Start(string data)
        {
            // The data folder is where profiles are read and written, so two Start calls with the
            // same folder share a saved profile.
            UnityHost.SetDataFolder(data);
            // The Boot scene's builder creates the game objects and the progression objects when
            // that scene loads; RegisterScenes then adds the game's other scenes to the host.
            UnityHost.RegisterScene("Boot", scene =>
            {
                BootGame.Build();
                BootProgression.Build();
            });
            BootGame.RegisterScenes();
            // These three assemblies are the ones scanned for runtime-initialize methods; a type
            // whose initializer lives elsewhere would not be set up by this start.
            Assembly[] game = { typeof(InitializationBehaviour).Assembly, typeof(ZALVETIA.InstructionMachine.InstructionMachine).Assembly, typeof(SingleSceneHandler).Assembly };
            // The pass with true runs before the first scene loads and the pass with false runs
            // after it, in the same order Unity uses, so the before-load initializers can prepare
            // state that the Boot scene's objects read on load.
            UnityHost.RunRuntimeInitializeOnLoadMethods(true, game);
            UnityHost.LoadFirstScene();
            UnityHost.RunRuntimeInitializeOnLoadMethods(false, game);
            // RunUntil steps the host until BootGame.Done becomes true or the bound of 300 runs
            // out; it returns false when the bound runs out, so the assertion fails and no later
            // step runs on a half-started game.
            Assert.True(UnityHost.RunUntil(() => BootGame.Done, 300));
        }

        /// <summary>
        /// Several services of one type can exist side by side, so the lookup goes by InjectName as
        /// well; the first match is returned and null means none matched, which makes the caller's
        /// next member access throw.
        /// </summary>
        static T Service<T>(string injectName) where T : InitializationBehaviour
        {
            // The true argument also finds inactive objects, so a service on a disabled object is
            // still found.
            foreach (T service in Object.FindObjectsOfType<T>(true))
                if (service.InjectName == injectName)
                    return service;
            return null;
        }

        [Fact] // J01
        public void TheStartLoadsTheHubWorldSavesTheProfileAndTheNextStartContinuesThere()
        {
            // The folder's name is returned and reused below, so the second start reads the
            // profile the first one saved.
            string data = DataFolder("start");
            Start(data);

            // The first start has no profile to read and so ends in the hub.
            Assert.Equal("Hub", SceneManager.GetActiveScene().name);
            Assert.True(SingleSceneHandler.instance.HubSceneActive);
            Assert.Equal("Hub", Localizer.Text(SingleSceneHandler.instance.CurrentWorld.WorldNameLokaKey));
            // The profile lies in the signed-in user's folder.
            Assert.Equal(Path.Combine(Application.persistentDataPath, UserContext.instance.CurrentUser.UserId, "Profile.dat"), BootGame.ProfileFile);

            // Reset clears the host's scenes and objects; the files in the data folder stay, so
            // they are what the next start reads.
            UnityHost.Reset();
            var log = new List<string>();
            // The handler is added after the Reset and before the second Start, so the log holds
            // only the second start's messages and the exact line that names Hub can be looked
            // for.
            Application.logMessageReceived += (message, stack, type) => log.Add(message);
            Start(data);
            Assert.Contains("[BootGame] startup scene; last played world in the profile: Hub", log);
            // The reward named after the hub's first load is still held after the restart, which
            // shows rewards come back with the profile.
            Assert.True(RewardProfile.instance.HasReward("SceneLoadedOnce_Hub"));
        }

        [Fact] // J54
        public void TheHandlerSwapsToTheSelectedWorldAndBackToTheHub()
        {
            Start(DataFolder("swap"));
            var handler = SingleSceneHandler.instance;
            var swaps = new List<string>();
            // Each completed swap is recorded as the scene left, a ">" and the handler's active
            // scene at that moment, so a trip to Castle and back gives "Hub>Castle" then
            // "Castle>Hub".
            handler.SceneSwapComplete += (success, worldChanged, lastScene) => swaps.Add(lastScene + ">" + handler.ActiveSceneName);
            // The world asset is taken from the WorldProfile, so the later check of CurrentWorld
            // compares against this same object.
            var castle = Object.FindObjectOfType<WorldProfile>().GetWorldByName("Castle");

            var entry = Root("WorldEntry");
            // The entry's own binding, named EntryWorld, holds Castle by default.
            Add<WorldDefaultValueRootBinding>(entry, "_injectName", "EntryWorld", "defaultValue", castle);
            // The button binding has EntryWorld as its first source and SelectedWorld as its
            // second; the click below is what makes Castle the world that StartLoadWorldAsync
            // loads.
            Add<SetWorldBindingDataButton>(entry, "SourceName", "EntryWorld", "Source2Name", "SelectedWorld");
            var button = entry.AddComponent<Button>();
            // The map's Castle marker (kept over scene loads): the map camera looks at it once its scene is loaded.
            var marker = Root("Map");
            // Without this the marker would be destroyed with the hub when Castle loads, and the
            // camera target could not be checked afterwards.
            Object.DontDestroyOnLoad(marker);
            // The marker belongs to Castle's first scene.
            Add<SceneReferenceDefaultValueRootBinding>(marker, "_injectName", "MarkerScene", "defaultValue", castle.Scenes[0]);
            var lookAt = Add<TransformDefaultValueRootBinding>(marker, "_injectName", "MapLookAt");
            // The binder compares the loaded scene's name binding with the marker's scene binding
            // and, on a match, writes its cameraLookAt transform into the MapLookAt binding
            // checked after the swap.
            Add<CurrentSceneMapCameraTargetBinder>(marker, "cameraLookAt", marker.transform, "loadedSceneNameBindingName", "CurrentWorldSceneName",
                "correspondingSceneBindingName", "MarkerScene", "cameraLookAtBindingName", "MapLookAt");
            marker.SetActive(true);
            entry.SetActive(true);
            // One frame lets the new objects enable and resolve their bindings before the button
            // is used.
            Frames();
            button.onClick.Invoke();
            // The load only starts here; TransitionIntoLoadedSceneASAP asks the handler to switch
            // as soon as the load finishes, and without it the test would keep waiting in the hub.
            handler.StartLoadWorldAsync();
            handler.TransitionIntoLoadedSceneASAP();
            // The swap is done only when the active scene, the hub flag and the current world all
            // agree on Castle, within 100 steps.
            Assert.True(UnityHost.RunUntil(() => SceneManager.GetActiveScene().name == "Castle" && !handler.HubSceneActive && handler.CurrentWorld == castle, 100));
            Assert.Same(marker.transform, lookAt.Data);

            handler.StartLoadHubAsync();
            handler.TransitionIntoLoadedSceneASAP();
            Assert.True(UnityHost.RunUntil(() => handler.HubSceneActive, 100));
            Assert.Equal(new[] { "Hub>Castle", "Castle>Hub" }, swaps);
            // Returning to the hub unloads Castle, so no valid scene of that name is left.
            Assert.False(SceneManager.GetSceneByName("Castle").IsValid());
        }

        /// <summary>The hub's construction spot, entered in build mode and selected, as the game enters it.</summary>
        static ConstructionSpot EnterSpot()
        {
            // Whichever spot is found first is used; the hubs these tests load are expected to
            // hold one.
            var spot = Object.FindObjectOfType<ConstructionSpot>();
            var states = Object.FindObjectOfType<StateManager>();
            // The selected spot is set at once, before the state changes, so whatever reacts to
            // entering build mode can already read which spot it is.
            Service<ConstructionSpotRootBinding>("SelectedConstructionSpot").SetImmediate(spot);
            // Two state layers change: the spot layer goes to BuildMode and the diorama layer to
            // ConstructionSpot; the two frames that follow let the reactions to both run.
            states.Set("ConstructionSpot", "BuildMode");
            states.Set("Diorama", "ConstructionSpot");
            Frames(2);
            return spot;
        }

        [Fact] // J41
        public void InTheHubsSpotTheBrickUnderTheMouseIsHighlightedAClickSelectsItAndADragMovesItUndoably()
        {
            Start(DataFolder("picking"));
            var spot = EnterSpot();
            // The 2x2 shape is the palette slot's brick whose id is 3003; First throws if the slot
            // is missing, so the test stops there.
            var brick2x2 = Object.FindObjectsOfType<BrickShapeAndColorDefaultValueRootBinding>().First(x => x.InjectName == "SlotBrick" && x.Data.LegoBrickId == "3003").Data;
            // The brick goes to spot position (80, 0, 0) with rotation 0;
            // TryInstantiateBrickAtSpot returns false when it cannot place it, and the out value
            // is the brick that the hover, click and drag below act on.
            Assert.True(BrickInstantiator.TryInstantiateBrickAtSpot(spot, false, brick2x2, new Vector3Int(80, 0, 0), 0, true, out var brick));
            // Point turns a world x at height 24 on the z = 0 plane into a screen point through
            // the main camera, so the mouse lands over the brick at x 80 or along its drag path.
            void Point(float x) => InputStandIn.mousePosition = Camera.main.WorldToScreenPoint(new Vector3(x, 24, 0));

            Point(80);
            Frames(2);
            // Hovering alone is enough to set the highlighted brick binding; no button is pressed
            // yet.
            Assert.Equal(brick, Service<BrickHandlerMetaRootBinding>("HighlightedBrickMeta").Data.Brick);
            // Shows reads the brick's BoolRootBinding with the given inject name; Single throws if
            // the brick has none or several.
            bool Shows(string state) => brick.GetComponents<BoolRootBinding>().Single(x => x.InjectName == state).Data;
            Assert.True(Shows("Highlighted"));
            // Pressing the button over the highlighted brick selects it and starts the drag that
            // follows.
            InputStandIn.SetMouseButton(0, true);
            Frames(2);
            Assert.Equal(brick, Service<BrickHandlerMetaRootBinding>("SelectedBrickMeta").Data.Brick);
            Assert.True(Shows("Selected"));
            // The drag, over some frames, to x 120.
            Point(100);
            Frames();
            Point(120);
            Frames(2);
            InputStandIn.SetMouseButton(0, false);
            Frames(2);
            // The drop lands exactly on (120, 0, 0), so the drag moved the brick by 40 along x and
            // left y and z alone.
            Assert.Equal(new Vector3Int(120, 0, 0), brick.ConstructionSpotSpacePosition);

            // One undo reverts the drag as a single step.
            ZALVETIA.Undo.ChangeHistory.Undo();
            Frames();
            // The brick is looked for by position among the active placed bricks, not by
            // reference, so the check holds whether undo moves the same brick or places another at
            // (80, 0, 0).
            Assert.Contains(spot.ActiveBricks, x => !x.InPalette && x.ConstructionSpotSpacePosition == new Vector3Int(80, 0, 0));
        }

        [Fact] // J44
        public void AConstructionSavedOnLeavingTheSpotIsLoadedOnEnteringItAfterAWorldTripAndFinishesTheLevel()
        {
            Start(DataFolder("finish"));
            var spot = EnterSpot();
            // The same 2x2 slot brick as in the picking test.
            var brick2x2 = Object.FindObjectsOfType<BrickShapeAndColorDefaultValueRootBinding>().First(x => x.InjectName == "SlotBrick" && x.Data.LegoBrickId == "3003").Data;
            // The spot's default construction (a 2x2 on the anchor) and a second brick, saved on leaving the spot.
            Assert.True(BrickInstantiator.TryInstantiateBrickAtSpot(spot, false, brick2x2, new Vector3Int(0, 24, 40), 0, true, out _));
            // Switching the diorama layer to Navigate is what leaves the spot.
            Object.FindObjectOfType<StateManager>().Set("Diorama", "Navigate");
            Frames();
            // Outside the spot its palette's slots are hidden.
            Assert.Empty(Object.FindObjectsOfType<BrickPalette>());
            var handler = SingleSceneHandler.instance;
            // The world is put straight into SelectedWorld instead of going through a button.
            Service<WorldDefaultValueRootBinding>("SelectedWorld").SetImmediate(Object.FindObjectOfType<WorldProfile>().GetWorldByName("Castle"));
            handler.StartLoadWorldAsync();
            handler.TransitionIntoLoadedSceneASAP();
            Assert.True(UnityHost.RunUntil(() => SceneManager.GetActiveScene().name == "Castle", 100));
            handler.StartLoadHubAsync();
            handler.TransitionIntoLoadedSceneASAP();
            Assert.True(UnityHost.RunUntil(() => handler.HubSceneActive, 100));
            // Extra frames let the reloaded hub's objects start up before they are looked up.
            Frames(3);

            // The hub was loaded again, so the spot is found anew instead of using the reference
            // taken before the trip.
            spot = Object.FindObjectOfType<ConstructionSpot>();
            int finished = 0;
            // The handler counts how often LevelFinished fires; the check below wants exactly one.
            Object.FindObjectOfType<LevelFinishHandler>().LevelFinished += () => finished++;
            var goal = Root("Goal");
            // The goal sits under the spot, so its finish criterion belongs to that spot.
            goal.transform.SetParent(spot.transform, false);
            // A count of 2 matches the loaded construction: the default 2x2 on the anchor plus the
            // saved brick at (0, 24, 40) are two valid bricks, so entering the spot meets the
            // criterion.
            Add<FinishCriteria_ValidBrickCount>(goal, "count", 2);
            goal.SetActive(true);
            // Entering the spot again loads its saved construction, and the criterion is checked
            // against it.
            EnterSpot();
            Frames(3);

            Assert.Equal(1, finished);
            Assert.Contains(spot.BrickRegistry.Elements, x => !x.InPalette && x.ConstructionSpotSpacePosition == new Vector3Int(0, 24, 40));
            // The palette hands out bricks again.
            Assert.Contains(spot.BrickRegistry.Elements, x => x.InPalette);

            // The clear button empties the spot and saves it so.
            var clear = Root("Clear");
            clear.AddComponent<Button>();
            // The clear button finds the spot through the SelectedConstructionSpot binding that
            // EnterSpot set.
            Add<ClearConstructionButton>(clear, "constructionSpotBindingName", "SelectedConstructionSpot");
            clear.SetActive(true);
            Frames();
            clear.GetComponent<Button>().onClick.Invoke();
            // The saved game for slot "0", read in the SlotSaved order, holds no bricks after the
            // clear, so the clear is saved at once and not only shown.
            Assert.Empty(Object.FindObjectOfType<ConstructionsProfile>().GetConstructionSpotSavegame(spot, "0", ConstructionsProfile.ConstructionLoadOrder.SlotSaved).Bricks);
        }

        [Fact] // J14, J46
        public void AWorldUnlockablePlaysItsSequenceOnTheBootMachineWhichShowsItsTextAndLoadsTheSpotsSavedConstruction()
        {
            Start(DataFolder("sequence"));
            var spot = EnterSpot();
            // The hub's sequences and an unlockable that plays one once its reward is held.
            var door = Root("Door");
            // The CSV rows give block, label, instruction and parameters; the row with an empty
            // block follows OpenDoor, so OpenDoor shows the text Welcome and then loads the spot's
            // Default construction, while LoadOther asks for a construction named Nowhere.
            var source = new ExcelInstructionBlockProvider.CsvFileConfiguration_Excel();
            Set(source, "csv", new TextAsset("Block,Label,Instruction,Parameters\nOpenDoor,,Text,Welcome\n,,ConstructionSpotLoadConstruction,Default\n" +
                "LoadOther,,ConstructionSpotLoadConstruction,Nowhere\n") { name = "HubSequences" });
            // The provider is the only source of these blocks, so the machine can run OpenDoor and
            // LoadOther by name.
            Add<ExcelInstructionBlockProvider>(door, "sources", new List<ExcelInstructionBlockProvider.CsvFileConfiguration_Excel> { source });
            // The unlockable, with id Door, waits for the reward Key and then plays OpenDoor.
            var unlockable = Add<PlaySequenceUnlockable>(door, "_id", "Door", "_rewardRequirement", "Key", "sequenceName", "OpenDoor");
            door.SetActive(true);
            // Two frames let the provider and the unlockable start up before the reward is
            // granted.
            Frames(2);

            RewardProfile.instance.Reward("Key");
            // Consuming the reward marks that the unlockable has played; the test waits for it for
            // up to 60 steps.
            Assert.True(UnityHost.RunUntil(() => RewardProfile.instance.HasRewardConsumed(unlockable), 60));

            Assert.Equal("Welcome", Service<StringRootBinding>("InstructionText").Data);
            Assert.Equal("Hub", SingleSceneHandler.instance.ActiveSceneName);
            // The Default construction placed a non-anchor brick at (0, 24, 0), and the hub stays
            // the active scene while the sequence plays.
            Assert.Contains(spot.BrickRegistry.Elements, x => !x.InPalette && !x.IsAnchor && x.ConstructionSpotSpacePosition == new Vector3Int(0, 24, 0));
            // A construction the spot does not hold ends the block with an error.
            var machine = Object.FindObjectOfType<InstructionMachine>();
            var ended = new List<bool>();
            machine.Ended += (m, ok) => ended.Add(ok);
            // LoadOther's one instruction names a construction the spot does not hold.
            machine.ExecuteInstructionBlock("LoadOther");
            // Idle is waited for before checking, so the ended list is complete; exactly one end,
            // with false, is expected.
            Assert.True(UnityHost.RunUntil(() => machine.Idle, 10));
            Assert.Equal(new[] { false }, ended);
        }

        [Fact] // J41, J45
        public void InTheHubsSpotABlockedMoveShowsABrickErrorAndSimulateModeRunsCopiesOfTheBricksUntilBuildMode()
        {
            Start(DataFolder("simulate"));
            var spot = EnterSpot();
            var brick2x2 = Object.FindObjectsOfType<BrickShapeAndColorDefaultValueRootBinding>().First(x => x.InjectName == "SlotBrick" && x.Data.LegoBrickId == "3003").Data;
            // A brick at the spot's edge can't move further out: the error shows and the game goes on.
            Assert.True(BrickInstantiator.TryInstantiateBrickAtSpot(spot, false, brick2x2, new Vector3Int(180, 0, 0), 0, true, out var edge));
            // The false result is the blocked move; the call returns instead of throwing, which is
            // how the game goes on.
            Assert.False(Object.FindObjectOfType<BrickTranslator2>().MoveOrTeleportSelectedBricks(Vector3Int.right, true, new List<Brick> { edge }));
            // The blocked brick's BrickError flag is set.
            Assert.True(edge.GetComponents<BoolRootBinding>().Single(x => x.InjectName == "BrickError").Data);
            var stepper = ConsistentServicesStepper.instance;
            var states = Object.FindObjectOfType<StateManager>();
            // A jungle light ray above the spot; the 2x2's simulate prefab is the jewel, holding the cave door's centrepiece.
            var jewel = brick2x2.brickConfiguration.SimulatePrefab;
            // Off is the Closed child and on the Open child; Open is turned off so the door starts
            // closed and the later check of Open shows the ray's effect.
            Add<Spot_Jungle_CaveDoorMechanism_Centerpiece>(jewel, "offHierarchy", Child(jewel, "Closed"), "onHierarchy", Child(jewel, "Open")).transform.Find("Open").gameObject.SetActive(false);
            var ray = Root("LightRay");
            // The ray is placed high above the spot, so its beam falls down onto the bricks.
            ray.transform.position = new Vector3(0, 500, 0);
            var (line, switchTop) = (Child(ray, "Beam").AddComponent<LineRenderer>(), Child(ray, "SwitchTop"));
            // The ray looks for the jewel by the brick name 3003, the same name the simulated copy
            // is found by below.
            Add<Spot_Jungle_CaveDoorMechanism_LightRay>(ray, "jewelBrickName", "3003", "switchTop", switchTop, "switchBox", Child(ray, "SwitchBox").AddComponent<Rigidbody>(), "line", line);
            ray.SetActive(true);

            // Switching to SimulateMode starts the stepper's simulation and saves the build, since
            // leaving build mode saves it.
            states.Set("ConstructionSpot", "SimulateMode");
            Frames(5);
            // The anchor and the brick on it are simulated by copies in one cluster; the loose one at the edge is not.
            Assert.Equal(ConsistentServicesStepper.SimulationState.Started, stepper.CurrentSimulationState);
            // Two copies: the anchor and the 2x2 on it; the loose edge brick is not copied.
            Assert.Equal(2, Object.FindObjectsOfType<SimulatedBrick>().Length);
            Assert.Single(Object.FindObjectsOfType<ZALVETIA.MRBPhysics.ClusterRootBinding>());
            // The palette's slots show in build mode only; leaving it saved the build (the brick on the anchor and the edge one).
            Assert.Empty(Object.FindObjectsOfType<BrickPalette>());
            // The saved count of 2 is the brick on the anchor and the edge brick; the anchor is
            // not among the saved bricks.
            Assert.Equal(2, Object.FindObjectOfType<ConstructionsProfile>().GetConstructionSpotSavegame(spot, "0", ConstructionsProfile.ConstructionLoadOrder.SlotSaved).Bricks.Count);
            // The jungle's light ray falls on the jewel (the 2x2's copy) and opens the cave door: its switch and centrepiece.
            Assert.Equal(Vector3.down * 452, line.GetPosition(1));
            Assert.False(switchTop.activeSelf);
            // The Open child shows on the copy named 3003.
            Assert.True(Object.FindObjectsOfType<SimulatedBrick>().Single(x => x.name == "3003").transform.Find("Open").gameObject.activeSelf);

            // Going back to BuildMode stops the simulation, removes the copies and their cluster,
            // and brings the palette's slots back.
            states.Set("ConstructionSpot", "BuildMode");
            Frames(2);
            Assert.Equal(ConsistentServicesStepper.SimulationState.Stopped, stepper.CurrentSimulationState);
            Assert.Empty(Object.FindObjectsOfType<SimulatedBrick>());
            Assert.Empty(Object.FindObjectsOfType<ZALVETIA.MRBPhysics.ClusterRootBinding>());
            Assert.Equal(2, Object.FindObjectsOfType<BrickPalette>().Length);
        }

        /// <summary>
        /// The camera's input delegator with the scene's input services, under an inactive root. Rewired's configuration maps a
        /// gamepad's right stick to rotate, and the mouse's left button and wheel to the pointer-down and zoom actions.
        /// </summary>
        static Camera_InputDelegator CameraInput(out GameObject root)
        {
            // The Rewired configuration is built in code so that each action maps to a known
            // element id.
            var data = new UserData();
            // One joystick is added so that Joysticks[0] exists for the tests to feed.
            data.joysticks.Add(new UserData.JoystickData());
            var stick = new UserData.ControllerMapData { controllerType = ControllerType.Joystick };
            var mouse = new UserData.ControllerMapData { controllerType = ControllerType.Mouse };
            // Each tuple declares an action and binds it to an element on its map: stick elements
            // 2 and 3 turn the camera on x and y, mouse element 3 is FingerDown and mouse element
            // 2 is Zoom.
            foreach (var (map, action, element) in new[] { (stick, "CameraRotateX", 2), (stick, "CameraRotateY", 3), (mouse, "FingerDown", 3), (mouse, "Zoom", 2) })
            {
                data.actions.Add(action);
                map.elements.Add(new UserData.ActionElementMapData { action = action, elementId = element });
            }
            // These actions are declared with no element bound to them, so they exist in the
            // configuration but nothing drives them.
            data.actions.AddRange(new[] { "CameraHorizontal", "CameraVertical", "CameraPanX", "CameraPanY", "Recenter", "CursorHorizontal", "CursorVertical" });
            data.maps.AddRange(new[] { stick, mouse });
            root = Root("Camera");
            // HierarchyServicesProvider lets the components under the root resolve the bindings
            // named below.
            root.AddComponent<HierarchyServicesProvider>();
            InputServices(root, data);
            // The delegator's state layers come from the scene's layer definitions.
            Add<StateManager>(root, "layerDefinitions", SceneData.LayerDefinitions());
            // The delegator reads InputModifierDown by the name passed to it below.
            Add<BoolRootBinding>(root, "_injectName", "InputModifierDown");
            Add<BrickHandlerMetaRootBinding>(root, "_injectName", "ManipulatedBrickMeta");
            // The delegator goes on a child of the inactive root and starts only when the caller
            // activates the root; the recenter list is empty, so no recenter transitions are set
            // up.
            return Add<Camera_InputDelegator>(Child(root, "CameraInput"), "recenterTransitions", new List<Camera_InputDelegator.RecenterConfig>(),
                "inputModifierDownBindingName", "InputModifierDown");
        }

        [Fact] // J55
        public void TheCameraDelegatorTurnsAFedRotateAxisIntoItsRotateEvent()
        {
            var camera = CameraInput(out var root);
            // Three frames let the input services and the delegator start up.
            root.SetActive(true);
            Frames(3);
            // The pointer type is forced to Touch, so the touch sensitivity applies to the axis
            // fed below.
            PointerTypeManager.instance.LastPointerType = PointerTypeManager.PointerType.Touch;
            var rotations = new List<Vector2>();
            // The event is subscribed only after start-up, so nothing sent during start-up is
            // recorded.
            camera.Rotate += rotations.Add;
            Frames();
            // No rotation is sent while the rotate axes rest at zero.
            Assert.Empty(rotations);

            // Element 2 of the stick is CameraRotateX, so 0.5 goes to x: 0.5 × 1 × 0.1 = 0.05, and
            // y stays 0.
            ReInput.controllers.Joysticks[0].SetAxisValue(2, 0.5f);
            Frames();

            // value = input * multiplier (1, 1) * touch sensitivity 0.1
            Assert.Equal(new Vector2(0.05f, 0f), rotations[rotations.Count - 1]);
        }

        [Fact] // J55
        public void DraggingWithTheMouseRotatesTheCameraByTheCursorsMove()
        {
            var camera = CameraInput(out var root);
            // The pointer type setter, the cursor delegator and the cursor position let the mouse
            // move the cursor and set the pointer type to mouse, so the mouse sensitivity applies.
            root.AddComponent<PointerTypeSetter_Rewired>();
            root.AddComponent<CursorInputDelegator_Rewired>();
            root.AddComponent<ZALVETIA.GameSDK.Cursor.CursorPosition>();
            root.SetActive(true);
            Frames(3);
            var rotations = new List<Vector2>();
            camera.Rotate += rotations.Add;
            var activeChanges = new List<bool>();
            camera.RotateAxisActiveChange += activeChanges.Add;
            // Press at (500, 300) and move to (540, 320): a move of (40, 20), times 0.5, gives the
            // rotation (20, 10).
            InputStandIn.mousePosition = new Vector3(500, 300);
            InputStandIn.SetMouseButton(0, true);
            Frames(2);
            InputStandIn.mousePosition = new Vector3(540, 320);
            Frames();

            // value = the cursor's move * mouse sensitivity 0.5 * multiplier (1, 1)
            Assert.Equal(new Vector2(20f, 10f), rotations[rotations.Count - 1]);
            // The drag turns rotating on once and keeps it on, without flickering off every frame.
            Assert.Equal(new[] { true }, activeChanges);
        }

        [Fact] // J56
        public void ALandingSpotIsListedAndItsButtonWarpsTheSelectedMinifigureThere()
        {
            var root = Root("Level");
            root.AddComponent<HierarchyServicesProvider>();
            Add<StateManager>(root, "layerDefinitions", SceneData.LayerDefinitions());
            // LandingSpotHandler collects the landing spots and offers them under the LandingSpots
            // name that the list creator reads.
            Add<LandingSpotHandler>(root, "_injectName", "LandingSpots");
            var minifigure = Child(root, "Minifigure");
            minifigure.AddComponent<NavMeshAgent>();
            Add<TelroDex.Skills.SkillConfigDefaultValueRootBinding>(root, "_injectName", "CurrentSkill");
            // The animator updater reads the current skill through the CurrentSkill binding added
            // on the root.
            var figure = Add<MinifigureAnimatorUpdater>(minifigure, "animator", minifigure.AddComponent<Animator>(), "currentSkillConfigBindingName", "CurrentSkill");
            var figureBinding = Add<MinifigureToMinifigureBinding>(minifigure, "_injectName", "Minifigure");
            // The selected minifigure binding sits on its own child; it is set after activation
            // below, and the landing button reads it as its second source.
            var selected = Add<SelectedMinifigureBinding>(Child(root, "SelectedMinifigure"), "_injectName", "SelectedMinifigure");
            // The face: its material setter with its material provider and the eye and mouth targets.
            var face = Child(minifigure, "Face");
            face.AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material(Shader.Find("Minifigure/Face")) { name = "FaceMat" } };
            // The face's renderer materials are offered under FaceMaterials, the name the facial
            // setter is given as its material provider.
            Add<RendererMaterialInstanceHandler>(face, "_injectName", "FaceMaterials");
            // The eye and mouth targets are given as transform bindings; the facial setter reads
            // them by these names.
            Add<TransformDefaultValueRootBinding>(minifigure, "_injectName", "Eyes", "defaultValue", Child(minifigure, "Eyes_Target").transform);
            Add<TransformDefaultValueRootBinding>(minifigure, "_injectName", "Mouth", "defaultValue", Child(minifigure, "Mouth_Target").transform);
            Add<MinifigureFacialAnimations_MaterialPropertySetter>(face, "materialProviderName", "FaceMaterials", "eyesMappingTransformBindingName", "Eyes", "mouthMappingTransformBindingName", "Mouth");
            var spot = Child(root, "Bridge");
            // The spot stands at (40, 0, 8) with a yaw of 90, the pose the warp must copy to the
            // minifigure.
            spot.transform.position = new Vector3(40, 0, 8);
            spot.transform.rotation = Quaternion.Euler(0, 90, 0);
            spot.AddComponent<LandingSpot>();
            // The entry prefab is the template the list copies once for each landing spot.
            var entry = UnityHost.CreatePrefab("LandingSpotEntry");
            // Each copy's LandingSpot binding holds its spot, which the button reads as its first
            // source.
            Add<LandingSpotRootBinding>(entry, "_injectName", "LandingSpot");
            Add<LandingSpotButton>(entry, "SourceName", "LandingSpot", "Source2Name", "SelectedMinifigure");
            entry.AddComponent<Button>();
            // The creator builds one entry from the prefab for each spot listed under
            // LandingSpots.
            Add<LandingSpotUICreator>(Child(root, "LandingSpotList"), "bindingSourceName", "LandingSpots", "prefabToInstantiate", entry);
            root.SetActive(true);
            selected.Set(figure);
            // Two frames let the list and the facial setter finish starting up.
            Frames(2);

            // The face's start-up gets its material provider and finishes; the minifigure's own binding holds it.
            Assert.True(face.GetComponent<MinifigureFacialAnimations_MaterialPropertySetter>().IsInitialized());
            Assert.Same(figure, figureBinding.Data);
            Assert.Equal(new[] { spot.GetComponent<LandingSpot>() }, root.GetComponent<LandingSpotHandler>().Data);
            var button = Assert.Single(root.GetComponentsInChildren<LandingSpotButton>());
            // The click warps the selected minifigure onto the listed spot.
            button.GetComponent<Button>().onClick.Invoke();

            Assert.Equal(new Vector3(40, 0, 8), minifigure.transform.position);
            // The yaw is compared to three decimal places, since a rotation read back as Euler
            // angles need not be exactly 90.
            Assert.Equal(90f, minifigure.transform.eulerAngles.y, 3);

            // Disabling the spot removes it from the handler's list, and its button goes away with
            // it.
            spot.SetActive(false);
            Frames(2);
            Assert.Empty(root.GetComponent<LandingSpotHandler>().Data);
            Assert.Empty(root.GetComponentsInChildren<LandingSpotButton>());
        }

        [Fact] // J56
        public void HoldingTheMouseOverTheGroundSteersTheSelectedMinifigureTowardThePointUnderTheCursor()
        {
            // Only the folder setup is needed here; the returned name is not used.
            DataFolder("steering");
            var data = new UserData();
            data.actions.AddRange(new[] { "Horizontal", "Vertical" });
            // The PointAndClick custom controller has two axes, and its map feeds element 0 to
            // Horizontal and element 1 to Vertical, the two axes the steering writes and the test
            // reads back.
            data.customControllers.Add(new UserData.CustomControllerData { name = "PointAndClick", axisCount = 2 });
            var steer = new UserData.ControllerMapData { controllerType = ControllerType.Custom };
            steer.elements.Add(new UserData.ActionElementMapData { action = "Horizontal", elementId = 0 });
            steer.elements.Add(new UserData.ActionElementMapData { action = "Vertical", elementId = 1 });
            data.maps.Add(steer);
            var root = Root("Level");
            ProfileServices(root);
            // The steering's two stop options are read through the OptionsProfile.
            Add<OptionsProfile>(Child(root, "OptionsProfile"));
            InputServices(root, data);
            root.AddComponent<PointerTypeSetter_Rewired>();
            // The surface's layer mask is 1 << 9, which selects layer 9, the layer the step is put
            // on below.
            Add<NavMeshSurface>(root, "m_LayerMask", (LayerMask)(1 << 9));
            Add<StateManager>(root, "layerDefinitions", SceneData.LayerDefinitions());
            // The stepper gets empty state lists, so no layer state starts, pauses or resets
            // simulation.
            Add<ConsistentServicesStepper>(root, "simulatingLayerStates", new List<LayerState>(), "pauseLayerStates", new List<LayerState>(), "resetLayerStateTransitions", new List<LayerStateTransition>());
            Add<TelroDex.Skills.SkillConfigDefaultValueRootBinding>(root, "_injectName", "CurrentSkill");
            Add<SelectedMinifigureBinding>(Child(root, "SelectedMinifigure"), "_injectName", "SelectedMinifigure");
            var minifigure = Child(root, "Minifigure");
            Add<MinifigureAnimatorUpdater>(minifigure, "animator", minifigure.AddComponent<Animator>(), "currentSkillConfigBindingName", "CurrentSkill");
            Add<FrictionCharacterController_ConsistentStepped>(minifigure, "_massDistributionRays", new List<ProjectAgentRaySetting>());
            // The minifigure selects itself on enable, so the steering has a minifigure to steer.
            Add<SelectMinifigureOnEnable>(minifigure, "selectedMinifigureRootBindingName", "SelectedMinifigure");
            var camera = Child(root, "MainCamera");
            camera.tag = "MainCamera";
            camera.transform.position = new Vector3(0, 50, 0);
            // The camera looks straight down from y 50 with an orthographic size of 60, so a
            // screen point maps back to a fixed x and z on the ground.
            camera.transform.rotation = Quaternion.Euler(90, 0, 0);
            var view = Add<Camera>(camera, "m_Orthographic", true, "m_OrthographicSize", 60f);
            // A raised step of ground, on the surface's layer, under the cursor.
            var step = Child(root, "Step");
            step.layer = 9;
            step.transform.position = new Vector3(30, 1, 40);
            // The box is 2 high and centred at y 1, so its top is at y 2, the height of the
            // cursor's point and of the indicator.
            step.AddComponent<BoxCollider>().size = new Vector3(20, 2, 20);
            var indicator = UnityHost.CreatePrefab("TargetIndicator");
            Add<PnCSteeringInput>(Child(root, "Steering"), "targetIndicatorPrefab", indicator,
                "stopOnFingerUpOptionConfig", BoolOption("StopOnFingerUp", "false"), "stopOnMouseUpOptionConfig", BoolOption("StopOnMouseUp", "false"));
            root.SetActive(true);
            Frames(5);
            var player = ReInput.players.GetPlayer(0);
            // With no press yet the axes read zero.
            Assert.Equal(Vector2.zero, player.GetAxis2D("Horizontal", "Vertical"));

            // The cursor is placed over the step's top at (30, 2, 40).
            InputStandIn.mousePosition = view.WorldToScreenPoint(new Vector3(30, 2, 40));
            InputStandIn.SetMouseButton(0, true);
            Frames(2);

            // Toward the hit on the step, (30, 40) from the minifigure, as a unit axis.
            Vector2 axes = player.GetAxis2D("Horizontal", "Vertical");
            // From the minifigure at the origin the target is (30, 40), of length 50, so the unit
            // axis is (30/50, 40/50) = (0.6, 0.8).
            Assert.Equal(0.6f, axes.x, 3);
            Assert.Equal(0.8f, axes.y, 3);
            // The indicator's copy (the game names copies with a leading °) stands on the step, not on the plane under the minifigure.
            var target = GameObject.Find("°TargetIndicator").transform.position;
            // The indicator's copy stands on the step's top at (30, 2, 40), to three decimal
            // places.
            Assert.Equal(0f, Vector3.Distance(new Vector3(30, 2, 40), target), 3);
        }

        /// <summary>
        /// The handler gets one configuration per set, red first; with no saved choice red is the
        /// one selected, which the sandbox test checks after the first start.
        /// </summary>
        static SandboxBrickSetHandler Palette(BrickSet red, BrickSet blue, out BrickSetDefaultValueRootBinding selected, out BrickSetDefaultValueRootBinding picked)
        {
            var root = Root("SandboxPalette");
            root.AddComponent<HierarchyServicesProvider>();
            // Selected is the set the sandbox uses; picked is the palette UI's choice.
            selected = Add<BrickSetDefaultValueRootBinding>(Child(root, "Selected"), "_injectName", "SandboxBrickSet");
            picked = Add<BrickSetDefaultValueRootBinding>(Child(root, "Picked"), "_injectName", "SandboxPaletteBrickSet");
            var configurations = new List<SandboxBrickSetHandler.BrickSetConfiguration>();
            foreach (var set in new[] { red, blue })
            {
                var configuration = new SandboxBrickSetHandler.BrickSetConfiguration();
                Set(configuration, "_brickSet", set);
                configurations.Add(configuration);
            }
            var handler = Add<SandboxBrickSetHandler>(Child(root, "Handler"), "configurations", configurations,
                "sandboxSelectedBrickSetBindingName", "SandboxBrickSet", "sandboxPaletteUISelectedBrickSetBindingName", "SandboxPaletteBrickSet",
                "updateTransition", LayerStateTransition.FromAnyToSpecific(new LayerState("Screens", "Sandbox")));
            root.SetActive(true);
            // One frame lets the handler start up before the caller reads the bindings.
            Frames();
            return handler;
        }

        [Fact] // J57
        public void ThePickedSandboxPaletteIsSavedInTheSandboxProfileAndChosenAgainOnTheNextStart()
        {
            string data = DataFolder("sandbox");
            var red = ScriptableObject.CreateInstance<BrickSet>();
            // The profile stores the set's name, so the names must be set for the saved choice to
            // match a set again after the restart.
            red.name = "Red";
            var blue = ScriptableObject.CreateInstance<BrickSet>();
            blue.name = "Blue";
            Start(data);
            // The palette is built after Start, so the sandbox profile already exists when the
            // handler starts.
            Palette(red, blue, out var selected, out var picked);
            Assert.Equal(red, selected.Data);

            picked.Set(blue);
            Frames();
            // Entering the Sandbox screen is what copies the picked set into the selected one and
            // into the profile.
            Object.FindObjectOfType<StateManager>().Set("Screens", "Sandbox");
            Assert.Equal(blue, selected.Data);
            Assert.Equal("Blue", Object.FindObjectOfType<SandboxProfile>().SerializedSandboxMode.SelectedSandboxModeColorBrickSet);
            ProfilesHandler.instance.SaveProfile();
            // SaveProfile runs asynchronously; waiting for the Loaded state, up to 50 steps, makes
            // sure the file is written before the reset.
            Assert.True(UnityHost.RunUntil(() => ProfilesHandler.instance.ProfileState == ProfilesHandler.State.Loaded, 50));

            UnityHost.Reset();
            Start(data);
            // The palette is rebuilt with the same red and blue sets; the saved name Blue selects
            // blue, and the picked binding follows it.
            Palette(red, blue, out selected, out picked);
            Assert.Equal(blue, selected.Data);
            Assert.Equal(blue, picked.Data);
        }

        [Fact] // J58
        public void TheRewardScreenBindingsShowTheGenericProviderOfThePointOfInterest()
        {
            var root = Root("RewardScreen");
            root.AddComponent<HierarchyServicesProvider>();
            var poi = Child(root, "Chest");
            poi.AddComponent<PointOfInterest>();
            // The generic provider sits under the point of interest's child, holding a name, a
            // description and an amount of 3.
            Add<RewardScreenDataProvider_Generic>(Child(poi, "Reward"), "_name", "Golden Brick", "_description", "A shiny one", "_amount", 3);
            var selected = Add<PointOfInterestDefaultValueRootBinding>(Child(root, "SelectedPoi"), "_injectName", "SelectedPoi");
            // This binding reads the selected point of interest and offers its reward provider
            // under RewardProvider, the source the three text bindings read.
            Add<PointOfInterestToIRewardScreenDataProviderBinding>(Child(root, "Provider"), "_injectName", "RewardProvider", "SourceName", "SelectedPoi");
            var name = Add<RewardScreenDataProviderNameToStringBinding>(Child(root, "Name"), "SourceName", "RewardProvider");
            var description = Add<RewardScreenDataProviderDescriptionToStringBinding>(Child(root, "Description"), "SourceName", "RewardProvider");
            var amount = Add<RewardScreenDataProviderAmountToStringBinding>(Child(root, "Amount"), "SourceName", "RewardProvider");
            root.SetActive(true);
            // One frame lets the bindings start up before a point of interest is selected.
            Frames();

            selected.Set(poi.GetComponent<PointOfInterest>());
            Frames(2);

            Assert.Equal("Golden Brick", name.Data);
            Assert.Equal("A shiny one", description.Data);
            // The amount 3 arrives as the string "3".
            Assert.Equal("3", amount.Data);
        }

        [Fact] // J59
        public void TheNavigateLoaderPlacesTheSavedConstructionOfItsSpot()
        {
            Start(DataFolder("navigate"));
            var profile = Object.FindObjectOfType<ConstructionsProfile>();
            // The construction is added straight into the Bridge level under the name
            // "Bridge.Slot1", serialized with ToBinary and marked Finished, with one valid 3003
            // brick in colour 21 at (0, 24, 0).
            profile.GetOrCreateSerializedLevel("Bridge").LevelConstructions.Add(new SerializedLevelConstruction
            {
                ConstructionName = "Bridge.Slot1",
                ConstructionData = new SerializedConstruction { Name = "Slot1", Finished = true, Bricks = { new SerializedBrick { LegoBrickId = "3003", LegoColorId = 21, Position = new Vector3(0, 24, 0), BrickValid = true } } }.ToBinary()
            });
            // Selecting Slot1 for Bridge is what makes this construction the one the loader picks.
            profile.SetSelectedSlot("Bridge", "Slot1");

            // A navigate view of the hub's construction spot.
            var level = Root("Navigate");
            level.AddComponent<HierarchyServicesProvider>();
            Add<SelectedMinifigureBinding>(level, "_injectName", "SelectedMinifigure");
            // The builder is visible in the Diorama:Navigate state and reads the selected
            // minifigure by its binding name.
            Add<TelroDex.NavMeshBuilder>(level, "navMeshSurface", level.AddComponent<NavMeshSurface>(),
                "visibilityCondition", "Diorama:Navigate", "selectedMinifigureBindingName", "SelectedMinifigure");
            // With onlyFinished set, an unfinished construction would not be loaded; this one is
            // marked Finished, so it passes.
            var loader = Add<NavigateConstructionLoader>(Child(level, "Bridge"), "spotName", "Bridge", "onlyFinished", true);
            var loaded = new List<SerializedConstruction>();
            // The event gets each loaded construction, so a single entry means the loader placed
            // exactly one.
            loader.OnConstructionLoaded += loaded.Add;
            level.SetActive(true);
            Frames(2);

            var construction = Assert.Single(loaded);
            Assert.Equal("Slot1", construction.Name);
            // Its brick is shown by the hub's navigate prefab of its shape.
            var brick = Assert.Single(loader.transform.Find("ConstructionParent").GetComponentsInChildren<Brick_Base>());
            // The shape id 3003 is shown by a brick named with the suffix "_Navigate".
            Assert.Equal("3003_Navigate", brick.name);
        }

        [Fact] // J60
        public void TheDemoShowsTheThanksWindowOnceItsTriggerRewardIsHeld()
        {
            Start(DataFolder("demo"));
            var demo = Root("Demo");
            // The handler shows the thanks window once the DemoCompleted reward is held.
            Add<DEMOHandler>(demo, "thanksForPlayingTriggerReward", "DemoCompleted");
            demo.SetActive(true);
            Frames();
            var states = Object.FindObjectOfType<StateManager>();
            // Before the reward the Windows layer is not in its Thanks state.
            Assert.False(states.IsSet("Windows", "Thanks"));

            RewardProfile.instance.Reward("DemoCompleted");
            // One frame after the reward is enough for the window's state to be set.
            Frames();

            Assert.True(states.IsSet("Windows", "Thanks"));
        }

        [Fact] // J60
        public void TheShowFloorDemoMutesTheMixerWithoutInputAndAKeyBringsTheSoundBack()
        {
            var mixer = new AudioMixer();
            // The mixer starts with MasterVolume exposed at 0.
            mixer.ExposeParameter("MasterVolume", 0f);
            var root = Root("ShowFloor");
            root.AddComponent<HierarchyServicesProvider>();
            InputServices(root, new UserData());
            root.AddComponent<PointerTypeSetter_Rewired>();
            var playing = Add<BoolRootBinding>(root, "_injectName", "DemoVideoPlaying");
            // The video handler mutes the mixer after 1 second without input and reports through
            // the DemoVideoPlaying binding.
            Add<SHOWFLOORDEMOVideoHandler>(Child(root, "DemoVideo"), "globalAudioMixerMaster", mixer, "noInputTimerSec", 1f, "demoVideoPlayingBindingName", "DemoVideoPlaying");
            // With 0.25 s frames, the first three frames stay under the 1 s timer and three more
            // pass it.
            UnityHost.FrameTime = 0.25f;
            root.SetActive(true);
            Frames(3);
            // The volume is still 0 and no video is playing, since the timer has not run out.
            Assert.True(mixer.GetFloat("MasterVolume", out float volume) && volume == 0f);
            Assert.False(playing.Data);

            Frames(3);
            // Past the timer the master volume is -80 and the video binding is true.
            Assert.True(mixer.GetFloat("MasterVolume", out volume) && volume == -80f);
            Assert.True(playing.Data);

            // A single key press counts as input: the volume goes back to 0 and the video stops.
            InputStandIn.SetKey(KeyCode.Space, true);
            Frames();

            Assert.True(mixer.GetFloat("MasterVolume", out volume) && volume == 0f);
            Assert.False(playing.Data);
        }
    }
}
