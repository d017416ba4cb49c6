// The boot scene's platform and save services, built in code with the
// serialized values the scene gives them: the file system on disk (MonoFileSystemHandler), the GOG
// platform (GOGManager, its sign-in for UserContext, GamersNetwork on GOG), the profile with its data
// handlers, the options, the loading manager (held until the profile has loaded) and the tracker. The
// profile is written to persistentDataPath/<user id>/Profile.dat on the first run and read on the next.
using System.Collections.Generic;
using UnityEngine;
using ZALVETIA.Essentials;
using ZALVETIA.FileSystem;
using ZALVETIA.GameSDK;
using ZALVETIA.GameSDK.Profiles;
using ZALVETIA.GamersNetwork;
using ZALVETIA.Tracker;
using ZALVETIA.UserHandling;
using static SceneData;

static class BootServices
{
    public static void Build()
    {
        var services = new GameObject("PlatformServices");
        services.SetActive(false);
        services.AddComponent<HierarchyServicesProvider>();

        // The Galaxy client id and secret sit in the scene; the stand-in needs none.
        Child(services, "GOGManager").AddComponent<GOGManager>();
        Set(Child(services, "UserContext").AddComponent<UserContext>(), "_implementation", ScriptableObject.CreateInstance<GOGUser>());
        Set(Child(services, "FileSystem").AddComponent<FileSystem>(), "implementation", ScriptableObject.CreateInstance<MonoFileSystemHandler>());

        var profiles = Child(services, "Profiles");
        profiles.AddComponent<Config_GameSDK>();
        profiles.AddComponent<ProfilesHandler>();
        profiles.AddComponent<OptionsProfile>();
        profiles.AddComponent<CSPrimitivesProfile>();
        Set(profiles.AddComponent<OptionsManager>(), "optionsEntries", new List<OptionEntry>());

        Child(services, "LoadingManager").AddComponent<LoadingManager>();
        Child(services, "ProfilesLoadingSync").AddComponent<ProfilesHandlerLoadingManagerSync>();

        var gamersNetwork = Child(services, "GamersNetwork").AddComponent<GamersNetwork>();
        Set(gamersNetwork, "_implementation", ScriptableObject.CreateInstance<GamersNetworkImplementation_GOG>());
        Set(gamersNetwork, "_achievements", new Achievement[0]);
        Set(gamersNetwork, "_leaderboards", new Leaderboard[0]);

        Set(Child(services, "Tracker").AddComponent<Tracker>(), "availableTracker", new List<ATrackerImplementation>());
        services.SetActive(true);
    }
}
