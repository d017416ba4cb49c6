/*
 * Holds one leaderboard's local best score and the last score a backend accepted, and reports the
 * difference through an implementation. The Score setter keeps only improvements according to the
 * leaderboard type, with -1 meaning no score yet. Report skips unchanged, below-minimum and
 * debug-build cases, guards against missing ids and overlapping reports, and records the captured
 * score as remote on success. Reset waits for an in-flight report before clearing.
 */
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.Reportable;
using System;
using UnityEngine;
using System.Threading.Tasks;

namespace ZALVETIA.GamersNetwork
{
    [Serializable]
    public class Leaderboard : DependencyObject, IBackendReportable<IGamersNetworkImplementation>
    {
        /// <summary>
        /// Chooses which direction the Score setter treats as an improvement.
        /// </summary>
        public enum LeaderboardType { Lowest_Is_Better, Higher_Is_Better }

        //SerializeFields to prevent Mono from removing fields in non-dev builds.
        [SerializeField] string _leaderboardId;
        [SerializeField] LeaderboardType leaderboardType = LeaderboardType.Lowest_Is_Better;
        [SerializeField, Tooltip("Min Value of Score Property for system to report a leaderboard score. when Lower_Is_Better this can also be used to prevent accidental Highscores during development or cheats")] int minReportScore = 0;
        public string LeaderboardId => _leaderboardId;

        // Actual Data
        long _score = -1;
        /// <summary>
        /// -1 means nothing has been accepted yet; it matches the initial _score, so a fresh
        /// leaderboard has nothing to report.
        /// </summary>
        internal long RemoteScore { get; set; } = -1;


        //Properties
        [SerializeField] internal SerializableStringDictionary remoteLeaderboardIds;

        internal bool GetRemoteLeaderboardIdOfImplementation(IGamersNetworkImplementation implementation, out string remoteLeaderboardId)
        {
            // False when the implementation has no entry or the stored id is blank.
            return remoteLeaderboardIds.TryGetString(implementation.ImplementationId, out remoteLeaderboardId) && !string.IsNullOrWhiteSpace(remoteLeaderboardId);
        }

        public long Score
        {
            get
            {
                return _score;
            }
            internal set
            {
                if (leaderboardType == LeaderboardType.Higher_Is_Better)
                {
                    // Higher_Is_Better keeps the larger value: 80 then 50 stays 80.
                    if (value < _score)
                        return;
                }
                else if (leaderboardType == LeaderboardType.Lowest_Is_Better)
                {
                    // Lowest_Is_Better accepts any first value while _score is -1, and after that
                    // only equal or lower ones: 50 then 70 stays 50, and then 30 is taken.
                    if (_score != -1 && value > _score)
                        return;
                }

                _score = value;
                SetChanged();
            }
        }

        public bool IsReporting
        {
            get;
            private set;
        }

        /// <summary>
        /// Set once a remote id is found missing and kept until Reset, so later reports fail fast
        /// without retry.
        /// </summary>
        bool invalid;
        public async void Report(IGamersNetworkImplementation implementation, Response_Report response)
        {
            if(invalid)
            {
                response.CanRetry = false;
                response.Result = CallResult.error;
                return;
            }
            if (!GetRemoteLeaderboardIdOfImplementation(implementation, out var remoteLeaderboardId))
            {
                CSDebug.LogWarning("Leaderboard with id " + LeaderboardId.Quoted() + " has no remoteLeaderboardId defined for implementation " + implementation.ImplementationId.Quoted() + "!");
                invalid = true;
                response.CanRetry = false;
                response.Result = CallResult.error;
                return;
            }

            // With both values at -1, a never-scored leaderboard reports success without
            // contacting the backend.
            if (Score == RemoteScore)
            {
                if (GamersNetwork.DebugLog)
                {
                    CSDebug.Log("Skipped reporting leaderboard with id " + LeaderboardId.Quoted() + " and score " + Score.Quoted() + " because Score == RemoteScore.");
                }

                response.Result = CallResult.success;
                return;
            }

            // Checked after the no-change skip, so an unchanged score succeeds even while a report
            // is in flight.
            if (IsReporting)
            {
                CSDebug.LogError("Trying to report score to leaderboard " + LeaderboardId + " which already gets reported!");
                response.CanRetry = false;
                response.Result = CallResult.error;
                return;
            }

            // skip min Score
            if (Score < minReportScore)
            {
                // Scores below minReportScore succeed without being sent and leave RemoteScore
                // unchanged; with a minimum of 10, a score of 5 is re-checked and skipped on every
                // report.
                response.Result = CallResult.success;
                return;
            }
            IsReporting = true;

            var reportResponse = new Response();

            // Captured so that a better Score set during the await is not marked as remote; that
            // score goes out on the next report.
            long reportingValue = Score;
            if (GamersNetwork.DebugLog)
            {
                CSDebug.Log("Reporting leaderboard with id " + LeaderboardId.Quoted() + " and score " + Score.Quoted() + " to implementation " + implementation.Quoted());
            }

            // In debug builds success is returned without sending and RemoteScore is not updated,
            // so every report takes this path again.
            if (Config_Essentials.DebugBuild)
            {
                CSDebug.Log("Reporting leaderboard is disabled in DEBUG build!");
                IsReporting = false;
                response.Result = CallResult.success;
                return;
            }

            implementation.ReportLeaderboardScore(remoteLeaderboardId, reportingValue, reportResponse);

            await reportResponse;
            if (reportResponse.Result == CallResult.error)
            {
                if (GamersNetwork.DebugLog)
                {
                    CSDebug.Log("Reporting leaderboard with id " + LeaderboardId.Quoted() + " and score " + Score.Quoted() + " to implementation " + implementation.Quoted() + " failed. (can retry)");
                }

                // Only backend failures are retryable; the guard failures above set CanRetry to
                // false.
                response.CanRetry = true;
                response.Result = CallResult.error;
            }
            else
            {
                if (GamersNetwork.DebugLog)
                {
                    CSDebug.Log("Reporting leaderboard with id " + LeaderboardId.Quoted() + " and score " + Score.Quoted() + " to implementation " + implementation.Quoted() + " suceeded.");
                }

                RemoteScore = reportingValue;
                response.Result = CallResult.success;
            }

            IsReporting = false;
        }

        /// <summary>
        /// async void that yields until any in-flight report ends, so that report cannot set
        /// RemoteScore after the clear.
        /// </summary>
        public async void Reset()
        {
            while (IsReporting)
                await Task.Yield();

            _score = -1;
            RemoteScore = -1;
            invalid = false;

            SetChanged();
        }

        /// <summary>
        /// Uses the indexer directly, without the blank check done by
        /// GetRemoteLeaderboardIdOfImplementation.
        /// </summary>
        internal string GetRemoteId(IGamersNetworkImplementation implementation)
        {
            return remoteLeaderboardIds[implementation.ImplementationId];
        }
    }

}
