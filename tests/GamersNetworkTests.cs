/*
 * Checks against the GOG Galaxy SDK that an achievement reported before sign-in is queued and
 * retried, and that it reaches Galaxy as unlocked once the GOG user signs in and the network
 * initializes. Unlocked asks Galaxy for the achievement's state and returns false while no user is
 * logged on.
 */
using System.Threading;
using Galaxy.Api;
using UnityEngine;
using Xunit;
using ZALVETIA.Essentials;
using ZALVETIA.GamersNetwork;
using ZALVETIA.UserHandling;

namespace Tests
{
    public class GamersNetworkTests : TestBase
    {
        private static bool Unlocked(string remoteId)
        {
            if (!GalaxyInstance.User().IsLoggedOn())
                return false;
            bool unlocked = false;
            uint time = 0;
            // GetAchievement writes its results into the ref arguments; the unlock time is not
            // used.
            GalaxyInstance.Stats().GetAchievement(remoteId, ref unlocked, ref time);
            return unlocked;
        }

        [Fact] // J22
        public void AnAchievementWaitsInTheQueueUntilTheGOGUserIsSignedInThenReachesGalaxy()
        {
            // The retry queue runs on the main thread's context, which the first frame installs.
            Frames();
            var remoteIds = new SerializableStringDictionary();
            // The achievement maps the GOG implementation's id to its Galaxy achievement name.
            remoteIds[GamersNetworkImplementation_GOG.GOG_IMPLEMENTATION_ID] = "ACH_FIRST_BRICK";
            var achievement = new Achievement();
            Set(achievement, "_achievementId", "FirstBrick");
            Set(achievement, "remoteAchievementIds", remoteIds);

            var root = Root("Platform");
            Add<GOGManager>(Child(root, "GOGManager"), "_clientID", "client", "_clientSecret", "secret");
            var users = Add<UserContext>(Child(root, "UserContext"), "_implementation", ScriptableObject.CreateInstance<GOGUser>());
            var network = Add<GamersNetwork>(Child(root, "GamersNetwork"),
                "_implementation", ScriptableObject.CreateInstance<GamersNetworkImplementation_GOG>(),
                "_achievements", new[] { achievement },
                "_leaderboards", new Leaderboard[0],
                "delayedQueueDeltaTime", 0.05f);
            root.SetActive(true);

            GamersNetwork.ReportAchievement("FirstBrick");
            // The report comes right after activation, while the network is not initialized and no
            // user is signed in, so it has to wait in the queue.
            Assert.NotEqual(SystemState.Initialized, network.State);
            Assert.Null(users.CurrentUser);
            Assert.False(Unlocked("ACH_FIRST_BRICK"));

            // Each of up to 200 frames sleeps 5 ms, which gives Galaxy's sign-in and callbacks
            // real time to complete.
            Assert.True(UnityHost.RunUntil(() => { Thread.Sleep(5); return Unlocked("ACH_FIRST_BRICK"); }, 200));
            Assert.Equal(SystemState.Initialized, network.State);
            // The signed-in user's id is Galaxy's real user id, as text.
            Assert.Equal(GalaxyInstance.User().GetGalaxyID().GetRealID().ToString(), users.CurrentUser.UserId);
            // Percent at 100 shows the unlock is reflected locally too.
            Assert.Equal(100f, achievement.Percent);
        }
    }
}
