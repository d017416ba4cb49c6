/*
 * Keeps a string payload for one named stat event and sends it to the GDK backend only when it
 * differs from the last value that backend accepted. Setting Payload to a new value calls
 * SetChanged. Report checks the backend type, skips unchanged data and blocks overlapping reports
 * through IsReporting. It then sends a snapshot through ReportCustomPayload and, on OK, stores
 * that snapshot as RemotePayload. Reset waits for any running report before clearing both values.
 */
using System;
using System.Threading.Tasks;

using ZALVETIA.Essentials;
using ZALVETIA.Essentials.Reportable;
using UnityEngine;

namespace ZALVETIA.GamersNetwork.GDK
{
	[Serializable]
	public class GDKStat : DependencyObject, IBackendReportable<IGamersNetworkImplementation>
	{
		public bool IsReporting { get; private set; }

		[SerializeField] private string _statEventName;

		private string _payload;
		public string Payload
		{
			get => _payload;
			set
			{
				// Assigning the current value returns here, so no change notification is raised.
				if (value == _payload) return;

				_payload = value;
				SetChanged();
			}
		}

		/// <summary>
		/// Holds the last payload the backend accepted; it starts null, so a null Payload is
		/// skipped as unchanged.
		/// </summary>
		private string RemotePayload { get; set; }

		public async void Report(IGamersNetworkImplementation implementation, Response_Report response)
		{
			var m = implementation as GamersNetworkImplementation_GDK;
			if (m == null)
			{
				UnityEngine.Debug.LogError($"[GDKStat] GDKStats can only be used in combination with GamersNetworkImplementation_GDK");
				response.CanRetry = false;
				response.Result = CallResult.ERROR_INTERNAL;
				return;
			}

			if (Payload == RemotePayload)
			{
				if (SingletonSystem<GamersNetwork>.DebugLog) UnityEngine.Debug.Log($"[GDKStat] Skipped reporting Stat because Payload == RemotePayload!");
				// Nothing to do, exit early.
				response.Result = CallResult.OK;
				return;
			}

			// Exit early if reporting already in progress
			if (IsReporting)
			{
				UnityEngine.Debug.LogError($"[GDKStat] Trying to report Stat which already gets reported!");
				response.Result = CallResult.ERROR_INTERNAL;
				response.CanRetry = false;
				return;
			}
			IsReporting = true;

			var reportResponse = new Response();
			// The snapshot is taken before the await. If Payload changes while the call runs,
			// RemotePayload gets the sent value, so the newer Payload still differs and the next
			// Report sends it.
			var reportingValue = Payload;
			if (SingletonSystem<GamersNetwork>.DebugLog) UnityEngine.Debug.Log($"[GDKStat] Reporting Stat.");
			m.ReportCustomPayload(_statEventName, reportingValue, reportResponse);

			await reportResponse;

			// Only an OK result is treated as delivered and updates RemotePayload.
			if (reportResponse.Result != CallResult.OK)
			{
				// A failed send is marked retryable, while a wrong backend type or an overlapping
				// report sets CanRetry to false.
				response.CanRetry = true;
				response.Result = CallResult.ERROR_INTERNAL;
			}
			else
			{
				// Payload successfully reported!
				RemotePayload = reportingValue;
				response.Result = CallResult.OK;
			}

			IsReporting = false;
		}

		public async void Reset()
		{
			// Wait until reporting is done this we don't have outdated callbacks afterwards
			while (IsReporting) await Task.Yield();

			// The backing field is written directly, so the setter raises no notification of its
			// own and the single SetChanged below covers both values.
			_payload = null;
			RemotePayload = null;

			SetChanged();
		}
	}
}
