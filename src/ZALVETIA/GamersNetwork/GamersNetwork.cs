/*
 * Routes game achievements and leaderboard scores to one backend implementation assigned in the
 * Unity inspector. Initialization is a state machine on the inherited State: it disables the
 * system when no implementation is set, waits for an existing UserContext, asks the implementation
 * to log in, and on success merges remote achievement progress into the local Achievement objects.
 * Static facade methods forward to private instance methods on the singleton. Reports update the
 * local Achievement or Leaderboard and hand it to ReportQueue, while show, reset and logout call
 * the implementation directly after checking its SupportedFeatures flags. Each implementation call
 * takes a Response that is awaited and then checked for CallResult.Error.
 */
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.Reportable;
using ZALVETIA.UserHandling;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Serialization;

namespace ZALVETIA.GamersNetwork
{
    public class GamersNetwork : SingletonSystem<GamersNetwork>
    {
        /// <summary>
        /// This class never reads this value itself; it is only exposed through
        /// DelayedQueueDeltaTime.
        /// </summary>
        [SerializeField]
        [Tooltip("Interval in seconds which the delayed queue will run to try to report data again after failure.")]
        private float delayedQueueDeltaTime = 3;

        /// <summary>
        /// When left unassigned, InitializeAsync moves the system to Disabled, and every report and
        /// show call then returns early.
        /// </summary>
        [SerializeField]
        private GamersNetworkImplementationBase _implementation;

        /// <summary>
        /// GetLeaderboard searches this array by LeaderboardId, and the first match wins if ids
        /// repeat.
        /// </summary>
        [SerializeField]
        private Leaderboard[] _leaderboards;

        /// <summary>
        /// Gates both score reports and ShowLeaderboard, but not custom reportables.
        /// </summary>
        [SerializeField]
        private bool _leaderboardsEnabled = true;


        /// <summary>
        /// LoadAchievements matches entries by their implementation-specific remote id, while
        /// GetAchievement matches by AchievementId.
        /// </summary>
        [SerializeField]
        private Achievement[] _achievements;

        /// <summary>
        /// LoadAchievements clears this when the remote load fails. Nothing in this class sets it
        /// back, so achievement reports, show and reset stay off for the rest of the session.
        /// </summary>
        [SerializeField]
        private bool _achievementsEnabled = true;


        public GamersNetworkImplementationBase Implementation
        {
            get { return _implementation; }
        }

        public float DelayedQueueDeltaTime
        {
            get { return delayedQueueDeltaTime; }
        }

        public bool LeaderboardsEnabled
        {
            get { return _leaderboardsEnabled; }
        }

        public bool AchievementsEnabled
        {
            get { return _achievementsEnabled; }
        }

        public Leaderboard[] Leaderboards
        {
            get { return _leaderboards; }
        }

        public Achievement[] Achievements
        {
            get { return _achievements; }
        }


        /// <summary>
        /// Callers of this override cannot await the login. They have to watch State to learn when
        /// it finishes.
        /// </summary>
        protected override async void Initialize(bool userAction)
        {
            await InitializeAsync(userAction);
        }

