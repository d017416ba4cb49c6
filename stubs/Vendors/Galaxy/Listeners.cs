// Stand-in for the GOG Galaxy SDK's listener base classes (Galaxy.Api). In the SDK's C# binding these
// I* names are abstract classes, each with its own FailureReason enum; the game derives from them.
namespace Galaxy.Api
{
    public abstract class IAuthListener
    {
        public enum FailureReason
        {
            FAILURE_REASON_UNDEFINED,
            FAILURE_REASON_GALAXY_SERVICE_NOT_AVAILABLE,
            FAILURE_REASON_GALAXY_SERVICE_NOT_SIGNED_IN,
            FAILURE_REASON_CONNECTION_FAILURE,
            FAILURE_REASON_NO_LICENSE,
            FAILURE_REASON_INVALID_CREDENTIALS,
            FAILURE_REASON_GALAXY_NOT_INITIALIZED,
            FAILURE_REASON_EXTERNAL_SERVICE_FAILURE
        }

        public abstract void OnAuthSuccess();
        public abstract void OnAuthFailure(FailureReason failureReason);
        public abstract void OnAuthLost();
    }

    /// <summary>
    /// The SDK's global listener registers itself on construction and hears every auth event; this
    /// one registers nowhere, so only a listener passed to SignInGalaxy is called.
    /// </summary>
    public abstract class GlobalAuthListener : IAuthListener
    {
    }

    public abstract class ISpecificUserDataListener
    {
        public abstract void OnSpecificUserDataUpdated(GalaxyID userID);
    }

    public abstract class IUserStatsAndAchievementsRetrieveListener
    {
        public enum FailureReason
        {
            FAILURE_REASON_UNDEFINED,
            FAILURE_REASON_CONNECTION_FAILURE
        }

        public abstract void OnUserStatsAndAchievementsRetrieveSuccess(GalaxyID userID);
        public abstract void OnUserStatsAndAchievementsRetrieveFailure(GalaxyID userID, FailureReason failureReason);
    }

    public abstract class ILeaderboardsRetrieveListener
    {
        public enum FailureReason
        {
            FAILURE_REASON_UNDEFINED,
            FAILURE_REASON_CONNECTION_FAILURE
        }

        public abstract void OnLeaderboardsRetrieveSuccess();
        public abstract void OnLeaderboardsRetrieveFailure(FailureReason failureReason);
    }
}
