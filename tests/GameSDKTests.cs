/*
 * Drives the game SDK's Rewired-based input from scripted gamepad values and touches, then checks
 * what reaches game code. This covers pointer-type switching, touch controller axes, action and
 * long-press buttons, menu navigation, a cursor clamped to the screen, vibration motors, and
 * canvas scaling from aspect ratio and a saved UI-scale option. Gamepad builds the Rewired user
 * data, InputScene adds the input services to a root, and Start activates that root and fixes the
 * starting pointer type. Tests then set button or axis values on Pad, step frames and assert.
 * Dispose clears a static hook that would otherwise outlive the objects it points at.
 */
using System.Collections.Generic;
using Rewired;
using Rewired.Data;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using ZALVETIA.Essentials;
using ZALVETIA.GameSDK;
using ZALVETIA.GameSDK.Cursor;
using ZALVETIA.GameSDK.PlayerInput;
using ZALVETIA.GameSDK.PlayerInput.Rewired;
using ZALVETIA.GameSDK.PlayerInput.Rewired.Vibration;
using PointerType = ZALVETIA.GameSDK.PlayerInput.PointerTypeManager.PointerType;

namespace Tests
{
    public class GameSDKTests : TestBase, System.IDisposable
    {
        // Element ids of the stand-in's gamepad.
        const int LeftStickX = 0, LeftStickY = 1, ActionBottomRow1 = 4, DPadUp = 19, DPadDown = 21;

        /// <summary>
        /// Counts clicks through the CSButton override, so the long-press test needs no Button
        /// listener.
        /// </summary>
        public class ClickCounter : CSButton
        {
            public int clicks;
            protected override void OnClicked() => clicks++;
        }

        /// <summary>One gamepad and a map of the given category binding the actions to its elements.</summary>
        static UserData Gamepad(string category, params (string action, int element)[] bindings)
        {
            var data = new UserData();
            data.mapCategories.Add("Menu");
            data.joysticks.Add(new UserData.JoystickData());
            var map = new UserData.ControllerMapData { controllerType = ControllerType.Joystick, category = category };
            foreach (var (action, element) in bindings)
            {
                // An action bound to several elements is still added only once to the action list.
                if (!data.actions.Contains(action))
                {
                    data.actions.Add(action);
                }
                // Each pair binds one action to one element id in the single joystick map.
                map.elements.Add(new UserData.ActionElementMapData { action = action, elementId = element });
            }
            data.maps.Add(map);
            return data;
        }

        /// <summary>The boot scene's input objects: Rewired's input manager, the pointer type and the controller handlers.</summary>
        static GameObject InputScene(UserData data)
        {
            var root = Root("Input");
            InputServices(root, data);
            return root;
        }

        /// <summary>
        /// The first joystick, the only one that Gamepad declares.
        /// </summary>
        static Joystick Pad => ReInput.controllers.Joysticks[0];

        /// <summary>
        /// The game's statics outlive the test: the scale option hook of the destroyed options is let go.
        /// </summary>
        public void Dispose()
        {
            Config_GameSDK.keyboardUIScaleEval = null;
        }

        static void Start(GameObject root, PointerType pointerType)
        {
            root.SetActive(true);
            // Three frames let the input services initialize before the pointer type is forced, so
            // every test starts from a known type.
            Frames(3);
            PointerTypeManager.instance.LastPointerType = pointerType;
        }

        [Fact] // J28
        public void PointerTypeSwitchesFromMouseToControllerWhenAControllerActionFires()
        {
            var root = InputScene(Gamepad("Default", ("Submit", ActionBottomRow1)));
            root.AddComponent<PointerTypeSetter_Rewired>();
            Start(root, PointerType.MOUSE);
            int changes = 0;
            PointerTypeManager.instance.OnInputTypeChanged += () => changes++;
            // A frame with no input must leave the pointer type at mouse.
            Frames();
            Assert.Equal(PointerType.MOUSE, PointerTypeManager.instance.LastPointerType);

            Pad.SetButtonValue(ActionBottomRow1, true);
            Frames();

            Assert.Equal(1f, ReInput.players.GetPlayer(0).GetAxis("Submit"));
            Assert.Equal(PointerType.CONTROLLER, PointerTypeManager.instance.LastPointerType);
            // Exactly one change event fires for the switch.
            Assert.Equal(1, changes);
        }

