// Stand-in for the GOG Galaxy SDK's C# API (Galaxy.Api): a local platform with one user. Init starts it,
// SignInGalaxy signs in the one local user, and achievements and leaderboard scores are kept for the run.
// As in the SDK, listener callbacks are delivered from inside ProcessData, which the game calls every frame,
// and calls made before Init (or, for user data and stats, before sign-in) throw GalaxyInstance.Error.
using System;
using System.Collections.Generic;

namespace Galaxy.Api
{
    public class InitParams
    {
        public readonly string clientID;
        public readonly string clientSecret;

        public InitParams(string clientID, string clientSecret)
        {
            this.clientID = clientID;
            this.clientSecret = clientSecret;
        }
    }

    public static class GalaxyInstance
    {
        public class Error : Exception
        {
            public Error(string message) : base(message) { }
        }

        static bool _initialized;
        static readonly Queue<Action> _callbacks = new Queue<Action>();
        static readonly IUser _user = new IUser();
        static readonly IStats _stats = new IStats();

        public static void Init(InitParams initParams)
        {
            if (_initialized)
            {
                throw new Error("Galaxy Peer already initialized");
            }
            _initialized = true;
        }

        /// <summary>Delivers the callbacks of the requests made since the last call.</summary>
        public static void ProcessData()
        {
            RequireInit();
            int count = _callbacks.Count;
            for (int i = 0; i < count; i++)
            {
                _callbacks.Dequeue()();
            }
        }

        /// <summary>Signs the user out and drops undelivered callbacks; achievements and scores stay for the run.</summary>
        public static void Shutdown(bool unloadModule)
        {
            _initialized = false;
            _user.signedIn = false;
            _callbacks.Clear();
        }

        public static IUser User()
        {
            RequireInit();
            return _user;
        }

        public static IStats Stats()
        {
            RequireInit();
            return _stats;
        }

        internal static void Post(Action callback)
        {
            _callbacks.Enqueue(callback);
        }

        internal static void RequireInit()
        {
            if (!_initialized)
            {
                throw new Error("Galaxy Peer not initialized");
            }
        }

        internal static void RequireSignedIn()
        {
            RequireInit();
            if (!_user.signedIn)
            {
                throw new GalaxyInstance.Error("Unauthorized access: user not signed in");
            }
        }
    }

    public class GalaxyID
    {
        readonly ulong _realID;

        public GalaxyID(ulong realID)
        {
            _realID = realID;
        }

        public ulong GetRealID() => _realID;

        public override string ToString() => _realID.ToString();
    }

    public class IUser
    {
        internal bool signedIn;
        readonly GalaxyID _localUser = new GalaxyID(1);

        public void SignInGalaxy(bool requireOnline, IAuthListener listener)
        {
            GalaxyInstance.RequireInit();
            signedIn = true;
            GalaxyInstance.Post(() => listener?.OnAuthSuccess());
        }

        public bool IsLoggedOn() => signedIn;

        public GalaxyID GetGalaxyID()
        {
            GalaxyInstance.RequireSignedIn();
            return _localUser;
        }

        public void RequestUserData(GalaxyID userID, ISpecificUserDataListener listener)
        {
            GalaxyInstance.RequireSignedIn();
            GalaxyInstance.Post(() => listener?.OnSpecificUserDataUpdated(userID));
        }

        public void SignOut()
        {
            signedIn = false;
        }
    }

    public class IStats
    {
        readonly Dictionary<string, uint> _unlockTimes = new Dictionary<string, uint>();
        readonly Dictionary<string, int> _scores = new Dictionary<string, int>();
        bool _leaderboardsRetrieved;

        public void RequestLeaderboards(ILeaderboardsRetrieveListener listener)
        {
            GalaxyInstance.RequireSignedIn();
            _leaderboardsRetrieved = true;
            GalaxyInstance.Post(() => listener?.OnLeaderboardsRetrieveSuccess());
        }

        public void RequestUserStatsAndAchievements(GalaxyID userID, IUserStatsAndAchievementsRetrieveListener listener)
        {
            GalaxyInstance.RequireSignedIn();
            GalaxyInstance.Post(() => listener?.OnUserStatsAndAchievementsRetrieveSuccess(userID));
        }

        /// <summary>unlockTime is in seconds since 1970 (0 while locked).</summary>
        public void GetAchievement(string name, ref bool unlocked, ref uint unlockTime)
        {
            GalaxyInstance.RequireSignedIn();
            unlocked = _unlockTimes.TryGetValue(name, out unlockTime);
        }

        public void SetAchievement(string name)
        {
            GalaxyInstance.RequireSignedIn();
            if (!_unlockTimes.ContainsKey(name))
            {
                _unlockTimes[name] = (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            }
        }

        public void StoreStatsAndAchievements()
        {
            GalaxyInstance.RequireSignedIn();
        }

        /// <summary>Needs the leaderboard definitions (RequestLeaderboards); a lower score than the user's best is not kept.</summary>
        public void SetLeaderboardScore(string name, int score)
        {
            GalaxyInstance.RequireSignedIn();
            if (!_leaderboardsRetrieved)
            {
                throw new GalaxyInstance.Error("Leaderboards not retrieved");
            }
            if (!_scores.TryGetValue(name, out int best) || score > best)
            {
                _scores[name] = score;
            }
        }
    }
}