        /// <summary>
        /// The show and reset methods also call this, with userAction false, so it has to be safe
        /// to call repeatedly and concurrently.
        /// </summary>
        private async Task InitializeAsync(bool userAction = false)
        {
            switch (State)
            {
                // Initialized and Disabled return at once, so repeat calls cost nothing and a
                // disabled system never retries.
                case SystemState.Initialized:
                case SystemState.Disabled:
                    return;
                case SystemState.Uninitialized:
                    // State is set before the first await, so a concurrent caller takes the
                    // Initializing branch and waits instead of starting a second login.
                    State = SystemState.Initializing;

                    if (_implementation == null)
                    {
                        State = SystemState.Disabled;
                        if (DebugLog)
                        {
                            CSDebug.Log("No GamersNetworkImplementation defined. Disabling system");
                        }
                        return;
                    }

                    CSDebug.Log($"Initializing GamersNetworkImplementation {_implementation.Quoted()} started.");

                    // UserContext is only initialized if an instance already exists. The loop then
                    // yields until it leaves Initializing, so the implementation logs in after the
                    // user context is ready.
                    if (UserContext.DoesSingletonInstanceExist(false))
                    {
                        UserContext.instance.Initialize();
                        while (UserContext.instance.State == SystemState.Initializing)
                        {
                            await Task.Yield();
                        }
                    }
                    
                    // After the await, the response carries the login result and whether automatic
                    // login was refused.
                    Response_Initialize response = new Response_Initialize();
                    _implementation.Initialize(userAction, response);
                    await response;

                    if (response.Result == CallResult.Success)
                    {
                        // Achievements load before State becomes Initialized. Callers waiting in
                        // the Initializing branch therefore resume with merged progress.
                        if (AchievementsEnabled)
                        {
                            await LoadAchievements();
                        }
                        CSDebug.Log($"Initialized GamersNetworkImplementation {_implementation.Quoted()} successfully.");
                        State = SystemState.Initialized;
                    }
                    else if (response.AutomaticLoginRefused)
                    {
                        // Going back to Uninitialized lets a later call, for example one with
                        // userAction true, start the login again.
                        CSDebug.Log($"Automatic initialization got refused by implementation {_implementation.Quoted()}. Waiting for user-Action.");
                        State = SystemState.Uninitialized;
                    }
                    else
                    {
                        CSDebug.LogError($"Error initializing GamersNetworkImplementation {_implementation.Quoted()}.");
                        // A failed login also returns to Uninitialized, so the next call retries
                        // from scratch rather than staying stuck.
                        State = SystemState.Uninitialized;
                    }
                    break;
                case SystemState.Initializing:
                    // A second caller waits here for the first caller's login and then returns
                    // whatever the outcome. Callers must check State afterwards, as the show and
                    // reset methods do.
                    while (State == SystemState.Initializing)
                    {
                        await Task.Yield();
                    }
                    break;
                default:
                    // Reached for any other state, such as Deinitializing while DeInitialize is
                    // awaiting the implementation.
                    CSDebug.LogError($@"Tried to acces GamersNetwork while in State {State}.");
                    break;
            }
        }

        /// <summary>
        /// Pending queued reports are cleared before the implementation is asked to shut down.
        /// State ends Uninitialized whatever the response result, so a later Initialize starts a
        /// fresh login.
        /// </summary>
        public override async void DeInitialize()
        {
            State = SystemState.Deinitializing;

            ReportQueue<IGamersNetworkImplementation>.Reset();

            Response r = new Response();
            _implementation.DeInitialize(r);
            await r;

            State = SystemState.Uninitialized;
        }

        // Warning: These methods are just a facade, avoid touching them!
        public static void ReportAchievement(string achievementId, float percent = 100f)
        {
            // percent defaults to 100, meaning full progress.
            instance._ReportAchievement(achievementId, percent);
        }
        public static void ReportLeaderboardScore(string leaderboardId, long score)
        {
            instance._ReportLeaderboardScore(leaderboardId, score);
        }
        public static void ReportCustomReportable(IBackendReportable<IGamersNetworkImplementation> reportable)
        {
            instance._ReportCustomReportable(reportable);
        }
        [ZALVETIA.Essentials.CheatGui.CheatGuiInvokable(true, true)]
        public static void ResetAchievements()
        {
            instance._ResetAchievements();
        }
        public static void ShowAchievements()
        {
            instance._ShowAchievements();
        }
        public static void ShowLeaderboard(string leaderboardId = null)
        {
            instance._ShowLeaderboard(leaderboardId);
        }

        public static void Logout()
        {
            instance._Logout();
        }

