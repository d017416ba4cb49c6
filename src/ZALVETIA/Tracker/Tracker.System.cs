/*
 * Central static entry point for analytics. Each Track method wraps its call in a lambda and hands
 * it to _Execute, which fans it out to every active implementation in availableTracker,
 * initializing each lazily. Tracking is gated by a lock counter, by the singleton being active,
 * and by the consent answer in ConsentResponse, which is filled in by RequestConsent or by a
 * TrackerUserConsentButton. The file also holds helpers that bucket an integer into logarithmic or
 * linear segments and format the bucket as a range string.
 */
using System;
using System.Collections.Generic;
using ZALVETIA.Essentials;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ZALVETIA.Tracker
{
    public class Tracker : SingletonSystem<Tracker>
    {
        public enum UserConsent
        {
            RequestUserConsent,
            Track,
            DontTrack
        }

        /// <summary>
        /// Name of the scene loaded additively while the user is asked for consent; it must match a
        /// scene in the build.
        /// </summary>
        [SerializeField] string UserConsentScene = "TrackerUserConsent";
        [SerializeField] List<ATrackerImplementation> availableTracker;
        [Tooltip("This value is used when no defaultConsentEval function is provided\ni.e. UnityAnalyticsTrackerImplementation can provide defautl consent based on global location")]
        [SerializeField] UserConsent defaultConsent;

        /// <summary>
        /// When set, its awaited result replaces the serialized defaultConsent.
        /// </summary>
        public static Func<System.Threading.Tasks.Task<UserConsent>> DefaultConsentHook = null;
        /// <summary>
        /// Null until RequestConsent has its consent value. Only an Error result blocks tracking,
        /// so calls made while it is null or still Pending go through.
        /// </summary>
        public static Response ConsentResponse = null;

        /// <summary>
        /// A counter rather than a flag, so nested Lock calls need the same number of unlocks
        /// before tracking resumes.
        /// </summary>
        static uint TrackLock = 0;
        /// <summary>
        /// Use with a using block so the returned struct calls Unlock on dispose.
        /// </summary>
        public static UnlockOnDispose Lock()
        {
            TrackLock++;
            return new UnlockOnDispose();
        }

        /// <summary>
        /// Throws when the counter is already 0, so an extra unlock is reported instead of wrapping
        /// the unsigned counter to its maximum value.
        /// </summary>
        public static void Unlock()
        {
            if(TrackLock == 0)
            {
                TrackLock = 0;
                throw new InvalidOperationException("[Tracker] Tried to unlock Tracker, but it wasn't locked.");
            }
            TrackLock--;
        }

        public struct UnlockOnDispose : IDisposable
        {
            bool _isDiposed;

            public void Dispose()
            {
                // The flag makes repeated Dispose calls on the same value unlock only once.
                if(!_isDiposed)
                {
                    _isDiposed = true;
                    Unlock();
                }
            }
        }

        protected override void Initialize(bool s) 
        {
            // The state is set before consent is resolved, so _Execute already accepts calls while
            // the consent request is running.
            this.State = SystemState.Active;
            RequestConsent();
        }

        /// <summary>
        /// Takes the consent from DefaultConsentHook, else defaultConsent. RequestUserConsent shows
        /// the consent scene until a TrackerUserConsentButton answers ConsentResponse.
        /// </summary>
        async void RequestConsent()
        {
            UserConsent consent = DefaultConsentHook != null ? await DefaultConsentHook() : defaultConsent;
            // Created after the hook is awaited, so ConsentResponse stays null for as long as the
            // hook runs.
            ConsentResponse = new Response();
            if (consent != UserConsent.RequestUserConsent)
            {
                ConsentResponse.Result = consent == UserConsent.Track ? CallResult.Ok : CallResult.Error;
                return;
            }
            // The scene is loaded additively, so the current scene stays loaded underneath it.
            SceneManager.LoadScene(UserConsentScene, LoadSceneMode.Additive);
            // Resumes once the Result leaves Pending, then removes the scene.
            await ConsentResponse;
            SceneManager.UnloadSceneAsync(UserConsentScene);
        }

        public static void OptOut()
        {
        }

        /// <summary>
        /// Hands the call to every active implementation, initializing it on first use. Nothing is
        /// tracked while locked, before the system is active, or once the user refused consent.
        /// </summary>
        static void _Execute(Action<ITrackerImplementation> action)
        {        
            if (TrackLock > 0 || !DoesSingletonInstanceExist() || instance.State != SystemState.Active
                || (ConsentResponse != null && ConsentResponse.Result == CallResult.Error))
                return;
            foreach (ITrackerImplementation tracker in instance.availableTracker)
            {
                if (tracker == null || !tracker.Active)
                    continue;
                // The first call that reaches an uninitialized implementation initializes it with
                // Application.version as the build version.
                if (!tracker.Initialized)
                    tracker.Initialize(Application.version);
                action(tracker);
            }
        }

        internal static void TrackLog(string logString, string stackTrace, LogType type)
        {
            // Assert is the one LogType without an entry in LogLevelMapping, and the indexer would
            // throw on it, so it is dropped here.
            if(type == LogType.Assert)
                return;
            // Worked example: with logLevel Errors (1), a Warning maps to Warnings (2) and 1 >= 2
            // fails, so it is dropped, while an Error maps to Errors (1) and is sent.
            _Execute(t => { if((int)instance.logLevel >= (int)LogLevelMapping[type]) t.TrackLog(logString, stackTrace, type); });
        }

        public static void TrackEvent(string eventName)
        {
            _Execute(t => t.TrackEvent(eventName));
        }

        public static void TrackEvent(string eventName, float eventValue)
        {
            _Execute(t => t.TrackEvent(eventName, eventValue));
        }

        public static void TrackEvent(string eventName, Dictionary<string, string> parameters)
        {
            _Execute(t => t.TrackEvent(eventName, parameters));
        }

        public static void TrackPurchase (string currencyCode, int amountInCents, string itemType, string itemId, string cartType, Dictionary<string, string> additionalInfo = null)
        {
            _Execute(t => t.TrackPurchase (currencyCode, amountInCents, itemType, itemId, cartType, additionalInfo));
        }

        public static void TrackPurchase_iOS (string currencyCode, int amountInCents, string itemType, string itemId, string cartType, string receipt, Dictionary<string, string> additionalInfo = null)
        {
            _Execute(t => t.TrackPurchase_iOS (currencyCode, amountInCents, itemType, itemId, cartType, receipt, additionalInfo));
        }

        public static void TrackPurchase_GooglePlay (string currencyCode, int amountInCents, string itemType, string itemId, string cartType, string receipt, string signature, Dictionary<string, string> additionalInfo = null)
        {
            _Execute(t => t.TrackPurchase_GooglePlay (currencyCode, amountInCents, itemType, itemId, cartType, receipt, signature, additionalInfo));
        }

        public static void TrackResourceReceived (string resourceType, float amount, string sourceItemID)
        {
            _Execute(t => t.TrackResourceReceived (resourceType, amount, sourceItemID));
        }

        public static void TrackResourceSpent (string resourceType, float amount, string purchasedItemID)
        {
            _Execute(t => t.TrackResourceSpent (resourceType, amount, purchasedItemID));
        }

        public static void TrackProgress (ProgressionStatus status, string progressionContext1, string progressionContext2)
        {
            _Execute(t => t.TrackProgress (status, progressionContext1, progressionContext2));
        }

        public static void TrackScore (int score, string progressionContext1, string progressionContext2)
        {
            _Execute(t => t.TrackScore (score, progressionContext1, progressionContext2));
        }

        /// <summary>
        /// The order of these members is the filter. The values are compared as integers, so each
        /// level also admits every level above it in the list.
        /// </summary>
        public enum LogLevel
        {
            None,
            Errors,
            Warnings,
            DebugInfos
        }

        [SerializeField] LogLevel logLevel = LogLevel.Errors;

        static Dictionary<LogType, LogLevel> LogLevelMapping = new Dictionary<LogType, LogLevel> () {
            { LogType.Log, LogLevel.DebugInfos },
            { LogType.Warning, LogLevel.Warnings },
            { LogType.Error, LogLevel.Errors },
            { LogType.Exception, LogLevel.Errors }
        };

        /// <summary>
        /// Returns the lower bound of the logarithmic segment that contains v. Example: v = 50,
        /// vMax = 1000, 3 segments gives ln 50 / ln 1000 ≈ 0.566, times 3 is 1.70, floor 1, so the
        /// result is exp(1/3 · ln 1000) ≈ 10.
        /// </summary>
        public static int DiscreteLogarithmicDistribution(int v, int vMax, int nrSegments)
        {
            return _DiscreteLogarithmicDistribution(v, vMax, nrSegments, false);
        }

        static int _DiscreteLogarithmicDistribution(int v, int vMax, int nrSegments, bool roundUp)
        {
            // Values at or above vMax collapse to vMax, and values of 0 or below collapse to 0.
            // The second check also keeps Mathf.Log away from 0 and negative inputs.
            if(v >= vMax)
            {
                return vMax;
            }
            if(v <= 0)
            {
                return 0;
            }
            // Scaling vMax slightly below itself keeps maxLog just under ln vMax, so a segment
            // boundary such as 9.99999 comes out just under the whole number and CeilToInt lifts
            // it to 10.
            var maxLog = Mathf.Log(vMax * 0.999999f);
            var vLog01 = Mathf.Log(v)/maxLog;



            int segmentIndex;
            var segmentIndexCeil = Mathf.CeilToInt(vLog01*nrSegments);
            var segmentIndexFloor = Mathf.FloorToInt(vLog01*nrSegments);
            // When v sits exactly on a boundary, floor and ceil agree. Bumping ceil makes the
            // upper bound the next segment. For v = 1, floor is 0 and ceil becomes 1, giving the
            // range 1-9 in the example above.
            if(segmentIndexFloor == segmentIndexCeil)
            {
                segmentIndexCeil++;
            }
            if(roundUp)
            {
                segmentIndex = segmentIndexCeil;
            }
            else
            {
                segmentIndex = segmentIndexFloor;
            }
            return Mathf.CeilToInt(Mathf.Exp(((float)segmentIndex/nrSegments)*maxLog));
        }

        /// <summary>
        /// Formats the segment of v as "lower-upper", where upper is the next segment's bound minus
        /// 1. Example: v = 50, vMax = 1000, 3 segments gives "10-99". For v = 0 both bounds
        /// evaluate to 0 and -1, so the text is "0".
        /// </summary>
        public static string DiscreteLogarithmicDistributionRange(int v, int vMax, int nrSegments)
        {
            if(v >= vMax)
            {
                return ">=" + vMax;
            }
            if(v < 0)
            {
                return "<0";
            }
            var vMin = _DiscreteLogarithmicDistribution(v, vMax, nrSegments, false);
            var vMaxReal = _DiscreteLogarithmicDistribution(v, vMax, nrSegments, true) - 1;
            if(vMin >= vMaxReal)
            {
                return vMin.ToString();
            }
            return string.Format("{0}-{1}", vMin, vMaxReal);
        }

        public static int DiscreteLinearDistribution(int v, int vMin, int vMax, int nrSegments)
        {
            return _DiscreteLinearDistribution(v, vMin, vMax, nrSegments, false);
        }

        /// <summary>
        /// Same scheme with equal-width segments measured from vMin. Example: vMin 0, vMax 100, 10
        /// segments gives a width of 10, and v = 37 gives 3.7, so the floor result is 30 and the
        /// ceil result is 40.
        /// </summary>
        static int _DiscreteLinearDistribution(int v, int vMin, int vMax, int nrSegments, bool roundUp)
        {
            if(v > vMax)
            {
                return vMax;
            }
            if(v < vMin)
            {
                return vMin;
            }
            v -= vMin;
            var linearFactor = (float)(vMax - vMin)/nrSegments;
            int segmentIndex;
            var scoreCeil = Mathf.CeilToInt(v/linearFactor);
            var scoreFloor = Mathf.FloorToInt(v/linearFactor);
            // For v = 40 the quotient is exactly 4, so ceil is bumped to 5 and the range becomes
            // 40-49 rather than collapsing to one value.
            if(scoreFloor == scoreCeil)
            {
                scoreCeil++;
            }
            if(roundUp)
            {
                segmentIndex = scoreCeil;
            }
            else
            {
                segmentIndex = scoreFloor;
            }
            // Rounding to the nearest integer keeps the bounds whole when the width is fractional.
            // For example, a width of 3.33 gives 3, 7, 10 instead of truncated values.
            return vMin + Mathf.RoundToInt(segmentIndex*linearFactor);
        }

        /// <summary>
        /// Unlike the private helper, v equal to vMax already reports "&gt;=vMax". With the example
        /// above, 37 gives "30-39".
        /// </summary>
        public static string DiscreteLinearDistributionRange(int v, int vMin, int vMax, int nrSegments)
        {
            if(v >= vMax)
            {
                return ">=" + vMax;
            }
            if(v < vMin)
            {
                return "<" + vMin;
            }
            var vMinReal = _DiscreteLinearDistribution(v, vMin, vMax, nrSegments, false);
            var vMaxReal = _DiscreteLinearDistribution(v, vMin, vMax, nrSegments, true) - 1;
            // When rounding makes the upper bound not exceed the lower one, a single number is
            // printed instead of a range.
            if(vMinReal >= vMaxReal)
            {
                return vMinReal.ToString();
            }
            return string.Format("{0}-{1}", vMinReal, vMaxReal);
        }
    }

}
