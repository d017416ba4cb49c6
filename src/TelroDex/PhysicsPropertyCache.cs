/*
 * Asset that keeps physics properties keyed by an alias string. Store replaces every entry with
 * the given dictionary, and TryGetValue returns false for an alias it does not hold.
 */
using System.Collections.Generic;
using ZALVETIA.Essentials;
using UnityEngine;

namespace TelroDex
{
	[CreateAssetMenu(fileName = "PhysicsPropertyCache", menuName = "ScriptableObjects/PhysicsPropertyCache")]
	public class PhysicsPropertyCache : ScriptableObject
	{
		public const string path = "Assets/Project/Configuration/PhysicsPropertyCache.asset";

		[SerializeField] GenericDictionary<string, PhysicsProperties> aliasToPhysicsProperties = new GenericDictionary<string, PhysicsProperties>();

		public void Store(Dictionary<string, PhysicsProperties> aliasToPhysicsProperties)
		{
			// Cleared first so aliases left over from an earlier Store do not survive.
			this.aliasToPhysicsProperties.Clear();

			foreach (var kvp in aliasToPhysicsProperties)
			{
				this.aliasToPhysicsProperties.Add(kvp.Key, kvp.Value);
			}
		}

		public bool TryGetValue(string alias, out PhysicsProperties value)
		{
			// A missing alias gives false, and value is then the type's default.
			return aliasToPhysicsProperties.TryGetValue(alias, out value);
		}
	}
}
