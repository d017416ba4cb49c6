/*
 * Top-down provider that, with onlyProvideInSameScene set, answers only requests whose starting
 * transform lies in its own scene.
 */
using System;
using UnityEngine;

namespace ZALVETIA.Essentials
{
	public class HierarchyServicesProvider : ATopDownServicesProvider
	{
		[SerializeField]
		private bool onlyProvideInSameScene;
		
		protected override bool IsProviderValid(Transform current, Type type, string name, Component injectionTarget, bool injectDisabled)
		{
			return !onlyProvideInSameScene || (current.gameObject.scene == gameObject.scene);
		}
	}
}
