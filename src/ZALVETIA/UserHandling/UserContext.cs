/*
 * Runs the serialized platform user handler as a singleton system and holds the resulting current
 * user. Initialize moves State from NotInitialized through InitializationPending to Initialized or
 * Disabled, or back to NotInitialized on failure. Calls that arrive while it is pending wait until
 * it settles. DeInitialize unhooks and shuts down the handler, clears CurrentUser and returns to
 * NotInitialized. Changes to CurrentUser raise the static UserChanged event.
 */
using UnityEngine;
using System;
using System.Threading.Tasks;
using ZALVETIA.Essentials;
using Object = UnityEngine.Object;

namespace ZALVETIA.UserHandling
{
	public class UserContext : SingletonSystem<UserContext>
	{
		#region Instance Methods
		protected override async void Initialize(bool s)
		{
			switch (State)
			{
				case SystemState.Initialized:
				case SystemState.Disabled:
					return;
				case SystemState.NotInitialized:
					// Pending is set before any await, so a concurrent call takes the waiting
					// branch instead of starting a second initialization.
					State = SystemState.InitializationPending;
					// With no handler assigned, the system becomes Disabled, and later Initialize
					// calls return at once.
					if (_implementation == null)
					{
						State = SystemState.Disabled;
						if (DebugLog)
						{
							Debug.Log("[UserContext] No UserContextImplementation defined. Disabling system");
						}
					}
					else
					{
						if (DebugLog)
						{
							Debug.Log("[UserContext] Initializing UserContextImplementation " + StringHelper.Quoted(_implementation) + " started.");
						}
						Response_User response = new Response_User();
						_implementation.Initialize(response);
						await response; 
						if (response.Result == CallResult.OK)
						{
							// The handler is subscribed only on success, so a failed handler never
							// triggers restarts.
							_implementation.ActiveUserChanged += Implementation_ActiveUserChanged;
							// CurrentUser is set before State becomes Initialized, so UserChanged
							// listeners still see InitializationPending.
							CurrentUser = response.User;
							if (DebugLog)
							{
								Debug.Log("[UserContext] Initialized UserContextImplementation " + StringHelper.Quoted(_implementation) + " successfully.");
							}
							State = SystemState.Initialized;
						}
						else
						{
							Debug.LogError("[UserContext] Error Initializing UserContextImplementation " + StringHelper.Quoted(_implementation) + ".");
							// Resetting to NotInitialized lets a later call retry.
							State = SystemState.NotInitialized;
						}
					}
					break;
				case SystemState.InitializationPending:
					// Polls once per yield until another call leaves the pending state.
					while (State == SystemState.InitializationPending)
					{
						await Task.Yield();
					}
					break;
				default:
					// Reached for any other state, such as Destroying during shutdown.
					Debug.LogError("[UserContext] Tried to acces UserContext while in State " + State + ".");
					break;
			}
		}

		public override async void DeInitialize()
		{
			State = SystemState.Destroying;
			// The implementation steps are skipped when no implementation is assigned.
			if (_implementation != null)
			{
				_implementation.ActiveUserChanged -= Implementation_ActiveUserChanged;

				Response response = new Response();
				_implementation.Deinitialize(response);
				await response;
			}
			// Clearing raises UserChanged if a user was set.
			CurrentUser = null;

			State = SystemState.NotInitialized;
		}
		#endregion

		#region Instance Fields & Properties
		[SerializeField]
		private AUserHandlingImplementation _implementation;

		public IUserHandlingImplementation Implementation { get { return _implementation; } }

		private User _currentUser;
		public User CurrentUser
		{
			get { return _currentUser; }
			private set
			{
				// Reference comparison: assigning the same instance raises nothing.
				if (_currentUser == value)
				{
					return;
				}

				_currentUser = value;
				UserChanged?.Invoke();
				SetChanged();
			}
		}

		[SerializeField]
		private bool restartAppOnActiveUserChange = true;
		#endregion

		#region Behaviour Methods
		private void Implementation_ActiveUserChanged()
		{
			// The app restarts only when this serialized flag is set, which it is by default.
			if(restartAppOnActiveUserChange)
				AppRestarter.Restart();
		}
		#endregion

		#region Behaviour Events
		public static event Action UserChanged;
		#endregion
	}
}
