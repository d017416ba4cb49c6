/*
 * Declares the Google Play Games Services backend with its id, display name and feature flags.
 * Every operation it overrides, from Initialize to ReportLeaderboardScore, answers NOT_SUPPORTED
 * without calling any service.
 */
namespace ZALVETIA.GamersNetwork
{
	using System;
	using ZALVETIA.Essentials;
	using UnityEngine;

	public class GamersNetworkImplementation_PGSAndroid : GamersNetworkImplementationBase
	{
		#region Members

		private const string PGS_IMPLEMENTATION_ID = "GPGS";
		private const string DISPLAY_NAME = "Google Play Games Services";

		private const string autostartSettingRegistryKey = "GN_GPGS_AUTOSTART";

		/// <summary>
		/// Additional data for an achievement we need to keep track of.
		/// </summary>
		private struct AdditionalAchievementData
		{
			#region enums

			public enum AchievementType
			{
				standard,
				incremental
			}
			#endregion

			#region props

			/// <summary>
			/// Only the constructor sets this to true, so a default-initialized struct has Valid
			/// false and can stand for absent data.
			/// </summary>
			public bool Valid { get; }
			public AchievementType Type { get; }
			public int Steps { get; }
			/// <summary>
			/// Unlike the other properties, this one can be changed after construction by code in
			/// the same assembly.
			/// </summary>
			public int ReportedSteps { get; internal set; }
			#endregion

			/// <summary>
			/// Example: new AdditionalAchievementData(AchievementType.incremental, 10, 3) describes
			/// a 10-step achievement with 3 steps already reported.
			/// </summary>
			public AdditionalAchievementData(AchievementType type, int numSteps, int curReportedSteps)
			{
				Valid = true;
				Type = type;
				Steps = numSteps;
				ReportedSteps = curReportedSteps;
			}
		}

		private int loadTries;
		private Response_Initialize response_Initialize;
		[SerializeField] private bool trySilentLogin = true;
		[SerializeField] private bool initializeOnFirstStart = true;
		public override string ImplementationId => PGS_IMPLEMENTATION_ID;
		public override string DisplayName => DISPLAY_NAME;
		/// <summary>
		/// Fixed at false; no state is consulted.
		/// </summary>
		public bool PlayerAuthenticated => false;

		/// <summary>
		/// The combined flags give 2 | 4 | 8 | 16 = 30. ResetAchievements (1) is not among them.
		/// </summary>
		public override GamersNetworkImplementationFeatures SupportedFeatures =>
			GamersNetworkImplementationFeatures.NativeShowAchievements |
			GamersNetworkImplementationFeatures.NativeShowLeaderboards |
			GamersNetworkImplementationFeatures.UserInformation |
			GamersNetworkImplementationFeatures.Logout;

		private enum AutostartState
		{
			/// <summary>
			/// Undefined is 0, so a default AutostartState value is Undefined.
			/// </summary>
			Undefined = 0,
			Start,
			DontStart
		}
		#endregion

		#region implemented abstract members of GamersNetworkImplementationBase

		public override void Initialize(bool userAction, Response_Initialize response)
		{
			// userAction is ignored; the result is NOT_SUPPORTED whether or not the player asked
			// for it.
			response.Result = CallResult.NOT_SUPPORTED;
		}

		public override void DeInitialize(Response response)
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
