using ZALVETIA.Essentials;

using UnityEngine;

namespace ZALVETIA.UserHandling
{
	/// <summary>
	/// Epic User Handling implementation.
	/// </summary>
	public class EpicUser : AUserHandlingImplementation
	{
		/// <summary>
		/// Always fails, so a context using this implementation never reaches the initialized
		/// state.
		/// </summary>
		public override void Initialize(Response_User response) { response.Result = CallResult.NOT_OK; }
	}
}
