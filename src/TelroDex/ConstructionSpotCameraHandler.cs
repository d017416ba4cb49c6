/*
 * Turns changes of the selected color and world brick sets into state-manager moves that open the
 * palette and point its camera layer at the matching palette, but only when
 * automaticallyEnterPaletteWhenSandboxChanged is on. Both data-changed handlers share frame
 * counters and remembered flags, so when both sets change in one frame the second handler can put
 * back the camera state the first one overwrote. Brick-moving input starts a translation of the
 * selected brick. Starting a translation closes the palette, flushes the dependency queue and
 * updates the Cinemachine brain before the brick moves. Transitions on the two observed layers
 * clear the selection, check the camera state against the registered spot cameras and publish the
 * palette id.
 */
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.States;
using Cinemachine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;

namespace TelroDex
{
    public class ConstructionSpotCameraHandler : InitializationBehaviour, ILayerStateCallbackOrder
    {
        /// <summary>
        /// Layer whose state string is a palette camera id; the handlers write "2" for color, "3"
        /// for world, or a remembered id into it.
        /// </summary>
        const string buildModePaletteCameraLayer = "BuildModePaletteCamera";
        /// <summary>
        /// Layer that the handlers set to "1" to open the palette and that TranslateStarted sets to
        /// "0" to close it.
        /// </summary>
        const string buildModePaletteLayer = "BuildModePalette";

        [Injected] private StateManager stateManager;
        [Injected] private BrickTranslator2 brickTranslator2;
        /// <summary>
        /// Selected brick handle; it is read to begin a translation and reset to an empty meta when
        /// the palette opens.
        /// </summary>
        [Injected]
        private RootBinding<BrickHandlerMeta> selectedBrickMetaBinding;
        /// <summary>
        /// Name handed to GetService to pick the named binding; the other *BindingName fields work
        /// the same way.
        /// </summary>
        [SerializeField] private string selectedBrickMetaBindingName;

        [Injected] private BrickMoving_InputDelegator brickMovingInputDelegator;

        [Injected] private IBinding<BrickSet> selectedColorBrickSetBinding;
        [SerializeField] private string selectedColorBrickSetBindingName;

        [Injected] private IBinding<BrickSet> selectedWorldBrickSetBinding;
        [SerializeField] private string selectedWorldBrickSetBindingName;

        [Injected] private RootBinding<int> selectedPaletteIdBinding;
        [SerializeField] private string selectedPaletteIdBindingName;

        /// <summary>
        /// Gates both brick-set data-changed handlers; when false, set changes leave the palette
        /// layers untouched.
        /// </summary>
        [SerializeField] private bool automaticallyEnterPaletteWhenSandboxChanged;

        /// <summary>
        /// Compared by equality in StateManager_LayerStateChanged to detect entering the palette;
        /// its Layer also feeds ObservedLayers.
        /// </summary>
        private LayerStateTransition buildModePaletteEnterTransition = new LayerStateTransition(buildModePaletteLayer, LayerStateTransition.StateSelector.State1, LayerStateTransition.StateSelector.State0, "", "1"); // BuildModePalette
        /// <summary>
        /// Compared in StateManager_LayerStateChanged to react to camera-layer changes and
        /// republish the palette id.
        /// </summary>
        private LayerStateTransition buildModePaletteCameraTransition = new LayerStateTransition(buildModePaletteCameraLayer, LayerStateTransition.StateSelector.State1, LayerStateTransition.StateSelector.State2, "", "");

        public int LayerStateCallbackOrder => -30000;

        /// <summary>
        /// Both layer names, passed to AddListener so the callback is registered for only these two
        /// layers.
        /// </summary>
        private IEnumerable<string> ObservedLayers => buildModePaletteEnterTransition.Layer.Yield().Append(buildModePaletteCameraTransition.Layer);

