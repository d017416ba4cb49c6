/*
 * Presents a PS4 backend whose display name repeats its id. DeInitialize succeeds, and every other
 * operation it overrides returns NOT_SUPPORTED.
 */
namespace ZALVETIA.GamersNetwork
{
	using ZALVETIA.Essentials;

	public class GamersNetworkImplementation_PS4 : GamersNetworkImplementationBase
	{
		#region Members

		private const string PS4_IMPLEMENTATION_ID = "PS4";
		public override string ImplementationId => PS4_IMPLEMENTATION_ID;
		public override string DisplayName => PS4_IMPLEMENTATION_ID;

		/// <summary>
		/// Only NativeShowAchievements, flag value 2, is advertised.
		/// </summary>
		public override GamersNetworkImplementationFeatures SupportedFeatures =>
			GamersNetworkImplementationFeatures.NativeShowAchievements;

		#endregion

		#region Methods API
		public override void DeInitialize(Response response)
		{
			// Returns OK rather than NOT_SUPPORTED, so a shutdown request reports success even
			// though Initialize never does.
			response.Result = CallResult.OK;
		}

		/// <summary>
		/// The flag parameter is ignored.
		/// </summary>
		public override void Initialize(bool x, Response_Initialize response)
		{
			response.Result = CallResult.NOT_SUPPORTED;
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

		#endregion
	}
}