        [Fact] // J28
        public void HeldTouchesMakeTheTouchPointerWinAndDriveTheTouchController()
        {
            CSTouchInput.Initialize();
            var data = Gamepad("Default", ("Submit", ActionBottomRow1));
            // Six axes come first, so the one-finger button is element 6; axis 0 follows the finger's x.
            data.customControllers.Add(new UserData.CustomControllerData { name = "Touch", tag = "TouchController", buttonCount = 3, axisCount = 6 });
            data.actions.AddRange(new[] { "Tap", "DragX" });
            data.maps.Add(new UserData.ControllerMapData
            {
                controllerType = ControllerType.Custom,
                elements = { new UserData.ActionElementMapData { action = "Tap", elementId = 6 }, new UserData.ActionElementMapData { action = "DragX", elementId = 0 } },
            });
            var root = InputScene(data);
            root.AddComponent<PointerTypeSetter_Rewired>();
            root.AddComponent<RewiredTouchControllerHandler>();
            Start(root, PointerType.MOUSE);
            var player = ReInput.players.GetPlayer(0);

            // A touch and a gamepad press arrive in the same frame, and the test expects the touch
            // pointer type to win.
            InputStandIn.SetTouches(new Touch { fingerId = 3, position = new Vector2(100, 200), phase = TouchPhase.Began });
            Pad.SetButtonValue(ActionBottomRow1, true);
            Frames();
            Assert.Equal(1, CSTouchInput.GetTouchCount());
            Assert.Equal(PointerType.TOUCH, PointerTypeManager.instance.LastPointerType);
            Assert.Equal(1f, player.GetAxis("Tap"));

            InputStandIn.SetTouches(new Touch { fingerId = 3, position = new Vector2(150, 200), phase = TouchPhase.Moved });
            Frames();
            // The finger moves from x 100 to x 150, so DragX reads 50.
            Assert.Equal(50f, player.GetAxis("DragX"));

            // With no touches left the count drops to 0 and Tap is released.
            InputStandIn.SetTouches();
            Frames();
            Assert.Equal(0, CSTouchInput.GetTouchCount());
            Assert.Equal(0f, player.GetAxis("Tap"));
        }

        [Fact] // J29
        public void ARewiredButtonIsClickedByItsActionInTheFocusedMap()
        {
            var root = InputScene(Gamepad("Menu", ("Submit", ActionBottomRow1)));
            // The map built above has category Menu, which this focus stack names as its
            // controller map.
            Add<InputFocusStack>(root, "_focuserName", "Main", "rewiredControllerMap", "Menu");
            var go = Child(root, "OK");
            var button = go.AddComponent<Button>();
            Add<RewiredButton>(go, "_action", "Submit");
            int clicks = 0;
            button.onClick.AddListener(() => clicks++);
            // Its label shows the action's glyph from the controller meta table.
            object glyph = new ControllerMetaTable.ControllerMetaElementContainer();
            Set(glyph, "tMPTextSpriteTag", "<sprite name=\"A\">");
            var table = ScriptableObject.CreateInstance<ControllerMetaTable>();
            // The key is the element name that the label's Submit action resolves to, mapped to
            // its sprite tag.
            Set(table, "mapping", new GenericDictionary<string, ControllerMetaTable.ControllerMetaElementContainer> { ["Action_Bottom_Row_1"] = (ControllerMetaTable.ControllerMetaElementContainer)glyph });
            var entry = new RewiredControllerMetaHandler.RewiredInputActionControllerMetaHanderMetaTable();
            Set(entry, "pointerType", PointerType.CONTROLLER);
            Set(entry, "objectReference", table);
            Set(root.GetComponent<RewiredControllerMetaHandler>(), "metaTables", new List<RewiredControllerMetaHandler.RewiredInputActionControllerMetaHanderMetaTable> { entry });
            var text = go.AddComponent<TMPro.TextMeshProUGUI>();
            // The action tag in the pattern becomes the controller glyph, and {0} takes the
            // object's name, which gives the expected text.
            Add<ComponentPropertyText>(go, "propertyName", "name", "pattern", "Press <action=\"Submit\"> for {0}", "unityObj", go,
                "textUpdater", go.AddComponent<RewiredInputActionControllerTMPTagReplacerUITextUpdater>());
            Start(root, PointerType.CONTROLLER);
            Frames();
            Assert.Equal("Press <sprite name=\"A\"> for OK", text.text);

            Pad.SetButtonValue(ActionBottomRow1, true);
            Frames(2);
            Assert.Equal(1, clicks);
            // Releasing before pressing again makes the second press a new press rather than a
            // held one.
            Pad.SetButtonValue(ActionBottomRow1, false);
            Frames();
            Pad.SetButtonValue(ActionBottomRow1, true);
            Frames();
            Assert.Equal(2, clicks);

            // Once the control-map handler disables the action, its button no longer fires.
            RewiredControllerMapHandler.instance.DisableActionMap("Submit");
            Pad.SetButtonValue(ActionBottomRow1, false);
            Frames();
            Pad.SetButtonValue(ActionBottomRow1, true);
            Frames();
            Assert.Equal(2, clicks);
        }

