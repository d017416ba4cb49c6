using ZALVETIA.Essentials;

using UnityEngine;

namespace ZALVETIA.UserHandling
{
	/// <summary>
	/// PS4 User Handling implementation.
	/// </summary>
	public class PS4User : AUserHandlingImplementation
	{
		/// <summary>
		/// Current users id.
		/// </summary>
		public static int CurrentUserId { get { return 0; } }

		/// <summary>
		/// Always fails sign-in; the user id above is always zero.
		/// </summary>
		public override void Initialize(Response_User response) { response.Result = CallResult.NOT_OK; }
	}
}
