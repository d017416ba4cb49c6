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
        public void WithoutTheSdkTheManagerIsUnavailableAndPlaysNothingButKeyColoursStillPack()
        {
            var layer = new RazerChromaEffectsLayer();
            Set(layer, "layerName", "Game");
            var root = Root("Chroma");
            var manager = Add<RazerChromaManager>(root);
            var effects = Add<RazerChromaEffectsManager>(root, "layers", new List<RazerChromaEffectsLayer> { layer });
            Add<RazerChroma_PlayAnimationOnEnable>(Child(root, "Intro"), "layer", "Game", "chromaName", "Intro", "loop", true);
            root.SetActive(true);
            Frames(3);
            effects.PlayChroma("Game", "Outro", false);

            Assert.Equal(SystemState.Unavailable, manager.State);
            Assert.False(effects.enabled);
            Assert.Empty((IList)typeof(RazerChromaEffectsLayer).GetField("effects", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(layer));

            var keyboard = new int[RazerChromaUtils.GetColorArraySize(ChromaAnimationAPI.Device.Keyboard)];
            RazerChromaUtils.SetKeyColorRGB(keyboard, ChromaAnimationAPI.GetKeyboardRazerKey(KeyCode.A), new Color32(255, 128, 0, 255));
            RazerChromaUtils.DecodeColor(keyboard[3 * 22 + 2], out int red, out int green, out int blue);
            Assert.Equal(132, keyboard.Length);
            Assert.Equal((255, 128, 0), (red, green, blue));
        }
    }
}
