/*
 * Shows the object only while the injected singleton system's State is in visibleOn, and checks
 * again on every service change.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZALVETIA.Essentials
{
	public class SingletonSystemStateVisibility : Visibility<ISingletonSystem>
	{
		[SerializeField] private List<SystemState> visibleOn;

		protected override void OnServiceChanged()
		{
			base.OnServiceChanged();
			SetVisible(visibleOn.Contains(Source.State));
		}
	}
}
