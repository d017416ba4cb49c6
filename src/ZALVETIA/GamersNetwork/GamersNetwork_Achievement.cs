/*
 * Defines the per-achievement state kept by GamersNetwork and the record that backends return when
 * loading. Achievement holds a local Percent that only rises and a RemotePercent holding the last
 * value a backend accepted. Report compares the two, guards against missing ids and overlapping
 * reports, fires a static first-unlock event, and sends the captured value through the
 * implementation. Reset waits for any report in flight before clearing the state.
 */
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.Reportable;
using System;
using UnityEngine;
using System.Threading.Tasks;

namespace ZALVETIA.GamersNetwork
{
    /// <summary>
    /// Filled by an implementation's LoadAchievements; GOG stores the remote id in AchievementId
    /// and 0 or 100 in Progress.
    /// </summary>
    public struct AchievementRemoteData
    {
        public string AchievementId { get; set; }
        public float Progress { get; set; }
    }

    [Serializable]
    public class Achievement : DependencyObject, IBackendReportable<IGamersNetworkImplementation>
    {
        /// <summary>
        /// Static and without arguments, so a single subscription hears the first 100% report of
        /// every achievement.
        /// </summary>
        public static event Action AchievementFirstTimeAchieved;

        // Actual Data
        //SerializeField to prevent Mono from removing fields in non-dev builds.
        [SerializeField] string _achievementId;
        public string AchievementId => _achievementId;

        //Properties
        [SerializeField] internal SerializableStringDictionary remoteAchievementIds;

        internal bool IsAchievementOfImplementation(IGamersNetworkImplementation implementation, string remoteAchievementId)
        {
            return remoteAchievementIds[implementation.ImplementationId] == remoteAchievementId;
        }
        internal bool GetRemoteAchievementIdOfImplementation(IGamersNetworkImplementation implementation, out string remoteAchievementId)
        {
            // False when the implementation has no entry or the stored id is blank.
            return remoteAchievementIds.TryGetString(implementation.ImplementationId, out remoteAchievementId) && !string.IsNullOrWhiteSpace(remoteAchievementId);
        }

        // = -1 to make sure even a achievement with 0 progress gets a report.
        float _percent = -1f;

        public float Percent
        {
            get
            {
                return _percent;
            }
            internal set
            {
                // Lower values are ignored, so Percent never drops: 40 then 30 stays 40, while 40
                // then 40 still calls SetChanged.
                if (value < _percent)
                    return;

                _percent = value;
                SetChanged();
            }
        }
        internal float RemotePercent { get; set; }

        public bool IsReporting
        {
            get;
            private set;
        }

        private bool firstTimeAchievedCalled = false;

        bool invalid = false;
        public async void Report(IGamersNetworkImplementation reporter, Response_Report response)
        {
            // An achievement already at 100 remotely is marked here so the first-time event is not
            // raised for it again.
            if (RemotePercent == 100f)
                firstTimeAchievedCalled = true;

            // invalid stays set until Reset, so a missing remote id is logged once and later calls
            // fail without retry.
            if(invalid == true)
            {
                response.CanRetry = false;
                response.Result = CallResult.error;
                return;
            }

            if (!GetRemoteAchievementIdOfImplementation(reporter, out var remoteAchievementId))
            {
                CSDebug.LogWarning("Achievement with id " + AchievementId.Quoted() + " has no remoteAchievementId defined for implementation " + reporter.ImplementationId.Quoted() + "!");
                invalid = true;
                response.CanRetry = false;
                response.Result = CallResult.error;
                return;
            }

            // There is nothing to send when the local value equals the last accepted one, for
            // example 60 and 60.
            if (Percent == RemotePercent)
            {
                if (GamersNetwork.DebugLog)
                {
                    CSDebug.Log("Skipped reporting achievement with id " + AchievementId.Quoted() + " because Percent == RemotePercent!");
                }

                response.Result = CallResult.success;
                return;
            }

            if (IsReporting)
            {
                CSDebug.LogError("Trying to report achievement " + AchievementId.Quoted() + " which already gets reported!");
                response.CanRetry = false;
                response.Result = CallResult.error;
                return;
            }

            // The event fires before the backend call and regardless of its outcome, and at most
            // once until Reset.
            if (Percent == 100f && !firstTimeAchievedCalled)
            {
                firstTimeAchievedCalled = true;
                AchievementFirstTimeAchieved?.Invoke();
            }

            IsReporting = true;

            var reportResponse = new Response();

            // Captured so that a Percent raised during the await is not recorded as remote;
            // RemotePercent gets this value, and the newer Percent is sent on the next report.
            float reportingValue = Percent;
            if (GamersNetwork.DebugLog)
            {
                CSDebug.Log("Reporting achievement " + AchievementId.Quoted() + " - (" + reportingValue + "%) to implementation " + reporter.Quoted());
            }
            reporter.ReportAchievement(remoteAchievementId, reportingValue, reportResponse);

            await reportResponse;
            if (reportResponse.Result == CallResult.error)
            {
                if (GamersNetwork.DebugLog)
                {
                    CSDebug.Log("Reporting achievement " + AchievementId.Quoted() + " - (" + reportingValue + "%) to implementation " + reporter.Quoted() + " failed. (can retry)");
                }

                // Only a backend failure is retryable; the guard failures above set CanRetry to
                // false.
                response.CanRetry = true;
                response.Result = CallResult.error;
            }
            else
            {
                if (GamersNetwork.DebugLog)
                {
                    CSDebug.Log("Reporting achievement " + AchievementId.Quoted() + " - (" + reportingValue + "%) to implementation " + reporter.Quoted() + " succeeded.");
                }

                RemotePercent = reportingValue;
                response.Result = CallResult.success;
            }

            IsReporting = false;
        }

        /// <summary>
        /// async void, so callers cannot await it; it yields until the in-flight report finishes,
        /// so that report cannot overwrite RemotePercent after the clear.
        /// </summary>
        public async void Reset()
        {
            while (IsReporting)
                await Task.Yield();

            // -1 lets any new value pass the Percent setter again.
            _percent = -1f;
            RemotePercent = 0f;
            firstTimeAchievedCalled = false;
            invalid = false;

            SetChanged();
        }
    }
}
