/*
 * GDK backend in which every call completes immediately with an error Result, including the
 * GDK-only custom payload and rich presence calls. It advertises NativeShowAchievements and
 * UserInformation and overrides ShowAchievements. It also holds a serialized list that pairs
 * numeric remote achievement ids with unlock stat names, as the tooltip describes.
 */
using ZALVETIA.Essentials;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace ZALVETIA.GamersNetwork
{
    public class GamersNetworkImplementation_GDK : GamersNetworkImplementationBase
    {
        const string GDK_IMPLEMENTATION_ID = "GDK";

        public override string ImplementationId => GDK_IMPLEMENTATION_ID;
        public override string DisplayName => GDK_IMPLEMENTATION_ID;

        public override GamersNetworkImplementationFeatures SupportedFeatures => GamersNetworkImplementationFeatures.NativeShowAchievements | GamersNetworkImplementationFeatures.UserInformation;

        [SerializeField, Tooltip("Achievements get loaded with their remote Id (numeric) [1..n]. When reported we may use a string for the stat in backend. i.e. \"UnlockAchievement.AchievementId.{Name}\"")]
        private List<GDKAchievementIdMapping> achievementIdUnlockNameMapping = new List<GDKAchievementIdMapping>();

        /// <summary>
        /// Serializable pair edited in the inspector; its fields are private, so at runtime entries
        /// are read-only through Id and UnlockName.
        /// </summary>
        [System.Serializable]
        public struct GDKAchievementIdMapping
        {
            [SerializeField]
            private string _id;
            [SerializeField]
            private string _unlockName;

            /// <summary>
            /// An entry counts as valid only when its id is non-blank; an empty UnlockName does not
            /// make it invalid.
            /// </summary>
            public bool Valid => !string.IsNullOrWhiteSpace(_id);
            public string Id => _id;
            public string UnlockName => _unlockName;
        }

        public override void Initialize(bool userAction, Response_Initialize response)
        {
            response.Result = CallResult.error;
        }

        public override void DeInitialize(Response response)
        {
            response.Result = CallResult.error;
        }

        public override void LoadAchievements(Response_Achievements response)
        {
            response.Result = CallResult.error;
        }

        public override void ReportAchievement(string remoteAchievementId, float progress, Response response)
        {
            response.Result = CallResult.error;
        }

        public override void ShowAchievements(Response response)
        {
            response.Result = CallResult.error;
        }

        public override void ReportLeaderboardScore(string remoteLeaderboardId, long score, Response response)
        {
            response.Result = CallResult.error;
        }

        /// <summary>
        /// Not declared on the base class, so callers reach it only through a reference typed as
        /// this GDK implementation.
        /// </summary>
        public void ReportCustomPayload(string eventName, string payloadJson, Response response)
        {
            response.Result = CallResult.error;
        }

        /// <summary>
        /// Like ReportCustomPayload, it can be called only on this concrete type, and it completes
        /// with an error Result.
        /// </summary>
        public void SetRichPresence(string presenceName, Response response)
        {
            response.Result = CallResult.error;
        }
    }
}
