/*
 * Asset that keeps a map from a brick id to a list of alias ids. Store replaces the whole map, and
 * TryGetValue looks up one id.
 */
using System.Collections.Generic;
using ZALVETIA.Essentials;
using UnityEngine;

namespace TelroDex
{
	[CreateAssetMenu(fileName = "BrickAliasCache", menuName = "ScriptableObjects/BrickAliasCache")]
	public class BrickAliasCache : ScriptableObject
	{
		public const string path = "Assets/Project/Configuration/BrickAliasCache.asset";

		[SerializeField] GenericDictionary<string, List<string>> idToIds = new GenericDictionary<string, List<string>>();

		public void Store(Dictionary<string, List<string>> idToIds)
		{
			// Clearing first means ids missing from the new input are dropped, not kept from an
			// earlier Store.
			this.idToIds.Clear();

			foreach (var kvp in idToIds)
			{
				this.idToIds.Add(kvp.Key, kvp.Value);
			}
		}

		public bool TryGetValue(string brickId, out List<string> value)
		{
			// Returns false for an id that has no entry.
			return idToIds.TryGetValue(brickId, out value);
		}
	}
}
