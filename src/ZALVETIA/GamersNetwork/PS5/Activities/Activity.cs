/*
 * Tracks a PS5 activity's local state and outcome against the pair the backend last accepted;
 * changing either through its setter calls SetChanged. Report requires the PS5 backend, skips when
 * both values match the remote pair and refuses overlapping runs through IsReporting. It then maps
 * Started to StartActivity, Ended to EndActivity with the outcome, and Abandoned to an immediate
 * OK without a call. After the await, any result except ERROR_SERVER records the sent pair as
 * remote. Reset waits for a running report, then sets local and remote to their defaults.
 */
using System;
using System.Threading.Tasks;

using ZALVETIA.Essentials;
using ZALVETIA.Essentials.Reportable;
using UnityEngine;

namespace ZALVETIA.GamersNetwork.PS5.Activities
{
	[Serializable]
	public class Activity : DependencyObject, IBackendReportable<IGamersNetworkImplementation>
	{
		/// <summary>
		/// NotStarted is 0, so a new object starts in that state, matching the initial RemoteState.
		/// </summary>
		public enum ActivityState
		{
			NotStarted,
			Started,
			Ended,
			Abandoned
		}

		public bool IsReporting { get; private set; }

		[SerializeField] private string _activityId;

		private ActivityState _state;

		public ActivityState State
		{
			get => _state;
			set
			{
				if (value == _state) return;

				_state = value;
				SetChanged();
			}
		}

		private GamersNetworkImplementation_PS5.ActivityOutcome _outcome;
		public GamersNetworkImplementation_PS5.ActivityOutcome Outcome
		{
			get => _outcome;
			set
			{
				if (value == _outcome) return;

				_outcome = value;
				SetChanged();
			}
		}

		/// <summary>
		/// These hold the last state and outcome the backend accepted. Both start at their 0
		/// defaults, NotStarted and COMPLETED.
		/// </summary>
		private ActivityState RemoteState { get; set; }
		private GamersNetworkImplementation_PS5.ActivityOutcome RemoteOutcome { get; set; }

		public async void Report(IGamersNetworkImplementation implementation, Response_Report response)
		{
			var m = implementation as GamersNetworkImplementation_PS5;
			if (m == null)
			{
				UnityEngine.Debug.LogError($"[Activity] Activity can only be used in combination with GamersNetworkImplementation_PS5");
				response.CanRetry = false;
				response.Result = CallResult.ERROR_INTERNAL;
				return;
			}

			// Example: a fresh object has NotStarted and COMPLETED on both sides, so Report
			// returns OK here and never reaches the default case below.
			if (State == RemoteState && Outcome == RemoteOutcome)
			{
				if (SingletonSystem<GamersNetwork>.DebugLog) UnityEngine.Debug.Log($"[Activity] Skipped reporting Activity because State == RemoteState && Outcome == RemoteOutcome!");
				// Nothing to do, exit early.
				response.Result = CallResult.OK;
				return;
			}

			// Exit early if reporting already in progress
			if (IsReporting)
			{
				UnityEngine.Debug.LogError($"[Activity] Trying to report Activity which already gets reported!");
				response.Result = CallResult.ERROR_INTERNAL;
				response.CanRetry = false;
				return;
			}
			IsReporting = true;

			var reportResponse = new Response();
			// The snapshots are taken before the await. If State or Outcome change during the
			// call, the remote copies get what was sent and the newer values stay pending for the
			// next Report.
			var reportingState = State;
			var reportingOutcome = Outcome;
			switch (State)
			{
				case ActivityState.Started:
					if (SingletonSystem<GamersNetwork>.DebugLog) UnityEngine.Debug.Log($"[Activity] Reporting Activity start {StringHelper.Quoted(_activityId)}.");
					m.StartActivity(_activityId, reportResponse);
					break;
				case ActivityState.Ended:
					if (SingletonSystem<GamersNetwork>.DebugLog) UnityEngine.Debug.Log($"[Activity] Reporting Activity end {StringHelper.Quoted(_activityId)}.");
					m.EndActivity(_activityId, reportingOutcome, reportResponse);
					break;
				// Nothing is sent; OK completes the await at once, so Abandoned is
				// recorded as remote state.
				case ActivityState.Abandoned:
					if (SingletonSystem<GamersNetwork>.DebugLog) UnityEngine.Debug.Log($"[Activity] Reporting Activity abandoned {StringHelper.Quoted(_activityId)}. (NOT IMPLEMENTED)");
					reportResponse.Result = CallResult.OK;
					break;
				// NotStarted lands here; IsReporting is cleared on this path, so later reports of
				// this object can still run.
				default:
					UnityEngine.Debug.LogError($"[Activity] Reporting Activity with State {StringHelper.Quoted(State)} not allowed!");
					response.CanRetry = false;
					response.Result = CallResult.ERROR_INTERNAL;
					IsReporting = false;
					return;
			}

			await reportResponse;

			// Only ERROR_SERVER counts as failure. Any other result, NOT_SUPPORTED included,
			// stores the snapshot as remote, so that state is not sent again.
			if (reportResponse.Result == CallResult.ERROR_SERVER)
			{
				response.CanRetry = true;
				response.Result = CallResult.ERROR_INTERNAL;
			}
			else
			{
				// Activity successfully reported!
				RemoteState = reportingState;
				RemoteOutcome = reportingOutcome;
				response.Result = CallResult.OK;
			}

			IsReporting = false;
		}

		public async void Reset()
		{
			// Wait until reporting is done this we don't have outdated callbacks afterwards
			while (IsReporting) await Task.Yield();

			// The backing fields are written directly, so the setters raise no separate
			// notifications; the single SetChanged follows. Local and remote end up equal, so the
			// next Report skips until State or Outcome changes.
			_outcome = GamersNetworkImplementation_PS5.ActivityOutcome.COMPLETED;
			_state = ActivityState.NotStarted;

			RemoteState = ActivityState.NotStarted;
			RemoteOutcome = GamersNetworkImplementation_PS5.ActivityOutcome.COMPLETED;

			SetChanged();
		}
	}
}
