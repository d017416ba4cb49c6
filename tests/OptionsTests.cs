using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZALVETIA.GameSDK;
using ZALVETIA.GameSDK.Profiles;

namespace Tests
{
    public class OptionsTests : TestBase
    {
        private static OptionEntry Entry(SavedOptionConfig config)
        {
            var entry = new OptionEntry();
            Set(entry, "savedOptionConfig", config);
            return entry;
        }

        private static Toggle ToggleEntry(GameObject parent, SavedOptionConfig config)
        {
            var go = Child(parent, config.OptionKey);
            Add<ToggleOptionEntry>(go, "savedOption", config);
            return Add<Toggle>(Child(go, "Toggle"));
        }

        [Fact] // J20
        public void AnAppliedOptionIsSavedAndUsedACancelledOneIsNot()
        {
            UnityHost.SetDataFolder(Path.Combine(Path.GetTempPath(), "TelroDexOptionsTests"));
            File.Delete(Path.Combine(Application.persistentDataPath, "Profile.dat"));
            var vibration = BoolOption("ControllerVibration", "true");
            var invert = BoolOption("ControllerRotateInvertH", "false");

            var root = Root("Boot");
            ProfileServices(root);
            var profile = Add<OptionsProfile>(Child(root, "OptionsProfile"));
            Add<OptionsManager>(Child(root, "OptionsManager"), "optionsEntries", new List<OptionEntry> { Entry(vibration), Entry(invert) });
            Add<GameSDKOptionsHandler>(Child(root, "GameSDKOptions"), "savedOption_ControllerVibration", vibration, "savedOption_ControllerRotateInvertH", invert);
            var menu = Child(root, "OptionsMenu");
            var vibrationToggle = ToggleEntry(menu, vibration);
            var invertToggle = ToggleEntry(menu, invert);
            var apply = Child(menu, "Apply");
            apply.AddComponent<ApplyOptionsButton>();
            var applyButton = apply.AddComponent<Button>();
            var cancel = Child(menu, "Cancel");
            cancel.AddComponent<CancelOptionsButton>();
            var cancelButton = cancel.AddComponent<Button>();
            root.SetActive(true);
            Frames(10);
            Assert.True(vibrationToggle.isOn);
            Assert.True(Config_GameSDK.ControllerVibration);

            vibrationToggle.isOn = false;
            applyButton.onClick.Invoke();
            Assert.True(profile.GetBoolOptionValue("ControllerVibration", out bool saved) && !saved);
            Assert.False(Config_GameSDK.ControllerVibration);

            invertToggle.isOn = true;
            cancelButton.onClick.Invoke();
            Assert.True(profile.GetBoolOptionValue("ControllerRotateInvertH", out bool inverted) && !inverted);
            Assert.False(Config_GameSDK.ControllerRotateInvertH);

            Config_GameSDK.controllerVibrationEval = null;
            Config_GameSDK.controllerRotateInvertHEval = null;
        }
    }
}
