/*
 * Advances a Timeline PlayableDirector in fixed steps driven by ConsistentServicesStepper, not by
 * Unity's own clock, and fires the timeline's signal markers itself. AwakeEx resolves the
 * services, switches the director to manual updates and collects the markers of root tracks named
 * "Signal Track". OnServiceChanged registers the object with the stepper only while the selected
 * construction spot is this object's own spot. The stepper first calls InitializeSimulation to
 * start playback and set the lock binding to true. It then calls BeforePhysics2D on each step to
 * move time forward by Time.fixedDeltaTime. Stopping the director, either directly or through a
 * stepper Paused or Stopped state, clears the per-run state and sets the lock back to false.
 */
using ZALVETIA.Essentials;
using ZALVETIA.GameSDK;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace TelroDex
{
	/// <summary>
	/// Alternative class to the NBericksConsistentMotionUpdater, this service simulates the animations from a timeline
	/// </summary>
	[RequireComponent(typeof(PlayableDirector))]
	[RequireComponent(typeof(SignalReceiver))]
	public class ConsistentPlayableDirectorUpdater : InitializationBehaviour, IConsistentService
	{
		[SerializeField]
		private string selectedConstructionSpotBindingName = "SelectedConstructionSpot";
		[Injected]
		private IBinding<ConstructionSpot> selectedConstructionSpotBinding = null;

		[Injected]
		private ConstructionSpot constructionSpot = null;

		[SerializeField]
		private string consistentPlayableDirectorLockBindingName = "PlayableSimulationLock";

		/// <summary>
		/// Set to true when playback starts and to false in OnStopped or ReleaseSimulationLock.
		/// </summary>
		[Injected]
		private RootBinding<bool> consistentPlayableDirectorLockBinding = null;
		private readonly ResettingPlayableDirector resettingPlayableDirector = new ResettingPlayableDirector();
		private PlayableDirector playableDirector;
		private SignalReceiver signalReceiver;
		/// <summary>
		/// Markers are filled once in AwakeEx; emittedSignals holds those already fired in the
		/// current run, so each fires at most once until OnStopped clears the list and a replay can
		/// fire them again.
		/// </summary>
		private List<IMarker> signals = new List<IMarker>();
		private List<IMarker> emittedSignals = new List<IMarker>();
		private bool isPlaying = false;
		/// <summary>
		/// While true, UpdateBeforePhysics does nothing; OnStopped resets it to false.
		/// </summary>
		private bool hold = false;

		public int Order { get { return 22; } } //<! self set


		protected override IEnumerable AwakeEx()
		{
			yield return WaitAll(
				base.AwakeEx(),
				GetService(out constructionSpot),
				GetService(out consistentPlayableDirectorLockBinding, consistentPlayableDirectorLockBindingName),
				GetService(out selectedConstructionSpotBinding, selectedConstructionSpotBindingName, false, true, true)
			);

			playableDirector = GetComponent<PlayableDirector>();
			signalReceiver = GetComponent<SignalReceiver>();
			// In Manual mode the director does not advance by itself, so time moves only in
			// UpdateBeforePhysics.
			playableDirector.timeUpdateMode = DirectorUpdateMode.Manual;
			playableDirector.played += OnPlayed;
			playableDirector.paused += OnPaused;
			playableDirector.stopped += OnStopped;

			// The cast expects the playable asset to be a TimelineAsset, and only root tracks
			// named exactly "Signal Track" contribute markers.
			foreach (var track in ((TimelineAsset)playableDirector.playableAsset).GetRootTracks())
			{
				if (track.name == "Signal Track")
				{
					signals.AddRange(track.GetMarkers());
				}
			}
		}

		protected override void OnDestroyEx()
		{
			base.OnDestroyEx();
			// Guards the unsubscribe for the case where the object is destroyed before AwakeEx got
			// the director.
			if (playableDirector != null)
			{
				playableDirector.played -= OnPlayed;
				playableDirector.paused -= OnPaused;
				playableDirector.stopped -= OnStopped;
			}
		}

		protected override void OnEnableEx()
		{
			base.OnEnableEx();
			SingletonInitializationBehaviour<ConsistentServicesStepper>.instance.SimulationStateChanged += Instance_SimulationStateChanged;
		}
		protected override void OnDisableEx()
		{
			base.OnDisableEx();

			ConsistentServicesStepper.UnRegisterConsistentService(this);

			// Unsubscribes only if the stepper singleton still exists.
			if (SingletonInitializationBehaviour<ConsistentServicesStepper>.DoesSingletonInstanceExist(false))
			{
				SingletonInitializationBehaviour<ConsistentServicesStepper>.instance.SimulationStateChanged -= Instance_SimulationStateChanged;
			}
		}

		private void Instance_SimulationStateChanged(ConsistentServicesStepper.SimulationState state)
		{
			if (state == ConsistentServicesStepper.SimulationState.Paused || state == ConsistentServicesStepper.SimulationState.Stopped)
			{
				// Stopping raises the director's stopped event, so OnStopped resets the run state
				// and releases the lock.
				playableDirector.Stop();
			}
		}

		protected override void OnServiceChanged()
		{
			// Register
			base.OnServiceChanged();

			// Example: if another spot is selected, or none is bound, the service is unregistered
			// and receives no stepper callbacks.
			if (selectedConstructionSpotBinding.IsBound && selectedConstructionSpotBinding.Data == constructionSpot)
			{
				ConsistentServicesStepper.RegisterConsistentService(this);
			}
			else
			{
				ConsistentServicesStepper.UnRegisterConsistentService(this);
			}
		}

		private void StartPlayable()
		{
			resettingPlayableDirector.Play(playableDirector, playableDirector.playableAsset, true);
			consistentPlayableDirectorLockBinding.SetImmediate(true);
		}

		private void OnPlayed(PlayableDirector a)
		{
			isPlaying = true;
		}
		private void OnPaused(PlayableDirector a)
		{
			isPlaying = false;
		}
		private void OnStopped(PlayableDirector a)
		{
			isPlaying = false;
			hold = false;
			emittedSignals.Clear();

			consistentPlayableDirectorLockBinding.SetImmediate(false);
		}

		public void ReleaseSimulationLock()
		{
			// Back to animator
			consistentPlayableDirectorLockBinding.SetImmediate(false);
		}

		private void UpdateBeforePhysics()
		{
			if (!isPlaying || hold)
			{
				return;
			}

			// The time is clamped to the duration; with duration 2.0, time 1.99 and fixedDeltaTime
			// 0.02, the new time is 2.0, not 2.01, and Evaluate then applies the timeline at that
			// time.
			playableDirector.time = Math.Min(playableDirector.duration, playableDirector.time + Time.fixedDeltaTime);
			playableDirector.Evaluate();

			// A marker fires on the first step whose time reaches or passes it, so every marker
			// crossed in one large step fires in that step, in list order; for example, a marker
			// at 0.5 fires on the step from 0.48 to 0.50.
			foreach (var signal in signals)
			{
				if ((signal.time <= playableDirector.time) && (emittedSignals.Contains(signal) == false))
				{
					emittedSignals.Add(signal);
					var emitter = signal as SignalEmitter;
					// This assumes each marker is a SignalEmitter. Any other marker type makes
					// emitter null here.
					UnityEvent reaction = signalReceiver.GetReaction(emitter.asset);
					if (reaction != null)
					{
						reaction.Invoke();
					}
				}
			}
		}

		#region IConsistentService implementation

		public System.Action InitializeSimulation
		{
			get
			{
				return StartPlayable;
			}
		}

		public System.Action BeforePhysics2D
		{
			get
			{
				return UpdateBeforePhysics;
			}
		}

		/// <summary>
		/// Returns null, so this service adds no per-update callback beyond BeforePhysics2D.
		/// </summary>
		public System.Action UpdateConsistent
		{
			get
			{
				return null;
			}
		}
		#endregion
	}
}
