/*
 * Adapters that turn Galaxy SDK listener callbacks into an outcome on a Response object supplied
 * by the caller. Each listener holds one Response from its constructor. When the SDK reports how
 * an authentication, user-data, stats-and-achievements or leaderboards request ended, the listener
 * sets that Response's Result to SUCCESS or FAILED. Failures that come with a reason are also
 * logged. The caller keeps its own reference to the Response and reads Result once the callback
 * has run.
 */
using UnityEngine;
using Galaxy.Api;
using ZALVETIA.Essentials;

public class GOG_AuthenticationListener : GlobalAuthListener
{
    /// <summary>
    /// The caller creates and keeps this Response; the listener only ever writes its Result.
    /// </summary>
    private readonly Response authenticationResponse;

    public GOG_AuthenticationListener(Response authenticationResponse)
    {
        this.authenticationResponse = authenticationResponse;
    }

    public override void OnAuthFailure(IAuthListener.FailureReason failureReason)
    {
        CSDebug.LogError($"OnAuthFailure: {failureReason}");
        // Logging the reason first keeps the cause visible, since the caller only sees FAILED.
        authenticationResponse.Result = CallResult.FAILED;
    }

    /// <summary>
    /// Losing the session after a successful login overwrites an earlier SUCCESS with FAILED, and
    /// unlike OnAuthFailure nothing is logged.
    /// </summary>
    public override void OnAuthLost()
    {
        authenticationResponse.Result = CallResult.FAILED;
    }

    public override void OnAuthSuccess()
    {
        authenticationResponse.Result = CallResult.SUCCESS;
    }
}

public class GOG_UserDataListener : ISpecificUserDataListener
{
    private readonly Response userDataResponse;

    public GOG_UserDataListener(Response userDataResponse)
    {
        this.userDataResponse = userDataResponse;
    }

    /// <summary>
    /// Any update counts as success, and no callback here sets FAILED, so if the data never arrives
    /// Result keeps whatever value it had before.
    /// </summary>
    public override void OnSpecificUserDataUpdated(GalaxyID userID)
    {
        userDataResponse.Result = CallResult.SUCCESS;
    }
}

public class GOG_StatsRetrieveListener : IUserStatsAndAchievementsRetrieveListener
{
    private readonly Response retrieveResponse;

    public GOG_StatsRetrieveListener(Response retrieveResponse)
    {
        this.retrieveResponse = retrieveResponse;
    }

    public override void OnUserStatsAndAchievementsRetrieveFailure(GalaxyID userID, IUserStatsAndAchievementsRetrieveListener.FailureReason failureReason)
    {
        CSDebug.LogError($"OnUserStatsAndAchievementsRetrieveFailure: {failureReason}");
        // The reason is logged only here; the Response just records FAILED.
        retrieveResponse.Result = CallResult.FAILED;
    }

    public override void OnUserStatsAndAchievementsRetrieveSuccess(GalaxyID userID)
    {
        retrieveResponse.Result = CallResult.SUCCESS;
    }
}

public class GOG_LeaderboardsRetrieveListener : ILeaderboardsRetrieveListener
{
    private readonly Response retrieveResponse;

    public GOG_LeaderboardsRetrieveListener(Response retrieveResponse)
    {
        this.retrieveResponse = retrieveResponse;
    }

    public override void OnLeaderboardsRetrieveFailure(ILeaderboardsRetrieveListener.FailureReason failureReason)
    {
        CSDebug.LogError($"OnLeaderboardsRetrieveFailure: {failureReason}");
        // As with the other listeners, the caller sees only FAILED, so the reason is kept in the
        // log.
        retrieveResponse.Result = CallResult.FAILED;
    }

    public override void OnLeaderboardsRetrieveSuccess()
    {
        retrieveResponse.Result = CallResult.SUCCESS;
    }
}
