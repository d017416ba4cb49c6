/*
 * Epic backend whose calls finish at once without any platform work. Initialize, load and both
 * report calls set an error Result, while DeInitialize reports success. It advertises only
 * UserInformation, so reset and show calls fall through to the throwing base defaults.
 */
using ZALVETIA.Essentials;
using UnityEngine;
using UnityEngine.Events;

namespace ZALVETIA.GamersNetwork
{
    public class GamersNetworkImplementation_Epic : GamersNetworkImplementationBase
    {
        /// <summary>
        /// Serves as both ImplementationId and DisplayName; the id is the key that achievements and
        /// leaderboards look up in their remote id dictionaries.
        /// </summary>
        const string EPIC_IMPLEMENTATION_ID = "Epic";

        public override string ImplementationId => EPIC_IMPLEMENTATION_ID;
        public override string DisplayName => EPIC_IMPLEMENTATION_ID;

        public override GamersNetworkImplementationFeatures SupportedFeatures => GamersNetworkImplementationFeatures.UserInformation;

        [SerializeField] private GenericDictionary<string, string> remoteAchievementIdStatMapping = new GenericDictionary<string, string>();

        public override void Initialize(bool userAction, Response_Initialize response)
        {
            response.Result = CallResult.error;
        }
        public override void DeInitialize(Response response)
        {
            response.Result = CallResult.success;
        }
        public override void LoadAchievements(Response_Achievements response)
        {
            response.Result = CallResult.error;
        }
        public override void ReportAchievement(string remoteAchievementId, float progress, Response response)
        {
            response.Result = CallResult.error;
        }
        public override void ReportLeaderboardScore(string remoteLeaderboardId, long score, Response response)
        {
            response.Result = CallResult.error;
        }
    }
}
