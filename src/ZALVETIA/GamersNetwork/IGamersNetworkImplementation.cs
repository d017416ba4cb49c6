namespace ZALVETIA.GamersNetwork
{
	using System;
	using System.Diagnostics.CodeAnalysis;
	using ZALVETIA.Essentials;
	using ZALVETIA.Essentials.Reportable;
	using ZALVETIA.UserHandling;
	using UnityEngine;

	/// <summary>
	/// Interface which needs to be implemented by an actual implementation.
	/// </summary>
	/// <seealso cref="CS.GamersNetwork.GamersNetworkImplementationBase"/>
	public interface IGamersNetworkImplementation : IBackendReporter
	{
		/// <summary>
		/// Used as a stable key for the network; DisplayName is the user-facing text.
		/// </summary>
		string ImplementationId { get; }
		string DisplayName { get; }
		User User { get; }
		/// <summary>
		/// Callers should check these flags before offering a feature; methods may still be called
		/// and answer NOT_SUPPORTED.
		/// </summary>
		GamersNetworkImplementationFeatures SupportedFeatures { get; }
		void Initialize(bool userAction, Response_Initialize response);
		void DeInitialize(Response response);
		void LoadAchievements(Response_Achievements response);
		void ReportAchievement(string remoteAchievementId, float progress, Response response);
		void ResetAchievements(Response response);
		void ShowAchievements(Response response);
		void ShowLeaderboard(string remoteLeaderboardId, Response response);
		void ReportLeaderboardScore(string remoteLeaderboardId, long score, Response response);
	}

	/// <summary>
	/// Specifies what a type of IGamersNetworkImplementation is capable of doing.
	/// </summary>
	[Flags]
	public enum GamersNetworkImplementationFeatures
	{
		/// <summary>
		/// All bits set (-1), so it includes any flag, present or future.
		/// </summary>
		Everything = -1,
		None = 0,
		/// <summary>
		/// Powers of two so features combine with bitwise OR, e.g. 2 | 4 = 6 for both native views.
		/// </summary>
		ResetAchievements = 1,
		NativeShowAchievements = 2,
		NativeShowLeaderboards = 4,
		UserInformation = 8,
		Logout = 16
	}
}
