/*
 * Abstract ScriptableObject base for every platform backend. Subclasses supply an id, a display
 * name and the initialize, load and report calls, and each call signals its outcome by setting
 * Result on the Response it receives. Reporting readiness and retry timing are not stored here;
 * they are read live from the GamersNetwork singleton. Optional features default to None, and
 * their methods throw.
 */
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.Reportable;
using ZALVETIA.UserHandling;
using System;
using UnityEngine;

namespace ZALVETIA.GamersNetwork
{
    public abstract class GamersNetworkImplementationBase : ScriptableObject, IGamersNetworkImplementation, IBackendReporter
    {
        public abstract string ImplementationId { get; }
        public abstract string DisplayName { get; }

        /// <summary>
        /// Returns -1 as a sentinel when no GamersNetwork singleton exists, and otherwise the
        /// singleton's delayed-queue interval.
        /// </summary>
        public float ReportRetryQueueDelay
        {
            get
            {
                if (!GamersNetwork.DoesSingletonInstanceExist())
                    return -1f;

                return GamersNetwork.instance.DelayedQueueDeltaTime;
            }
        }
        public bool CanReport
        {
            get
            {
                // Reporting is allowed only while the singleton exists and is in the idle state,
                // so any other state blocks reports.
                return GamersNetwork.DoesSingletonInstanceExist() && GamersNetwork.instance.State == SystemState.idle;
            }
        }

        public virtual User User => UserContext.instance.CurrentUser;

        public virtual GamersNetworkImplementationFeatures SupportedFeatures => GamersNetworkImplementationFeatures.None;

        public abstract void Initialize(bool userAction, Response_Initialize response);
        public abstract void DeInitialize(Response response);

        public abstract void LoadAchievements(Response_Achievements response);

        public abstract void ReportAchievement(string remoteAchievementId, float progress, Response response);

        public abstract void ReportLeaderboardScore(string remoteLeaderboardId, long score, Response response);

        /// <summary>
        /// These defaults throw NotSupportedException instead of completing the Response, so only
        /// subclasses that override them ever set a Result.
        /// </summary>
        public virtual void ResetAchievements(Response response) => throw new NotSupportedException();

        public virtual void ShowAchievements(Response response) => throw new NotSupportedException();
        public virtual void ShowLeaderboard(string remoteLeaderboardId, Response response) => throw new NotSupportedException();
    }
}
