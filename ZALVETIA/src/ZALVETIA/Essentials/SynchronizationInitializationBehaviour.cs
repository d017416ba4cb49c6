/*
 * Two bases for behaviours that run a synchronization step after initialization and report
 * progress as a SyncState. The coroutine version stores a start request made before initialization
 * and replays it afterwards, then runs the subclass's Sync inside a wrapper coroutine on this or a
 * given behaviour, which polls it and sets Done or Error; interrupting resets to Unknown and
 * aborting sets Error. The Task version waits for initialization, runs Sync with a cancellation
 * token and sets Done or Error unless cancelled, while Finished awaits the running task. Both
 * setters raise SetChanged and StateChanged only on an actual change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Essentials.Coroutines.CustomCoroutines;
using UnityEngine;
using UnityEngine.Assertions;

namespace ZALVETIA.Essentials
{
	public abstract class SyncInitializationBehaviour : InitializationBehaviour, ISync
	{
		public struct SyncContainer
		{
			public SyncMode mode;
			public InitializationBehaviour behaviour;

			public SyncContainer(SyncMode mode, InitializationBehaviour behaviour)
			{
				this.mode = mode;
				this.behaviour = behaviour;
			}
		}
		
		private CoroutineEx internalWaitForSyncCoroutine;
		private CoroutineEx syncCoroutine;
		
		private SyncState state;

		/// <summary>
		/// Holds a request made before initialization; each start clears it, so the last such
		/// request wins.
		/// </summary>
		private SyncContainer? syncOnInitialized = null;
		
		public SyncState SyncState
		{
			get { return state; }
			private set
			{
				if (value == state)
				{
					return;
				}
				
				state = value;
				SetChanged();
				StateChanged?.Invoke(state);
			}
		}

		public event Action<SyncState> StateChanged;

		private void StartOnInitialized(IYield behaviour)
		{
			if (syncOnInitialized != null)
			{
				StartSyncronization(syncOnInitialized.Value);
			}
		}
		
		public void StartSyncronization(SyncMode mode = SyncMode.Auto, InitializationBehaviour behaviour = null)
		{
			StartSyncronization(new SyncContainer(mode, behaviour));
		}
			
		public void StartSyncronization(SyncContainer container)
		{
			syncOnInitialized = null;
			if (!this.IsInitialized())
			{
				syncOnInitialized = container;
				// Repeated calls before initialization register more callbacks, but the first to
				// run clears syncOnInitialized, so the later ones do nothing.
				this.WhenInitialized(StartOnInitialized);
				return;
			}
			
			// A second start while a sync is running only logs and leaves the current run alone.
			if (SyncState == SyncState.Sync)
			{
				Debug.Log("Already syncing!", this);
				return;
			}
				
			SyncState = SyncState.Sync;

			// With a behaviour given, both coroutines run on that behaviour instead of this one.
			if (container.behaviour == null)
			{
				StartCoroutine(_Synchronize(container), out internalWaitForSyncCoroutine);
			}
			else
			{
				container.behaviour.StartCoroutine(_Synchronize(container), out internalWaitForSyncCoroutine);
			}
		}

		private IEnumerable _Synchronize(SyncContainer container)
		{
			if (container.behaviour == null)
			{
				StartCoroutine(Sync(container.mode), out syncCoroutine);
			}
			else
			{
				container.behaviour.StartCoroutine(Sync(container.mode), out syncCoroutine);
			}
			
			// Polls once per frame until the inner coroutine leaves the Yielding state.
			while (syncCoroutine.State == YieldState.Yielding)
			{
				yield return null;
			}
			
			if (syncCoroutine.State == YieldState.Error)
			{
				SyncState = SyncState.Error;
			}
			else
			{
				SyncState = SyncState.Done;
			}

			// Clearing both references tells interrupt and abort that no run is active.
			syncCoroutine = null;
			internalWaitForSyncCoroutine = null;
		}

		/// <summary>
		/// Stops the internal synchronizer coroutine and the sync coroutine and resets the sync state.
		/// </summary>
		public void InterruptAndResetSyncronization()
		{
			// Only the wrapper reference is checked; the inner coroutine is stopped only when the
			// wrapper exists.
			if (internalWaitForSyncCoroutine != null)
			{
				if (syncCoroutine != null)
				{
					syncCoroutine.Stop();
					syncCoroutine = null;
				}

				internalWaitForSyncCoroutine.Stop();
				internalWaitForSyncCoroutine = null;
			}
				
			SyncState = SyncState.Unknown;
		}

		public void AbortSyncronization()
		{
			if (internalWaitForSyncCoroutine != null)
			{
				if (syncCoroutine != null)
				{
					syncCoroutine.Stop();
					syncCoroutine = null;
				}

				internalWaitForSyncCoroutine.Stop();
				internalWaitForSyncCoroutine = null;
			}

			SyncState = SyncState.Error;
		}
		
		protected abstract IEnumerable Sync(SyncMode mode);
	}

	public abstract class SyncInitializationBehaviour_Async : InitializationBehaviour, ISync
	{
		private SyncState _syncState;

		public event Action<SyncState> StateChanged;
		
		public SyncState SyncState
		{
			get { return _syncState; }
			private set
			{
				if (value == _syncState)
				{
					return;
				}
				
				_syncState = value;
				SetChanged();
				StateChanged?.Invoke(_syncState);
			}
		}

		/// <summary>
		/// Returns a Task you can await to get a callback when the sync operation has finished.
		/// </summary>
		public async Task Finished()
		{
			// While the state is Invalid this yields repeatedly, then awaits the running task.
			while (SyncState == SyncState.Invalid)
			{
				await Task.Yield();
			}

			// Loops because a new sync may have set syncTask again by the time the awaited one
			// ends.
			while (syncTask != null)
			{
				await syncTask;
			}
		}

		private Task syncTask = null;
		private CancellationTokenSource cancellationTokenSource;

		/// <summary>
		/// Callers cannot await this method; use Finished to wait for the result.
		/// </summary>
		public async void StartSyncronization()
		{
			while (!this.IsInitialized())
			{
				await Task.Yield();
			}

			// A sync already running makes this call return without starting another.
			if (syncTask != null)
			{
				return;
			}
			
			SyncState = SyncState.Sync;
			cancellationTokenSource = new CancellationTokenSource();
			
			try
			{
				syncTask = Sync(cancellationTokenSource.Token);
				await syncTask;
				// After cancellation the state is left as AbortSyncronization set it, Unknown.
				if (!cancellationTokenSource.IsCancellationRequested)
				{
					SyncState = SyncState.Done;
				}
			}
			catch
			{
				if (!cancellationTokenSource.IsCancellationRequested)
				{
					SyncState = SyncState.Error;
				}
				// The exception is rethrown after the state change, and the finally block still
				// clears syncTask.
				throw;
			}
			finally
			{
				syncTask = null;
			}
		}

		protected abstract Task Sync(CancellationToken cancellationToken);
		
		public void AbortSyncronization()
		{
			// Cancel only signals the token; Sync stops only where it checks it.
			cancellationTokenSource?.Cancel();
			SyncState = SyncState.Unknown;
		}
	}
}
