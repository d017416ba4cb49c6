/*
 * Presents a PS5 backend that advertises achievement and leaderboard display. DeInitialize returns
 * OK and the other overridden operations return NOT_SUPPORTED. It also exposes the activity calls
 * used by Activity.Report; their bodies are empty and leave the passed response as it was.
 */
namespace ZALVETIA.GamersNetwork
{
	using ZALVETIA.Essentials;
	using ZALVETIA.GamersNetwork.PS5.Activities;
	using UnityEngine;

	public class GamersNetworkImplementation_PS5 : GamersNetworkImplementationBase
	{
		#region Members

		private const string PS5_IMPLEMENTATION_ID = "PS5";
		public override string ImplementationId => PS5_IMPLEMENTATION_ID;
		public override string DisplayName => PS5_IMPLEMENTATION_ID;

		/// <summary>
		/// Flags 2 | 4 give 6.
		/// </summary>
		public override GamersNetworkImplementationFeatures SupportedFeatures =>
			GamersNetworkImplementationFeatures.NativeShowAchievements |
			GamersNetworkImplementationFeatures.NativeShowLeaderboards;

		#endregion

		#region Methods API

		public override void Initialize(bool x, Response_Initialize response)
		{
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

		/// <summary>
		/// No result is written to the response here, unlike the overridden methods above.
		/// </summary>
		public void StartActivity(string activityId, Response response)
		{
		}

		public void EndActivity(string activityId, ActivityOutcome outcome, Response response)
		{
		}

		public void ResetActivities(Response response)
		{
		}

		#endregion

		#region enums

		/// <summary>
		/// COMPLETED is 0, the default value, which Activity.Reset also restores.
		/// </summary>
		public enum ActivityOutcome
		{
			COMPLETED = 0,
			ABANDONED,
			FAILED
		}
		#endregion
	}
}
