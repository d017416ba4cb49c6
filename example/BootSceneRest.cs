// The boot scene's localizer with its language tables (Localization/*.txt, one "id<TAB>text" line
// each), the state manager with the layers the game's code sets and reads, and the cheat overlay
// (its log capture is the [RuntimeInitializeOnLoadMethod] CheatGui.InitializeLogging), each with
// the serialized values the scene would give it.
using System;
using System.IO;
using UnityEngine;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.CheatGui;
using ZALVETIA.Essentials.States;
using static SceneData;

static class BootSceneRest
{
    static readonly string[] Layers =
    {
        "Screens", "Diorama", "ConstructionSpot", "SceneFader", "OnRail", "Sky", "SpotHUD", "SkillActive", "CutsceneNavMesh", "Windows",
    };

    public static void Build()
    {
        // Under a services provider, so the static state lookups of the game's code find the manager.
        var services = new GameObject("Services");
        services.SetActive(false);
        services.AddComponent<HierarchyServicesProvider>();

        var localization = Child(services, "Localization");
        Set(localization.AddComponent<ConfigurableLocalizer>(), "localisations", new[]
        {
            Language(Localizer.LanguageId.English, "en", "English"),
            Language(Localizer.LanguageId.German, "de", "Deutsch"),
        });
        localization.AddComponent<LanguageSelector>();

        Set(Child(services, "StateManager").AddComponent<StateManager>(), "layerDefinitions", LayerDefinitions(Layers));

        Child(services, "CheatGui").AddComponent<CheatGui>();
        services.SetActive(true);
    }

    static ConfigurableLocalizer.LanguageConfig Language(Localizer.LanguageId id, string culture, string name)
    {
        var config = new ConfigurableLocalizer.LanguageConfig();
        Set(config, "languageId", id);
        Set(config, "_languageShort", culture);
        Set(config, "_localizedLanguageName", name);
        string file = Path.Combine(AppContext.BaseDirectory, "Localization", id + ".txt");
        Set(config, "_textFile", new TextAsset(File.ReadAllText(file)) { name = id.ToString() });
        return config;
    }
}
