using ZALVETIA.Essentials;

using UnityEngine;

namespace ZALVETIA.UserHandling
{
	/// <summary>
	/// Steam User Handling implementation.
	/// </summary>
	public class SteamUser : AUserHandlingImplementation
	{ 
		/// <summary>
		/// Always fails sign-in, leaving the user context not initialized.
		/// </summary>
		public override void Initialize(Response_User response) { response.Result = CallResult.NOT_OK; } 
	}
}
