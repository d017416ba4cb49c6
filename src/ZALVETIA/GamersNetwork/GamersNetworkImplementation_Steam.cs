/*
 * Presents a Steam backend whose id doubles as its display name. It advertises flags 1 | 2 | 4 | 8
 * = 15, answers OK to DeInitialize and NOT_SUPPORTED to the other overridden calls.
 */
using ZALVETIA.Essentials;
using ZALVETIA.UserHandling;

namespace ZALVETIA.GamersNetwork
{
	/// <summary>
	/// The interface is listed beside the base class; interface members not overridden here, such
	/// as User or ShowAchievements, come from GamersNetworkImplementationBase.
	/// </summary>
	public class GamersNetworkImplementation_Steam : GamersNetworkImplementationBase, IGamersNetworkImplementation
	{
		private const string STEAM_IMPLEMENTATION_ID = "Steam";
		public override string ImplementationId => STEAM_IMPLEMENTATION_ID;
		public override string DisplayName => STEAM_IMPLEMENTATION_ID;
		public override GamersNetworkImplementationFeatures SupportedFeatures => GamersNetworkImplementationFeatures.ResetAchievements | GamersNetworkImplementationFeatures.NativeShowAchievements | GamersNetworkImplementationFeatures.NativeShowLeaderboards | GamersNetworkImplementationFeatures.UserInformation;

		public override void Initialize(bool userAction, Response_Initialize response)
		{
			// Initialization is NOT_SUPPORTED regardless of userAction, yet the advertised feature
			// flags are still returned.
			response.Result = CallResult.NOT_SUPPORTED;
		}

		public override void DeInitialize(Response response)
		{
			response.Result = CallResult.OK;
		}

		public override void LoadAchievements(Response_Achievements response)
		{
			response.Result = CallResult.NOT_SUPPORTED;
		}

		public override void ReportAchievement(string remoteAchievementId, float progress, Response response)
		{
			response.Result = CallResult.NOT_SUPPORTED;
		}

		public override void ReportLeaderboardScore(string remoteLeaderboardId, long score, Response response)
		{
			response.Result = CallResult.NOT_SUPPORTED;
		}
	}
}
