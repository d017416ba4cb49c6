// The boot scene's progression services: the profile sections that keep rewards, minigames,
// worlds and the minifigure, each registering with the ProfilesHandler when it is enabled, and the
// handlers that work on them (unlocks, inventories, wardrobe, minigames) with the bindings the scene
// gives them; the skill handler comes with the startup scene, next to the scene handler it follows. The item, wardrobe, skill and world assets are scene content and not part of the
// scripts, so the lists start empty.
using System.Collections.Generic;
using TelroDex;
using TelroDex.Inventories;
using TelroDex.Minigames;
using TelroDex.Skills;
using TelroDex.Unlockables;
using TelroDex.Wardrobe;
using UnityEngine;
using UnityEngine.SceneManagement;
using ZALVETIA.Essentials;
using static SceneData;

static class BootProgression
{
    public static void Build()
    {
        var root = new GameObject("Progression");
        root.SetActive(false);
        root.AddComponent<HierarchyServicesProvider>();

        // RewardProfile and WorldProfile are with the scene handler's services (BootGame).
        var profiles = Child(root, "Profiles");
        profiles.AddComponent<MinigamesProfile>();
        profiles.AddComponent<MinifigureProfile>();

        Set(root.AddComponent<IntRootBinding>(), "_injectName", "SelectedWardrobeSlot");
        Set(root.AddComponent<SkillConfigDefaultValueRootBinding>(), "_injectName", "CurrentSkill");
        Set(root.AddComponent<FloatRootBinding>(), "_injectName", "CurrentSkillCharge");
        Set(root.AddComponent<BoolRootBinding>(), "_injectName", "SkillCastPredicateError");

        var handlers = Child(root, "Handlers");
        handlers.AddComponent<UnlockHandler>();
        handlers.AddComponent<InventoryHandler>();
        handlers.AddComponent<MinigamesHandler>();
        var wardrobe = handlers.AddComponent<MinifigureWardrobe>();
        Set(wardrobe, "selectedMinifigureSlotBindingName", "SelectedWardrobeSlot");
        root.SetActive(true);
        UnityEngine.Object.DontDestroyOnLoad(root);

        // The skill handler follows the scene handler's swaps, so it comes with the startup scene, under
        // the scene handler, which provides itself to it.
        SceneManager.sceneLoaded += (scene, mode) =>
        {
            var sceneHandler = UnityEngine.Object.FindObjectOfType<SingleSceneHandler>();
            if (scene.name != BootGame.StartupScene || sceneHandler == null)
                return;
            if (sceneHandler.GetComponent<HierarchyServicesProvider>() == null)
                sceneHandler.gameObject.AddComponent<HierarchyServicesProvider>();
            var go = Child(sceneHandler.gameObject, "SkillHandler");
            go.SetActive(false);
            var skills = go.AddComponent<SkillHandler>();
            Set(skills, "allSkills", new List<SkillConfig>());
            Set(skills, "skillWheelLockedScenes", new List<SceneReference>());
            Set(skills, "currentSkillRootBindingName", "CurrentSkill");
            Set(skills, "currentSkillChargeRootBindingName", "CurrentSkillCharge");
            Set(skills, "skillCastPredicateErrorBindingName", "SkillCastPredicateError");
            go.SetActive(true);
        };
    }
}
