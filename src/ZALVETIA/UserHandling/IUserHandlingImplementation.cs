/*
 * Contract for user handlers: Initialize fills a Response_User, Deinitialize completes a Response,
 * and the handler raises ActiveUserChanged.
 */
using System;

using ZALVETIA.Essentials;

using UnityEngine;
using Response = ZALVETIA.Essentials.Response;

namespace ZALVETIA.UserHandling
{
	public interface IUserHandlingImplementation
	{
		void Initialize(Response_User response);
		event Action ActiveUserChanged;
		void Deinitialize(Response response);
	}
}
