/*
 * Game Center backend whose runtime id and optional remote id prefix come from serialized fields.
 * Initialize first prepends the prefix to the Game Center remote ids of every achievement and
 * leaderboard held by the GamersNetwork singleton, then sets an error Result. All other calls,
 * including reset and the native show calls it advertises, complete at once with an error.
 */
using ZALVETIA.Essentials;
using UnityEngine;

namespace ZALVETIA.GamersNetwork
{
    public class GamersNetworkImplementation_GameCenter : GamersNetworkImplementationBase
    {
        const string DISPLAY_NAME = "Game Center";

        /// <summary>
        /// Serialized so the key can differ per asset; it is both the ImplementationId and the key
        /// used to find and rewrite remote ids.
        /// </summary>
        [SerializeField] string implementationId = "GameCenter";
        public override string ImplementationId => implementationId;
        public override string DisplayName => DISPLAY_NAME;
        public override GamersNetworkImplementationFeatures SupportedFeatures => GamersNetworkImplementationFeatures.ResetAchievements | GamersNetworkImplementationFeatures.NativeShowAchievements | GamersNetworkImplementationFeatures.NativeShowLeaderboards | GamersNetworkImplementationFeatures.UserInformation;

        [SerializeField, Tooltip("Adds a prefix to all remote IDs of this implementation")] string remoteID_prefix;

        const int MAX_TRIES_TO_LOAD_ACHIEVEMENT = 7;

        int alreadyTriedToLoadAchievementCount;

        /// <summary>
        /// The prefix is applied before the Result is set, and only when the prefix is non-blank.
        /// </summary>
        public override async void Initialize(bool userAction, Response_Initialize response)
        {
            if (!string.IsNullOrWhiteSpace(remoteID_prefix))
            {
                AddPrefixToAllRemoteIDs(remoteID_prefix);
            }

            response.Result = CallResult.error;
        }

        /// <summary>
        /// Edits the shared definitions in place, so later lookups such as
        /// GetRemoteAchievementIdOfImplementation see prefixed ids; with prefix "grp.", the id
        /// "first_win" becomes "grp.first_win".
        /// </summary>
        void AddPrefixToAllRemoteIDs(string prefix)
        {
            for (int i = 0; i < GamersNetwork.instance.Achievements.Length; i++)
            {
                var achievement = GamersNetwork.instance.Achievements[i];
                // Entries with no key for this implementation are left alone, as are blank ids
                // below, so a missing id stays missing instead of becoming just the prefix.
                if (achievement.remoteAchievementIds.ContainsKey(implementationId))
                {
                    var remoteId = achievement.remoteAchievementIds[implementationId];
                    if (!string.IsNullOrWhiteSpace(remoteId))
                    {
                        achievement.remoteAchievementIds[implementationId] = prefix + remoteId;
                    }
                }
            }
            // Applies the same rewrite to leaderboard remote ids.
            for (int i = 0; i < GamersNetwork.instance.Leaderboards.Length; i++)
            {
                var leaderboard = GamersNetwork.instance.Leaderboards[i];
                if (leaderboard.remoteLeaderboardIds.ContainsKey(implementationId))
                {
                    var remoteId = leaderboard.remoteLeaderboardIds[implementationId];
                    if (!string.IsNullOrWhiteSpace(remoteId))
                    {
                        leaderboard.remoteLeaderboardIds[implementationId] = prefix + remoteId;
                    }
                }
            }
        }

        public override void DeInitialize(Response response)
        {
            response.Result = CallResult.error;
        }

        /// <summary>
        /// Marked async but never awaits, so the error Result is set synchronously.
        /// </summary>
        public override async void LoadAchievements(Response_Achievements response)
        {
            response.Result = CallResult.error;
            return;
        }

        public override void ReportAchievement(string remoteAchievementId, float progress, Response response)
        {
            response.Result = CallResult.error;
        }

        public override void ReportLeaderboardScore(string remoteLeaderboardId, long score, Response response)
        {
            response.Result = CallResult.error;
        }

        public override void ResetAchievements(Response response)
        {
            response.Result = CallResult.error;
        }

        public override void ShowAchievements(Response response)
        {
            response.Result = CallResult.error;
        }

        public override void ShowLeaderboard(string remoteLeaderboardId, Response response)
        {
            response.Result = CallResult.error;
        }
    }
}
