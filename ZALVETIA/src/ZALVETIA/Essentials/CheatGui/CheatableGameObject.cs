/*
 * Wraps a GameObject together with the cheat-GUI trees of its components. Each attached component
 * goes through CheatableComponent.TryConstruct at depth 0 with no fallback title. Null is returned
 * when no component yields anything, so a caller only receives an object that has content.
 */
using UnityEngine;
using System;

using System.Collections.Generic;


namespace ZALVETIA.Essentials.CheatGui
{
	internal class CheatableGameObject
	{
		internal static CheatableGameObject TryConstruct( GameObject gameObject )
		{
			if (gameObject == null)
			{
				throw new ArgumentNullException( typeof( CheatableGameObject ).FullName + " needs a valid gameObject in its Constructor" );
			}

			var cheatableComponents = new List<CheatableComponent>();

			foreach (var component in gameObject.GetComponents(typeof(Component)))
			{
				// Null entries in the component array are skipped rather than passed on.
				if (component == null)
				{
					continue;
				}
				CheatableComponent cheatableComponent = CheatableComponent.TryConstruct( component, gameObject );
				if (cheatableComponent != null)
				{
					cheatableComponents.Add( cheatableComponent );
				}
			}

			if (cheatableComponents.Count > 0)
			{
				return new CheatableGameObject( gameObject, cheatableComponents );
			}

			return null;
		}

		public readonly GameObject gameObject;
		public readonly List<CheatableComponent> cheatableComponents;

		CheatableGameObject( GameObject gameObject, List<CheatableComponent> cheatableComponents )
		{
			this.gameObject = gameObject;
			this.cheatableComponents = cheatableComponents;
		}
	}
}
