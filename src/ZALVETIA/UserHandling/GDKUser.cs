/*
 * GDK user handler: Initialize always reports NOT_OK, so it never yields a user, and Deinitialize
 * reports OK.
 */
using ZALVETIA.Essentials;


using UnityEngine;

namespace ZALVETIA.UserHandling
{
	/// <summary>
	/// GDK User Handling Implementation.
	/// </summary>
	public class GDKUser : AUserHandlingImplementation
	{
		public override void Initialize(Response_User response) { response.Result = CallResult.NOT_OK; }

		public override void Deinitialize(Response response) { response.Result = CallResult.OK; }
	}
}
