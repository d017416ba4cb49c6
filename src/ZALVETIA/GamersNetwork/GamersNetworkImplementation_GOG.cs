/*
 * GOG Galaxy backend built on the Galaxy.Api SDK. Initialize checks that GOGManager is idle and,
 * when leaderboards are enabled, starts a leaderboard-list request whose Response is kept in a
 * field. ReportLeaderboardScore awaits that same Response before setting a score, and DeInitialize
 * cancels it. LoadAchievements awaits a user stats request and then reads each configured
 * achievement's unlock flag, while ReportAchievement unlocks only once progress is near complete.
 */
using ZALVETIA.Essentials;
using Galaxy.Api;
using System.Collections.Generic;
using UnityEngine;

namespace ZALVETIA.GamersNetwork
{
    public class GamersNetworkImplementation_GOG : GamersNetworkImplementationBase
    {
        public const string GOG_IMPLEMENTATION_ID = "GOG";

        #region Properties
        public override string ImplementationId => GOG_IMPLEMENTATION_ID;
        public override string DisplayName => GOG_IMPLEMENTATION_ID;

        public override GamersNetworkImplementationFeatures SupportedFeatures => GamersNetworkImplementationFeatures.ResetAchievements | GamersNetworkImplementationFeatures.UserInformation;
        #endregion

        /// <summary>
        /// Null until Initialize runs with leaderboards enabled; shared by Initialize, DeInitialize
        /// and ReportLeaderboardScore.
        /// </summary>
        Response leaderboardsRetrieveResponse;
        GOG_LeaderboardsRetrieveListener leaderboardsRetrieveListener;

        #region Methods

        public override void Initialize(bool userAction, Response_Initialize response)
        {
            try
            {
                // The Galaxy calls below need GOGManager to be idle; any other state ends
                // initialization with an error before the SDK is touched.
                if (GOGManager.instance.State != SystemState.idle)
                {
                    response.Result = CallResult.error;
                    return;
                }

                if (GamersNetwork.instance.LeaderboardsEnabled)
                {
                    leaderboardsRetrieveResponse = new Response();
                    leaderboardsRetrieveListener = new GOG_LeaderboardsRetrieveListener(leaderboardsRetrieveResponse);
                    GalaxyInstance.Stats().RequestLeaderboards(leaderboardsRetrieveListener);
                }

                // Success is set without waiting for the leaderboard list; each score report waits
                // for that request later.
                response.Result = CallResult.success;
            }
            catch (System.Exception e)
            {
                Debug.LogError("[GamersNetworkImplementation_GOG] Exception in Initialize:\n" + e);
                response.Result = CallResult.error;
            }
        }

        public override void DeInitialize(Response response)
        {
            // Cancel is skipped when no leaderboard request was ever started.
            if (leaderboardsRetrieveResponse != null)
            {
                leaderboardsRetrieveResponse.Cancel();
            }
            response.Result = CallResult.success;
        }

        /// <summary>
        /// async void, so the caller learns the outcome only through response.Result; exceptions
        /// thrown before or after the await inside the try land in the catch below.
        /// </summary>
        public override async void LoadAchievements(Response_Achievements response)
        {
            try
            {
                var retrieveResponse = new Response();
                var listener = new GOG_StatsRetrieveListener(retrieveResponse);
                GalaxyInstance.Stats().RequestUserStatsAndAchievements(GalaxyInstance.User().GetGalaxyID(), listener);
                // Awaits the listener-driven Response; if the stats request fails, the method ends
                // with an error Result and no Data set.
                await retrieveResponse;
                if (retrieveResponse.Result == CallResult.error)
                {
                    Debug.LogError("[GamersNetworkImplementation_GOG] loading achievements error");
                    response.Result = CallResult.error;
                    return;
                }

                response.Data = new List<AchievementRemoteData>();

                foreach (var achievement in GamersNetwork.instance.Achievements)
                {
                    // Achievements without a usable id for this implementation are logged and
                    // skipped, so Data may hold fewer entries than
                    // GamersNetwork.instance.Achievements.
                    if (!achievement.GetRemoteAchievementIdOfImplementation(this, out var remoteAchievementId))
                    {
                        Debug.LogError("[GamersNetworkImplementation_GOG] Achievement " + achievement.AchievementId.Quoted() + " has no remote AchievementId defined!");
                        continue;
                    }

                    bool unlocked = false;
                    uint unlockTime = 0;
                    // The SDK fills unlocked and unlockTime through the ref arguments.
                    GalaxyInstance.Stats().GetAchievement(remoteAchievementId, ref unlocked, ref unlockTime);

                    // Galaxy gives only an unlocked flag, so Progress is either 100 or 0, and
                    // AchievementId here holds the remote id rather than the local one.
                    response.Data.Add(new AchievementRemoteData() { AchievementId = remoteAchievementId, Progress = unlocked ? 100 : 0 });
                }
                response.Result = CallResult.success;
            }
            catch (System.Exception e)
            {
                Debug.LogError("[GamersNetworkImplementation_GOG] Exception in LoadAchievements:\n" + e);
                response.Result = CallResult.error;
            }
        }

        public override void ReportAchievement(string remoteAchievementId, float progress, Response response)
        {
            try
            {
                // Below 99.9 nothing is sent, yet success is reported. For example, progress 50
                // completes as success and the caller records 50 as reported, while 99.95 or 100
                // unlocks the achievement.
                if(progress < 99.9f)
                {
                    response.Result = CallResult.success;
                    return;
                }
                GalaxyInstance.Stats().SetAchievement(remoteAchievementId);
                // SetAchievement changes the local state, and StoreStatsAndAchievements then
                // pushes it to Galaxy.
                GalaxyInstance.Stats().StoreStatsAndAchievements();
                response.Result = CallResult.success;
            }
            catch (GalaxyInstance.Error e)
            {
                Debug.LogError("[GamersNetworkImplementation_GOG] Exception unlocking achievement with remoteId " + remoteAchievementId + ":\n" + e);
                response.Result = CallResult.error;
            }
            catch (System.Exception e)
            {
                Debug.LogError("[GamersNetworkImplementation_GOG] Exception unlocking achievement with remoteId " + remoteAchievementId + ":\n" + e);
                response.Result = CallResult.error;
            }
        }

        public override async void ReportLeaderboardScore(string remoteLeaderboardId, long score, Response response)
        {
            // Waits for the leaderboard list requested in Initialize before any score is set.
            await leaderboardsRetrieveResponse;

            try
            {
                // The long score is narrowed to int for this call.
                GalaxyInstance.Stats().SetLeaderboardScore(remoteLeaderboardId, (int)score);
                response.Result = CallResult.success;
            }
            catch (GalaxyInstance.Error e)
            {
                Debug.LogError("[GamersNetworkImplementation_GOG] Exception setting leaderboardScore - remoteId " + remoteLeaderboardId.Quoted() + ":\n" + e);
                response.Result = CallResult.error;
            }
        }
        #endregion
    }
}