        protected override IEnumerable AwakeEx()
        {
            // Every listed service must be resolved before initialization goes on, because
            // OnEnableEx subscribes to events on them.
            yield return WaitAll(
                base.AwakeEx(),
                GetService(out stateManager),
                GetService(out selectedPaletteIdBinding, selectedPaletteIdBindingName),
                GetService(out selectedBrickMetaBinding, selectedBrickMetaBindingName),
                GetService(out brickMovingInputDelegator),
                GetService(out brickTranslator2),
                GetService(out selectedColorBrickSetBinding, selectedColorBrickSetBindingName),
                GetService(out selectedWorldBrickSetBinding, selectedWorldBrickSetBindingName)
            );
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();

            // Spot cameras joining or leaving the registry mark this service changed.
            Registry<ConstructionSpotCamera>.ElementsChanged += ElementsChanged;

            StateManager.AddListener(StateManager_LayerStateChanged, ObservedLayers, stateManager);

            brickMovingInputDelegator.AxisActiveChangedLate += BrickMovingInputDelegator_AxisActiveChanged;
            brickTranslator2.TranslateStarted += BrickTranslator2_TranslateStarted;

            selectedColorBrickSetBinding.DataChanged += SelectedColorBrickSetBinding_DataChanged;
            selectedWorldBrickSetBinding.DataChanged += SelectedWorldBrickSetBinding_DataChanged;
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();

            Registry<ConstructionSpotCamera>.ElementsChanged -= ElementsChanged;

            StateManager.RemoveListener(StateManager_LayerStateChanged);

            brickMovingInputDelegator.AxisActiveChangedLate -= BrickMovingInputDelegator_AxisActiveChanged;
            brickTranslator2.TranslateStarted -= BrickTranslator2_TranslateStarted;

            selectedColorBrickSetBinding.DataChanged -= SelectedColorBrickSetBinding_DataChanged;
            selectedWorldBrickSetBinding.DataChanged -= SelectedWorldBrickSetBinding_DataChanged;
        }

        /// <summary>
        /// Set by the world handler when the camera layer was at "2" before it wrote "3"; read by a
        /// color change in the same frame.
        /// </summary>
        private bool wasColorLayer = false;
        /// <summary>
        /// Frame number of the last accepted color change, matched against worldChangedFrameCnt to
        /// detect both sets changing in one frame.
        /// </summary>
        private int colorChangedFrameCnt = 0;

        private void SelectedColorBrickSetBinding_DataChanged(BrickSet before, BrickSet after)
        {
            if (!automaticallyEnterPaletteWhenSandboxChanged) return;
            if (after == null) return;
            // Skips when no registered spot camera has the ColorPalette id.
            if (!Registry<ConstructionSpotCamera>.Elements.Any(x => x.CameraId == ConstructionSpotCamera.SpotCameraTypeEnum.ColorPalette)) return;

            colorChangedFrameCnt = Time.frameCount;
            // Equal counters mean the world handler already ran this frame; for example, both
            // stamped 500.
            if (colorChangedFrameCnt == worldChangedFrameCnt)
            {
                // world changed last => need to fake change color layer
                if (wasColorLayer)
                {
                    // Puts back "2" only if the camera layer held it before the world handler
                    // overwrote it with "3".
                    stateManager.Set(buildModePaletteCameraLayer, "2", false);
                }
                // The flags are spent once used, so a later change in another frame starts fresh.
                wasColorLayer = false;
                wasWorldLayer = false;
            }
            else
            {
                // change colors now => clear potential world flags
                wasColorLayer = false;
                // Remembers whether the camera was on a world palette ("3" or "4") before it is
                // switched to the color palette.
                wasWorldLayer = (StateManager.IsSet(buildModePaletteCameraLayer, "3", stateManager) || StateManager.IsSet(buildModePaletteCameraLayer, "4", stateManager));
                if (StateManager.GetState(buildModePaletteCameraLayer, out var setState, stateManager) && wasWorldLayer)
                {
                    // Stores that state as a number, e.g. "4" becomes 4, so a world change later
                    // in this frame can restore it.
                    wasWorldLayerId = CultureNeutralParse.Int(setState);
                }
                else
                {
                    // -1 marks that there is no world id to restore.
                    wasWorldLayerId = -1;
                }
                stateManager.Set(buildModePaletteCameraLayer, "2", false);
            }

            // In every branch, the palette is opened only after the camera-layer write.
            stateManager.Set(buildModePaletteLayer, "1", false);
        }