        [Fact] // J29
        public void ALongPressButtonClicksOnlyAfterItsTime()
        {
            var root = InputScene(Gamepad("Menu", ("Submit", ActionBottomRow1)));
            Add<InputFocusStack>(root, "_focuserName", "Main", "rewiredControllerMap", "Menu");
            var fill = Add<FloatRootBinding>(root, "_injectName", "Fill");
            var go = Child(root, "Hold");
            go.AddComponent<Button>();
            var counter = go.AddComponent<ClickCounter>();
            // Holding Submit for 0.5 seconds triggers the click. Halfway through, Fill is expected
            // between 0.3 and 0.7, and back at 0 once the click fires.
            Add<RewiredButton_LongPress>(go, "_action", "Submit", "fillAmountBindingName", "Fill", "longPressDuration", 0.5f);
            Start(root, PointerType.CONTROLLER);

            Pad.SetButtonValue(ActionBottomRow1, true);
            Frames(15);
            Assert.Equal(0, counter.clicks);
            Assert.InRange(fill.Data, 0.3f, 0.7f);

            Assert.True(UnityHost.RunUntil(() => counter.clicks == 1, 30));
            Assert.Equal(0f, fill.Data);
            // Holding for 40 more frames does not click a second time.
            Frames(40);
            Assert.Equal(1, counter.clicks);
        }

        [Fact] // J29
        public void TheNavigatorMovesTheSelectionDownToTheNextSelectable()
        {
            var data = Gamepad("Menu", ("Submit", ActionBottomRow1), ("Up", DPadUp), ("Down", DPadDown));
            // The remaining navigation actions are declared without bindings.
            data.actions.AddRange(new[] { "Left", "Right", "Horizontal", "Vertical" });
            var root = InputScene(data);
            Add<InputFocusStack>(root, "_focuserName", "Main", "rewiredControllerMap", "Menu");
            var selected = Add<RewiredSelectableRootBinding>(root, "_injectName", "SelectedRewiredSelectable");
            var camera = Child(root, "Camera").AddComponent<Camera>();
            Add<RewiredSelectablesNavigator_Generic>(root, "_camera", camera, "eventSystemNavigation", false);
            var canvas = Child(root, "Canvas");
            canvas.AddComponent<RectTransform>();
            canvas.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
            RewiredSelectable Entry(string name, float y)
            {
                var go = Child(canvas, name);
                go.AddComponent<RectTransform>().anchoredPosition = new Vector2(0, y);
                go.AddComponent<Button>();
                return Add<RewiredSelectable>(go, "_handling", RewiredSelectable.HandlingEnum.Navigateable);
            }
            // Both entries share x 0; Top sits at y 100 and Bottom at y -100, so Down from Top
            // leads to Bottom.
            var top = Entry("Top", 100);
            var bottom = Entry("Bottom", -100);
            Start(root, PointerType.CONTROLLER);
            Frames(2);
            // The test expects Top to be selected first.
            Assert.Same(top, selected.Data);

            Pad.SetButtonValue(DPadDown, true);
            Frames(2);
            Assert.Same(bottom, selected.Data);
            // The navigator moves the EventSystem selection along with the binding.
            Assert.Same(bottom.gameObject, EventSystem.current.currentSelectedGameObject);

            // Nothing lies further down.
            Pad.SetButtonValue(DPadDown, false);
            Frames();
            Pad.SetButtonValue(DPadDown, true);
            Frames(2);
            Assert.Same(bottom, selected.Data);
        }

        [Fact] // J30
        public void TheStickMovesTheCursorWhichStopsAtTheScreenEdge()
        {
            var root = InputScene(Gamepad("Default", ("CursorHorizontal", LeftStickX), ("CursorVertical", LeftStickY)));
            root.AddComponent<CursorInputDelegator_Rewired>();
            var cursor = root.AddComponent<CursorPosition>();
            // The clamp manipulator is looked up by name through reflection on the cursor's
            // assembly.
            root.AddComponent(typeof(CursorPosition).Assembly.GetType("ZALVETIA.GameSDK.Cursor.CursorPositionManipulator_ClampToScreen"));
            Start(root, PointerType.CONTROLLER);
            // The cursor starts at 960, 540, the centre of a 1920 x 1080 screen.
            Assert.Equal(new Vector2(960, 540), cursor.CursorPosition_SS);

            Pad.SetAxisValue(LeftStickX, 1f);
            Frames(10);
            Assert.InRange(cursor.CursorPosition_SS.x, 961f, 1100f);
            Assert.Equal(540f, cursor.CursorPosition_SS.y);

            // RunUntil allows up to 600 frames for x to reach Screen.width. The ten further frames
            // then show that the cursor stays at the edge instead of passing it.
            Assert.True(UnityHost.RunUntil(() => cursor.CursorPosition_SS.x == Screen.width, 600));
            Frames(10);
            Assert.Equal(new Vector2(Screen.width, 540), cursor.CursorPosition_SS);
        }

