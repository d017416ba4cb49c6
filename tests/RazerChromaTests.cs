/*
 * Starts the app from the "chroma" data folder, where the Chroma SDK is absent. It checks that
 * this degrades quietly: no error or exception is logged, the manager reports Unavailable, the
 * effects manager stays disabled and its first layer holds no effects, even after an on-enable
 * animation, a bound key colour and a direct PlayChroma call. The static key-colour helpers are
 * then shown to work on their own, packing and unpacking a colour into a keyboard array.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using ChromaSDK;
using UnityEngine;
using Xunit;
using ZALVETIA.Essentials;
using ZALVETIA.RazerChroma;

namespace Tests
{
    public class RazerChromaTests : TestBase
    {
        [Fact] // J62
        public void WithoutTheSdkTheStartsManagerIsUnavailableAndPlaysNothingButKeyColoursStillPack()
        {
            StartFlowTests.Start(DataFolder("chroma"));
            var errors = new List<string>();
            // Errors and exceptions are collected from the moment of start, so any error raised by
            // the effect components while the SDK is missing fails the test.
            Application.logMessageReceived += (message, stack, type) => { if (type == LogType.Error || type == LogType.Exception) errors.Add(message); };
            var manager = Object.FindObjectOfType<RazerChromaManager>();
            var effects = Object.FindObjectOfType<RazerChromaEffectsManager>(true);
            // A scene's lights: an animation played on enable and a key coloured from two bindings.
            var root = Root("Lights");
            Add<RazerChroma_PlayAnimationOnEnable>(Child(root, "Intro"), "layer", "Game", "chromaName", "Intro", "loop", true);
            var key = Add<RootBinding<KeyCode>>(root, "_injectName", "Key");
            var colour = Add<RootBinding<Color>>(root, "_injectName", "Colour");
            Add<RazerChroma_KeyColorHandler>(root, "layer", "Game", "keyCodeBindingName", "Key", "colorBindingName", "Colour");
            root.SetActive(true);
            key.SetImmediate(KeyCode.A);
            colour.SetImmediate(Color.red);
            Frames(3);
            effects.PlayChroma("Game", "Outro", false);

            Assert.Empty(errors);
            Assert.Equal(SystemState.Unavailable, manager.State);
            Assert.False(effects.enabled);
            // Reads the private layers and effects lists through reflection to prove that nothing
            // was queued.
            var layer = ((IList)typeof(RazerChromaEffectsManager).GetField("layers", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(effects))[0];
            Assert.Empty((IList)typeof(RazerChromaEffectsLayer).GetField("effects", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(layer));

            // The keyboard array has 132 entries, which fits 6 rows of 22. Key A lands at index 3
            // * 22 + 2 = 68, and decoding that entry gives back the same (255, 128, 0) that was
            // written.
            var keyboard = new int[RazerChromaUtils.GetColorArraySize(ChromaAnimationAPI.Device.Keyboard)];
            RazerChromaUtils.SetKeyColorRGB(keyboard, ChromaAnimationAPI.GetKeyboardRazerKey(KeyCode.A), new Color32(255, 128, 0, 255));
            RazerChromaUtils.DecodeColor(keyboard[3 * 22 + 2], out int red, out int green, out int blue);
            Assert.Equal(132, keyboard.Length);
            Assert.Equal((255, 128, 0), (red, green, blue));
        }
    }
}