        private bool wasWorldLayer = false;
        /// <summary>
        /// Holds 3 until the color handler first records a world state.
        /// </summary>
        private int wasWorldLayerId = 3;
        private int worldChangedFrameCnt = 0;
        private void SelectedWorldBrickSetBinding_DataChanged(BrickSet before, BrickSet after)
        {
            if (!automaticallyEnterPaletteWhenSandboxChanged) return;
            if (after == null) return;
            if (!Registry<ConstructionSpotCamera>.Elements.Any(x => x.CameraId == ConstructionSpotCamera.SpotCameraTypeEnum.WorldPalette1)) return;

            worldChangedFrameCnt = Time.frameCount;
            // Equal counters mean the color handler ran earlier this frame and may have replaced a
            // world state with "2".
            if (colorChangedFrameCnt == worldChangedFrameCnt)
            {
                // color changed last => need to fake change world state
                if (wasWorldLayer)
                {
                    // Restores the remembered world id; for example, 4 is written back as "4".
                    stateManager.Set(buildModePaletteCameraLayer, wasWorldLayerId.ToString(), false);
                }
                wasColorLayer = false;
                wasWorldLayer = false;
            }
            else
            {
                // change world now
                wasWorldLayer = false;
                // Remembers whether the color palette was shown, so a color change later this
                // frame can restore "2".
                wasColorLayer = stateManager.IsSet(buildModePaletteCameraLayer, "2");
                stateManager.Set(buildModePaletteCameraLayer, "3", false);
            }

            stateManager.Set(buildModePaletteLayer, "1", false);
        }

        /// <summary>
        /// While the palette is open, moving input on a valid selected brick starts a translation,
        /// which then raises TranslateStarted.
        /// </summary>
        private void BrickMovingInputDelegator_AxisActiveChanged(bool active, bool yAxisLocked)
        {
            if (!stateManager.IsSet(buildModePaletteLayer, "1")) return;

            var handler = selectedBrickMetaBinding.Data;
            if (!handler.Valid) return;

            brickTranslator2.BeginTranslate(handler, default(SaveCurrentConstructionSpotStateCommand));
        }

        /// <summary>
        /// Runs only while the palette is open; the steps must stay in this order so the build
        /// camera has settled before the brick moves.
        /// </summary>
        private void BrickTranslator2_TranslateStarted(IEnumerable<Brick> obj)
        {
            if (!stateManager.IsSet(buildModePaletteLayer, "1")) return;

            // we need to leave the palette -> translate starts => build cam needs to be up to date, as soon as we can see the brick.
            stateManager.Set(buildModePaletteLayer, "0", false);

            // run synchronizer to make sure the cam layer changed is resolved, as the engine only triggers this at end of update and not after manual leaving palette
            ZALVETIA.Essentials.Dependency.DependencySynchronizer.RunQueue();

            // virtual cameras can no longer override tracking after updates, so we need to ensure that we no longer override this in case we were in palette
            UnityEngine.Object.FindObjectOfType<CinemachineBrain>().ManualUpdate();

            // we can now translate the brick
            brickTranslator2.TranslateBrick(false);
        }

        private void ElementsChanged()
        {
            // Marks this service changed each time the spot-camera registry changes.
            SetChanged();
        }

        /// <summary>
        /// True when any registered spot camera has an id whose int value is above zero.
        /// </summary>
        public bool HasAnyPaletteActive => Registry<ConstructionSpotCamera>.Elements.Any(x => (int)x.CameraId > 0);

        private void StateManager_LayerStateChanged(StateManager a, LayerStateTransition transition)
        {
            if (transition == buildModePaletteEnterTransition)
            {
                // we need to clear the selection, so the camera is able to leave the sandbox without leaving palette on its own.
                selectedBrickMetaBinding.SetImmediate(new BrickHandlerMeta());

                // play getstate for camera layer, because we can have a weird state in there if we open the palette the first time.
                StateManager.GetState(buildModePaletteCameraLayer, out var setState, stateManager);
                // If no registered camera id, written as a number string, matches the state, the
                // state is reset to "1"; for example, "4" with only cameras 1 and 2 becomes "1".
                if (!Registry<ConstructionSpotCamera>.Elements.Any(x => ((int)x.CameraId).ToString() == setState))
                {
                    stateManager.Set(buildModePaletteCameraLayer, setState = "1", false);
                }

                // The palette id binding always receives the checked or reset state.
                selectedPaletteIdBinding.SetImmediate(CultureNeutralParse.Int(setState));
            }
            if (transition == buildModePaletteCameraTransition)
            {
                // Publishes the parsed camera state only when the layer has a state.
                if (StateManager.GetState(buildModePaletteCameraLayer, out var state, stateManager))
                {
                    selectedPaletteIdBinding.SetImmediate(CultureNeutralParse.Int(state));
                }
            }
        }
    }
}