        [Fact] // J31
        public void AScheduledImpulseReachesThePadsMotorsUntilItEnds()
        {
            var root = InputScene(Gamepad("Default", ("Submit", ActionBottomRow1)));
            // A freshly created hardware profile is passed as the fallback.
            Add<VibrationImpulseListener>(root, "fallbackSettings", ScriptableObject.CreateInstance<VibrationImpulseHardwareProfile>());
            Start(root, PointerType.CONTROLLER);
            Frames();
            Assert.Equal(0f, Pad.vibrationLeftMotor);

            // A left-only impulse of 0.8 lasting 2 seconds: after 60 frames it is still running,
            // with the left motor between 0.3 and 0.8 and the right motor off.
            Assert.True(new VibrationImpulse(0.8f, 2f, VibrationImpulse.ForceImpactEnum.Left).Schedule(out _));
            Frames(60);
            Assert.InRange(Pad.vibrationLeftMotor, 0.3f, 0.8f);
            Assert.Equal(0f, Pad.vibrationRightMotor);

            // RunUntil gives the impulse up to 90 more frames to reach 0. CancelAll then clears
            // whatever the static module still holds, for later tests.
            Assert.True(UnityHost.RunUntil(() => Pad.vibrationLeftMotor == 0f, 90));
            VibrationImpulseModule.CancelAll();
        }

        [Fact] // J32
        public void TheCanvasScaleFollowsTheAspectRatioAndTheUIScaleOption()
        {
            // Saved options go to a folder under the system temp path.
            UnityHost.SetDataFolder(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "GameSDKTests"));
            var root = InputScene(Gamepad("Default"));
            ProfileServices(root);
            var options = Add<OptionsProfile>(Child(root, "Options"));
            root.AddComponent<ResolutionManager>();
            var uiScale = ScriptableObject.CreateInstance<SavedOptionConfig>();
            Set(uiScale, "optionKey", "KeyboardUIScale");
            Set(uiScale, "dataType", SavedOptionConfig.OptionDataType.Float);
            var defaultScale = new SavedOptionConfig.OptionEntrySettings();
            // The saved UI-scale option defaults to 1.
            Set(defaultScale, "defaultValue", "1");
            Set(uiScale, "settings", defaultScale);
            Set(uiScale, "overrideSettings", new List<SavedOptionConfig.PlatformOptionEntries>());
            Add<CSCanvasScalerUIScaleOptionsHandler>(root, "savedOption_KeyboardUIScale", uiScale);
            var config = ScriptableObject.CreateInstance<CSCanvasScalerByAspectConfig>();
            // 4:3 screens get a 1.25 times larger UI than 16:9 ones.
            Set(config, "uiScaleByAspect", AnimationCurve.Linear(4f / 3f, 1.25f, 16f / 9f, 1f));
            var canvas = Child(root, "Canvas");
            var scaler = canvas.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);
            // matchWidthOrHeight 1 scales by height alone, so a UI scale shows up as a change of
            // the reference height.
            scaler.matchWidthOrHeight = 1f;
            Add<CSCanvasScalerByAspect>(canvas, "config", config);
            Start(root, PointerType.MOUSE);
            Frames(5);
            // With the option at 1 and a 16:9 screen, the curve gives 1, so the reference stays
            // 1920 x 1080.
            Assert.Equal(new Vector2(1920, 1080), scaler.referenceResolution);

            // 1440 x 1080 is 4:3, where the curve gives 1.25.
            UnityHost.SetScreen(1440, 1080);
            options.SetFloatOptionValue("KeyboardUIScale", 0.5f);
            Frames(2);
            // Halfway between the least scale 0.5 and 1.25: 0.875, so the reference height is 1080 / 0.875.
            Assert.Equal(1920f, scaler.referenceResolution.x);
            Assert.Equal(1080f / 0.875f, scaler.referenceResolution.y, 2);
        }
    }
}
