// The Razer Chroma lighting of the boot scene: the SDK manager and the effects manager with
// the layer the game's effects play on. Without the Razer Chroma SDK on this machine the manager reports
// itself unavailable and the effects manager disables itself, so its worker thread never starts (when
// it runs, disabling the effects manager ends it).
using System.Collections.Generic;
using UnityEngine;
using ZALVETIA.Essentials;
using ZALVETIA.RazerChroma;
using static SceneData;

static class BootChroma
{
    public static void Build()
    {
        var chroma = new GameObject("RazerChroma");
        chroma.SetActive(false);
        // Its managers are found from anywhere, as the other boot roots' services are.
        chroma.AddComponent<HierarchyServicesProvider>();
        chroma.AddComponent<RazerChromaManager>();
        var layer = new RazerChromaEffectsLayer();
        Set(layer, "layerName", "Game");
        Set(chroma.AddComponent<RazerChromaEffectsManager>(), "layers", new List<RazerChromaEffectsLayer> { layer });
        chroma.SetActive(true);
    }
}