        /// <summary>
        /// Pulls progress from the backend and raises local values to it. On a CallResult.Error it
        /// turns achievements off entirely instead of retrying.
        /// </summary>
        private async Task LoadAchievements()
        {
            if (!AchievementsEnabled)
            {
                return;
            }
            if (DebugLog)
            {
                CSDebug.Log("Started loading Achievements.");
            }
            Response_Achievements response = new Response_Achievements();
            Implementation.LoadAchievements(response);
            await response;

            if (response.Result == CallResult.Error)
            {
                CSDebug.LogError("Error in LoadAchievements! Disabling Achievements");
                _achievementsEnabled = false;
                return;
            }

            // A null Data list counts as zero entries, so the loop is skipped and only the success
            // log is written.
            var len = response.Data == null ? 0 : response.Data.Count;
            CSDebug.Log($"LoadAchievements succeeded. Received remote data of {len} achievements.");
            for (int i = 0; i < len; i++)
            {
                try
                {
                    AchievementRemoteData remoteData = response.Data[i];
                    // Matching uses the remote id for the current implementation, so an entry
                    // whose id is unmapped for it is skipped with a warning.
                    Achievement achievement = Achievements.FirstOrDefault(x => x.IsAchievementOfImplementation(_implementation, remoteData.AchievementId));
                    if (achievement == null)
                    {
                        CSDebug.LogWarning($"Warning in LoadAchievements: Implementation {_implementation} returned data for achievement with remote id {remoteData.AchievementId.Quoted()} which is not mapped in GamersNetwork.");
                        continue;
                    }

                    // Keep the higher of the remote progress and the progress stored on device
                    achievement.RemotePercent = remoteData.Progress;
                    // Local 60 and remote 40 leave Percent at 60 and RemotePercent at 40. Local 20
                    // and remote 75 raise Percent to 75.
                    achievement.Percent = Mathf.Max(achievement.Percent, achievement.RemotePercent);

                    if (DebugLog)
                    {
                        CSDebug.Log($"Loaded remote data for achievement {achievement.AchievementId} - {achievement.RemotePercent}%.");
                    }
                }
                catch (System.Exception e)
                {
                    // A failure in one entry is logged and the loop moves on to the next remote
                    // entry.
                    CSDebug.LogError($"Exception in LoadAchievements _ idx: {i} _ remoteData: {response.Data[i]}: {e}");
                }
            }
        }

        /// <summary>
        /// Initialization is not awaited here. Only the Disabled state blocks a report, so reports
        /// made while Uninitialized are still handed to the queue.
        /// </summary>
        private void _ReportAchievement(string achievementId, float percent)
        {
            if (!AchievementsEnabled || State == SystemState.Disabled)
            {
                return;
            }

            var achievement = GetAchievement(achievementId);
            if (achievement == null)
            {
                return;
            }
            // The given value replaces the stored Percent even when it is lower, unlike the max
            // merge in LoadAchievements.
            achievement.Percent = percent;

            ReportQueue<IGamersNetworkImplementation>.Report(_implementation, achievement);
        }

        public static Achievement GetAchievement(string achievementId)
        {
            // An unknown or null id logs an error and returns null. Callers such as
            // _ReportAchievement then drop the report.
            var achievement = instance._achievements.FirstOrDefault(x => x.AchievementId == achievementId);
            if (achievement == null)
            {
                CSDebug.LogError("Achievement with id " + achievementId.Quoted() + " not defined in GamersNetwork!");
            }
            return achievement;
        }

        private void _ReportLeaderboardScore(string leaderboardId, long score)
        {
            if (!LeaderboardsEnabled || State == SystemState.Disabled)
            {
                return;
            }

            var leaderboard = GetLeaderboard(leaderboardId);
            if (leaderboard == null)
            {
                return;
            }
            // The score overwrites the stored one before queueing, whether it is higher or lower.
            leaderboard.Score = score;

            ReportQueue<IGamersNetworkImplementation>.Report(_implementation, leaderboard);
        }

        public static Leaderboard GetLeaderboard(string leaderboardId)
        {
            var leaderboard = instance._leaderboards.FirstOrDefault(x => x.LeaderboardId == leaderboardId);
            if (leaderboard == null)
            {
                CSDebug.LogError("Leaderboard with id " + leaderboardId.Quoted() + " not defined in GamersNetwork!");
            }
            return leaderboard;
        }

        /// <summary>
        /// Custom reportables skip the enabled flags, the Disabled check and any lookup, and go
        /// straight to the queue.
        /// </summary>
        private void _ReportCustomReportable(IBackendReportable<IGamersNetworkImplementation> reportable)
        {
            ReportQueue<IGamersNetworkImplementation>.Report(_implementation, reportable);
        }

