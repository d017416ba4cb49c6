// The framework's own objects of the game's boot scene, built in code with the serialized
// values the scene gives them. Built inactive and activated at the end, as a scene is awakened after it
// has been read. The DependencySynchronizer and the Initializer's host create themselves on first use.
using UnityEngine;
using ZALVETIA.Essentials;
using static SceneData;

static class BootScene
{
    public static void Build()
    {
        var essentials = new GameObject("Essentials");
        essentials.SetActive(false);
        // Services below it are found top-down from anywhere.
        essentials.AddComponent<HierarchyServicesProvider>();
        essentials.AddComponent<AppStateHandler>();
        var frameRate = essentials.AddComponent<FrameRateController>();
        Set(frameRate, "idleFrameRate", 30);
        Set(frameRate, "highFrameRate", 60);
        essentials.SetActive(true);
    }
}
