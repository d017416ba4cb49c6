/*
 * Signs the player into GOG Galaxy and builds a User from the signed-in Galaxy ID. Initialize
 * waits for GOGManager, signs in, requests the user's data, then fills the Response_User. Any
 * failed step sets NOT_OK and ends the flow. Deinitialize signs out only when Galaxy reports a
 * logged-on user.
 */
using ZALVETIA.Essentials;
using Galaxy.Api;
using System.Threading.Tasks;
using UnityEngine;

namespace ZALVETIA.UserHandling
{
	/// <summary>
	/// GOG User Handling implementation.
	/// </summary>
	public class GOGUser : AUserHandlingImplementation
	{
		/// <summary>
		/// Because the method is async void, the caller gets control back at the first await and
		/// learns the outcome only through response, which every exit path sets.
		/// </summary>
		public override async void Initialize(Response_User response)
		{
			try
			{
				// Brings the platform manager up (it may not have woken yet) and waits frame by frame
				// until it finishes its setup; sign-in calls made earlier would fail.
				SingletonInitializationBehaviour<GOGManager>.instance.Initialize();
				while (SingletonInitializationBehaviour<GOGManager>.instance.InitializationPending)
				{
					await Task.Yield();
				}
				// A manager that finished its setup in any state other than Initialized stops
				// sign-in here.
				if (SingletonInitializationBehaviour<GOGManager>.instance.State != SystemState.Initialized)
				{
					response.Result = CallResult.NOT_OK;
					Debug.LogError("[GOGUser] GOGManager not initialized.");
					return;
				}

				if (SingletonSystem<UserContext>.DebugLog)
				{
					Debug.Log("[GOGUser] Start authentication.");
				}

				Response signInResponse = new Response();
				IAuthListener authListener = new GOG_AuthenticationListener(signInResponse);
				// The listener receives signInResponse, and that response is awaited next, so the
				// sign-in outcome is read from it.
				GalaxyInstance.User().SignInGalaxy(false, authListener);
				await signInResponse;

				// Failure is reported if the listener gives NOT_OK, or if Galaxy does not report
				// the user as logged on.
				if (signInResponse.Result == CallResult.NOT_OK || !GalaxyInstance.User().IsLoggedOn())
				{
					Debug.LogError("[GOGUser] Authentication failed.");
					response.Result = CallResult.NOT_OK;
					return;
				}

				if (SingletonSystem<UserContext>.DebugLog)
				{
					Debug.Log($"[GOGUser] User authenticated with ID: {GalaxyInstance.User().GetGalaxyID()}");
				}

				Response userDataResponse = new Response { Result = CallResult.Pending };
				ISpecificUserDataListener userDataListener = new GOG_UserDataListener(userDataResponse);
				GalaxyInstance.User().RequestUserData(GalaxyInstance.User().GetGalaxyID(), userDataListener);
				await userDataResponse;

				// Only NOT_OK counts as failure, and any other result continues.
				if (userDataResponse.Result == CallResult.NOT_OK)
				{
					response.Result = CallResult.NOT_OK;
					return;
				}

				// The user id is the numeric real ID of the Galaxy ID, written as a string.
				string id = GalaxyInstance.User().GetGalaxyID().GetRealID().ToString();
				string displayName = "<GalaxyUser>";
				response.User = new User(id, displayName);
				response.Result = CallResult.OK;
			}
			catch (GalaxyInstance.Error exception)
			{
				// Galaxy errors are caught before the general handler, so they get their own log
				// line.
				Debug.LogError($"[GOGUser] Sign-In Error:\n{exception}");
				response.Result = CallResult.NOT_OK;
			}
			catch (System.Exception exception)
			{
				Debug.LogError($"[GOGUser] Sign-In Exception:\n{exception}");
				response.Result = CallResult.NOT_OK;
			}
		}

		/// <summary>
		/// Reports OK synchronously, whether or not a sign-out happened.
		/// </summary>
		public override void Deinitialize(Response response)
		{
			if (GalaxyInstance.User().IsLoggedOn())
			{
				GalaxyInstance.User().SignOut();
			}
			response.Result = CallResult.OK;
		}
	}
}
