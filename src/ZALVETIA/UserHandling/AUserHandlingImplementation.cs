/*
 * Base ScriptableObject for platform user handlers: subclasses supply Initialize, while
 * Deinitialize reports OK unless overridden.
 */
using UnityEngine;
using ZALVETIA.Essentials;
using System;

namespace ZALVETIA.UserHandling
{
	public abstract class AUserHandlingImplementation : ScriptableObject, IUserHandlingImplementation
	{
		public abstract void Initialize(Response_User response);

		public virtual void Deinitialize(Response response) { response.Result = CallResult.OK; }

		public virtual event Action ActiveUserChanged;
	}
}