        private async void _ResetAchievements()
        {
            if (AchievementsEnabled)
            {
                // Login is attempted without user action. If it is refused or fails, State stays
                // Uninitialized and the method returns without logging.
                await instance.InitializeAsync();
                if (State != SystemState.Initialized)
                {
                    return;
                }
                if (_implementation.SupportedFeatures.HasFlag(GamersNetworkImplementationFeatures.ResetAchievements))
                {
                    if (DebugLog)
                    {
                        CSDebug.Log("ResetAchievements");
                    }
                    Response r = new Response();
                    _implementation.ResetAchievements(r);
                    await r;
                    if (r.Result == CallResult.Error)
                    {
                        CSDebug.LogError($"Error in ResetAchievements of implementation {_implementation}!");
                    }
                    else
                    {
                        // Local progress is only cleared after the backend confirms, so a failed
                        // reset leaves local and remote data matching.
                        foreach (Achievement achievement in _achievements)
                        {
                            achievement.Reset();
                        }
                        if (DebugLog)
                        {
                            CSDebug.Log("ResetAchievements succeeded");
                        }
                    }
                }
                else
                {
                    CSDebug.LogError($"ResetAchievements is not supported by selected implementation {_implementation}!");
                }
            }
        }

        private async void _ShowAchievements()
        {
            if (AchievementsEnabled)
            {
                // Same login-then-check sequence as _ResetAchievements, returning silently if the
                // system is not Initialized afterwards.
                await instance.InitializeAsync();
                if (State != SystemState.Initialized)
                {
                    return;
                }
                if (_implementation.SupportedFeatures.HasFlag(GamersNetworkImplementationFeatures.NativeShowAchievements))
                {
                    if (DebugLog)
                    {
                        CSDebug.Log("ShowAchievements");
                    }
                    Response r = new Response();
                    _implementation.ShowAchievements(r);
                    await r;
                    if (r.Result == CallResult.Error)
                    {
                        CSDebug.LogError($"Error in ShowAchievements of implementation {_implementation}!");
                    }
                    else if (DebugLog)
                    {
                        CSDebug.Log("ShowAchievements succeeded");
                    }
                }
                else
                {
                    CSDebug.LogError($"ShowAchievements is not supported by selected implementation {_implementation}!");
                }
            }
        }

        private async void _ShowLeaderboard(string leaderboardId)
        {
            if (LeaderboardsEnabled)
            {
                await instance.InitializeAsync();
                if (State != SystemState.Initialized)
                {
                    return;
                }
                if (_implementation.SupportedFeatures.HasFlag(GamersNetworkImplementationFeatures.NativeShowLeaderboards))
                {
                    if (DebugLog)
                    {
                        CSDebug.Log("ShowLeaderboards");
                    }
                    Response r = new Response();
                    // A null or blank id passes null to the implementation instead of a specific
                    // board's remote id.
                    if (string.IsNullOrWhiteSpace(leaderboardId))
                    {
                        _implementation.ShowLeaderboard(null, r);
                    }
                    else
                    {
                        var leaderboard = GetLeaderboard(leaderboardId);
                        // An unknown id makes GetLeaderboard log an error, and null is then
                        // passed, the same as the blank-id case.
                        _implementation.ShowLeaderboard(leaderboard?.GetRemoteId(_implementation), r);
                    }

                    await r;
                    if (r.Result == CallResult.Error)
                    {
                        CSDebug.LogError($"Error in ShowLeaderboards of implementation {_implementation}!");
                    }
                    else if (DebugLog)
                    {
                        CSDebug.Log("ShowLeaderboards succeeded");
                    }
                }
                else
                {
                    CSDebug.LogError($"ShowLeaderboards is not supported by selected implementation {_implementation}!");
                }
            }
        }

        /// <summary>
        /// Nothing happens unless already Initialized; no login is attempted. State returns to
        /// Uninitialized even when the implementation reports an error, so the next show or reset
        /// call logs in again.
        /// </summary>
        private async void _Logout()
        {
            if (State == SystemState.Initialized)
            {
                if (_implementation.SupportedFeatures.HasFlag(GamersNetworkImplementationFeatures.Logout))
                {
                    Response r = new Response();
                    _implementation.DeInitialize(r);
                    await r;
                    if (r.Result == CallResult.Error)
                    {
                        CSDebug.LogError($"Error in _Logout of implementation {_implementation}!");
                    }
                    else if (DebugLog)
                    {
                        CSDebug.Log("_Logout succeeded");
                    }

                    State = SystemState.Uninitialized;
                }
                else
                {
                    CSDebug.LogError($"_Logout is not supported by selected implementation {_implementation}!");
                }
            }
        }
    }
}
