/*
 * Singleton that relays application pause, resume and quit requests to registered
 * IAppStateListener objects in ascending Order, and lets any listener veto a quit. Focus changes
 * go through ApplicationPause, which holds QuitState at InvokingPause while listeners run and then
 * puts it back to Idle. Unity's wantsToQuit hook starts the WantToQuit coroutine, which waits for
 * Idle, asks every listener and ends in Error if one refuses or in QuitConfirmed, after which it
 * calls Application.Quit again and that second request passes. QuitState is static, shared state,
 * and each change notifies the instance through SetChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ZALVETIA.Essentials.Coroutines;
using CustomCoroutines = ZALVETIA.Essentials.Coroutines.CustomCoroutines;


namespace ZALVETIA.Essentials
{
	public class AppStateHandler : SingletonInitializationBehaviour<AppStateHandler>
	{
		public enum ApplicationState
		{
			Pause,
			UnPause,
			Quit,
			/// <summary>
			/// Aliases share the values of the first three members, so Paused equals Pause, Resumed
			/// equals UnPause and PreClose equals Quit.
			/// </summary>
			Paused = Pause, Resumed = UnPause, PreClose = Quit
		}

		public enum State
		{
			Idle,
			InvokingPause,
			InvokingQuit,
			QuitConfirmed,
			Error
		}


		#region variables

		static int lastPauseFrame = -1;

		public static bool JustPaused 
		{
			// Holds during the frame of the last pause and the next one: after a pause at frame
			// 100 it is true at frames 100 and 101 and false from 102 on.
			get { return lastPauseFrame >= Time.frameCount-1;  }
		}

		/// <summary>
		/// Call RegisterOnStateChange(IAppStateListener appCloseListener) to get Informed about the state changes.
		/// </summary>
		List<IAppStateListener>	registrants = new List<IAppStateListener>();

		/// <summary>
		/// Stays false until AwakeEx has recorded the first instance.
		/// </summary>
		public static bool ApplicationQuitting => _initialInstance != null && QuitState == State.QuitConfirmed;

		static AppStateHandler _initialInstance = null;

		static State _quitState = State.Idle;
		
		public static State QuitState 
		{
			get 
			{
				return _quitState;
			}
			private set 
			{
				if(value == _quitState)
				{
					return;
				}
				_quitState = value;
				// QuitState can change while no instance exists; the change notification is
				// skipped then.
				if(DoesSingletonInstanceExist(false))
				{
					instance.SetChanged();
				}
			}
		}

		CustomCoroutines.CoroutineEx quitCoroutine;

		#endregion	// variables

		#region Life Cycle
		protected override IEnumerable AwakeEx ()
		{
			yield return base.AwakeEx();
			_initialInstance = instance;
			Application.wantsToQuit += Application_wantsToQuit;
			Application.quitting += Application_quitting;
		}
		
		protected override void OnDestroyEx ()
		{
			base.OnDestroyEx();
			// Unsubscribing keeps Unity from calling into a destroyed handler.
			Application.wantsToQuit -= Application_wantsToQuit;
			Application.quitting -= Application_quitting;
		}
		#endregion	// Life Cycle

		#region public

		/// <summary>
		/// Registers for communication about APplication Closing and Pausing behaviour
		/// </summary>
		/// <param name="appCloseListener">Behaviour that wishes to be notified about APplicationClosing and Pausing</param>
		public static void RegisterOnStateChange(IAppStateListener appCloseListener)
		{
			if(instance.registrants.Contains(appCloseListener))
			{
				return;	// do not add twice
			}
			// The list is sorted again after every add so listeners are always called by ascending
			// Order; List.Sort is not stable, so listeners with equal Order may run in any
			// relative order.
			instance.registrants.Add(appCloseListener);
			instance.registrants.Sort(delegate(IAppStateListener x, IAppStateListener y) 
			{ 
				return x.Order.CompareTo(y.Order);
			});
		}

		/// <summary>
		/// Unregisters for communication about APplication Closing and Pausing behaviour.
		/// </summary>
		/// <param name="appCloseListener">Behaviour that wishes to be unregistered</param>
		public static void UnRegisterOnStateChange(IAppStateListener appCloseListener)
		{
			if(DoesSingletonInstanceExist(false))
			{
				instance.registrants.Remove(appCloseListener);
			}
		}

		
		/// <summary>
		/// Quits the application. Same as Application.Quit.
		/// </summary>
		public static void Quit()
		{
			Application.Quit();
		}

		void OnApplicationFocus(bool focus)
		{
			// Losing focus counts as a pause and regaining it as an unpause; time scale is left
			// alone here.
			ApplicationPause(!focus, false);
		}
		#endregion	// public

		#region private
		void ApplicationPause(bool pause, bool handleTimeScale)
		{
			CSDebug.Log($"ApplicationPause: {pause}");
			// Dropped while another notification or a quit is in progress, and also while
			// QuitState is Error or QuitConfirmed.
			if(QuitState != State.Idle)
			{
				return;
			}
			if(handleTimeScale)
			{
				Time.timeScale = (pause ? 0 : 1);
			}

			// prevent reacting to two pause events in the same frame
			if(pause)
			{
				// Only pauses are debounced; an unpause always reaches the listeners.
				if(JustPaused)
				{
					return;
				}
				lastPauseFrame = Time.frameCount;
			}

			// Set before the listeners run, so a quit request arriving meanwhile sees
			// InvokingPause and its coroutine waits for Idle.
			QuitState = State.InvokingPause;
			try
			{
				ApplicationState newState = (pause ? ApplicationState.Pause : ApplicationState.UnPause);
				foreach(IAppStateListener listener in registrants)
				{
					// Each listener has its own try so a throwing listener does not keep later
					// ones from hearing the change.
					try
					{
						listener.ApplicationStateChange (newState);
					}
					catch(Exception e)
					{
						Debug.LogError (string.Format ("[AppStateHandler] Pause-Task exception {0}.\n{1}", listener.GetType().FullName, e)); 
					}
				}
			}
			finally
			{
				QuitState = State.Idle;
			}
		}

		void Application_quitting()
		{
			CSDebug.Log($"quitting. Time: {DateTime.Now} - Utc: {DateTime.UtcNow} ");
		}

		bool Application_wantsToQuit() 
		{
			// A refused quit leaves Error, which blocks both pause notifications and quits until
			// the next request clears it here.
			if(QuitState == State.Error)
			{
				// allow retry if last attempt failed
				QuitState = State.Idle;
			}
			if(QuitState == State.QuitConfirmed)
			{
				return true;
			}
			if (QuitState == State.InvokingPause)
			{
				// stop already manually called ApplicationPause coroutine
				if (quitCoroutine != null)
				{
					quitCoroutine.Stop();
					quitCoroutine = null;
				}
				// A coroutine still waiting from an earlier request is replaced, so only one
				// WantToQuit runs at a time.
				quitCoroutine = StartCoroutine(WantToQuit());
			}

			if(QuitState == State.Idle)
			{
				quitCoroutine = StartCoroutine(WantToQuit());
			}

			// Gives true only once QuitConfirmed has been reached; otherwise Unity cancels this
			// quit, and the Application.Quit call at the end of WantToQuit comes back here and is
			// allowed.
			return QuitState == State.QuitConfirmed;
		}

		IEnumerable WantToQuit()
		{
			// Waits until a running pause notification has finished before asking about the quit.
			while(QuitState != State.Idle)
			{
				yield return null;
			}
			QuitState = State.InvokingQuit;

			CSDebug.Log($"Wants to quit");    
			bool preventQuit = false;
			// The first listener that returns false ends the loop; a listener that throws is
			// logged and counts as agreeing.
			foreach(IAppStateListener listener in registrants)
			{
				try
				{
					if (!listener.ApplicationStateChange(ApplicationState.Quit))
					{
						preventQuit = true;
					    CSDebug.LogError("Quit prevented by " + listener.GetType().FullName);
						break;
					}
				}
				catch(Exception e)
				{
					CSDebug.LogError(string.Format ("Pause-Task exception {0}.\n{1}", listener.GetType().FullName, e)); 
				}
			}

			if(preventQuit)
			{
				// Error makes the next wantsToQuit call start over from Idle.
				QuitState = State.Error;
				yield break;
			}

	        QuitState = State.QuitConfirmed;
			// Calls back into Application_wantsToQuit, which now returns true.
			Application.Quit();
		}

		/// <summary>
		/// Cancels a waiting quit and forces Idle, which also clears Error or QuitConfirmed.
		/// </summary>
		public void ResetQuitting()
		{
			// stop pausing
			if (quitCoroutine != null)
			{
				quitCoroutine.Stop();
				quitCoroutine = null;
			}
			QuitState = State.Idle;
		}
		#endregion	// private
	}
}
