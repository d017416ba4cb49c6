/*
 * Drives the options flow end to end in one scene: profile services and an options profile, a
 * manager with three toggle entries, handlers that push saved values into the game SDK config and
 * the render pipeline, and two views that build the entries vertically and in a row. Applying
 * saves and applies a change, cancelling discards it, and setting the quality level swaps the
 * renderer at once. At the end the test resets the static config and the pipeline.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using Xunit;
using ZALVETIA.GameSDK;
using ZALVETIA.GameSDK.Profiles;

namespace Tests
{
    public class OptionsTests : TestBase
    {
        /// <summary>The option with its menu entry, a prefab with a toggle.</summary>
        private static OptionEntry Entry(SavedOptionConfig config)
        {
            var entry = new OptionEntry();
            Set(entry, "savedOptionConfig", config);
            // Each entry's prefab is named by its option key and holds the toggle entry component
            // plus a child Toggle.
            var prefab = UnityHost.CreatePrefab(config.OptionKey);
            Add<ToggleOptionEntry>(prefab, "savedOption", config);
            Add<Toggle>(Child(prefab, "Toggle"));
            Set(entry, "objectReference", prefab);
            return entry;
        }

        [Fact] // J20
        public void AnAppliedOptionIsSavedAndUsedACancelledOneIsNot()
        {
            UnityHost.SetDataFolder(Path.Combine(Path.GetTempPath(), "TelroDexOptionsTests"));
            // A fresh data folder with no saved profile makes every option start from its default.
            File.Delete(Path.Combine(Application.persistentDataPath, "Profile.dat"));
            var vibration = BoolOption("ControllerVibration", "true");
            var invert = BoolOption("ControllerRotateInvertH", "false");

            var root = Root("Boot");
            ProfileServices(root);
            var profile = Add<OptionsProfile>(Child(root, "OptionsProfile"));
            Add<OptionsManager>(Child(root, "OptionsManager"), "optionsEntries", new List<OptionEntry> { Entry(vibration), Entry(invert), Entry(BoolOption("Subtitles", "true")) });
            Add<GameSDKOptionsHandler>(Child(root, "GameSDKOptions"), "savedOption_ControllerVibration", vibration, "savedOption_ControllerRotateInvertH", invert);
            // The quality level picks a pipeline and renderer data: low (0) without depth priming, high (2) with it.
            var quality = BoolOption("QualityLevel", "0");
            // Built as a bool option, then switched to Int so that "0" is read as a level.
            Set(quality, "dataType", SavedOptionConfig.OptionDataType.Int);
            var highData = ScriptableObject.CreateInstance<UniversalRendererData>();
            highData.depthPrimingMode = DepthPrimingMode.Forced;
            Add<QualityLevelOptionHandler>(Child(root, "Quality"), "savedOption_qualityLevel", quality,
                "lowRenderPipeline", UniversalRenderPipelineAsset.Create(), "lowRendererAssets", new ScriptableRendererData[] { ScriptableObject.CreateInstance<UniversalRendererData>() },
                "highRenderPipeline", UniversalRenderPipelineAsset.Create(), "highRendererAssets", new ScriptableRendererData[] { highData });
            var menu = Child(root, "OptionsMenu");
            Add<OptionsViewCreator>(menu, "instantiationParent", menu.transform);
            var apply = Child(menu, "Apply");
            apply.AddComponent<ApplyOptionsButton>();
            var applyButton = apply.AddComponent<Button>();
            var cancel = Child(menu, "Cancel");
            cancel.AddComponent<CancelOptionsButton>();
            var cancelButton = cancel.AddComponent<Button>();
            var row = Child(root, "OptionsRow");
            // A second view builds the same entries in a horizontal row.
            Add<OptionsViewCreator>(row, "instantiationParent", row.transform, "naviagtionList", OptionsViewCreator.NaviationList.Horizontal);
            root.SetActive(true);
            Frames(10);
            // The menu's entries are made from their prefabs and linked for controller navigation.
            var toggles = menu.GetComponentsInChildren<Toggle>();
            // Toggles come in entry order: vibration first, then invert.
            var (vibrationToggle, invertToggle) = (toggles[0], toggles[1]);
            Assert.Same(invertToggle, vibrationToggle.navigation.selectOnDown);
            Assert.Same(vibrationToggle, invertToggle.navigation.selectOnUp);
            // Laid out in a row, each entry keeps its left link.
            var across = row.GetComponentsInChildren<Toggle>();
            Assert.Same(across[0], across[1].navigation.selectOnLeft);
            Assert.True(vibrationToggle.isOn);
            // The default true has already reached the SDK config before any apply.
            Assert.True(Config_GameSDK.ControllerVibration);

            vibrationToggle.isOn = false;
            applyButton.onClick.Invoke();
            // Apply both saves false to the profile and pushes it to the SDK config.
            Assert.True(profile.GetBoolOptionValue("ControllerVibration", out bool saved) && !saved);
            Assert.False(Config_GameSDK.ControllerVibration);

            invertToggle.isOn = true;
            cancelButton.onClick.Invoke();
            // Cancel drops the unapplied true, so the profile and the config still hold false.
            Assert.True(profile.GetBoolOptionValue("ControllerRotateInvertH", out bool inverted) && !inverted);
            Assert.False(Config_GameSDK.ControllerRotateInvertH);

            // The pipeline in use is a copy of the level's, with the renderer made from the level's data.
            Assert.Equal(DepthPrimingMode.Disabled, ((UniversalRenderer)RuntimeURPInstanceHandler.RenderPipelineAsset.GetRenderer(0)).depthPrimingMode);
            // Setting level 2 takes effect straight away, without Apply, and swaps in the high
            // data with forced depth priming.
            profile.SetIntOptionValue(quality, 2);
            Assert.Equal(DepthPrimingMode.Forced, ((UniversalRenderer)RuntimeURPInstanceHandler.RenderPipelineAsset.GetRenderer(0)).depthPrimingMode);

            // These globals outlive the test, so they are reset for the tests that follow.
            QualitySettings.renderPipeline = null;
            Config_GameSDK.controllerVibrationEval = null;
            Config_GameSDK.controllerRotateInvertHEval = null;
        }
    }
}
