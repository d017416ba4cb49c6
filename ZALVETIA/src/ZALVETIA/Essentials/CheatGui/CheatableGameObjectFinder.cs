using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ZALVETIA.Essentials.CheatGui
{
	/// <summary>
	/// Finds the GameObjects the cheat GUI lists: those with one of the tags, or every active
	/// GameObject when no tags are given.
	/// </summary>
	internal class CheatableGameObjectFinder
	{
		private readonly List<string> tags;

		public CheatableGameObjectFinder( List<string> tags )
		{
			this.tags = tags ?? new List<string>();
		}

		public IEnumerable<CheatableGameObject> GetCheatableGameObjects()
		{
			IEnumerable<GameObject> gameObjects = tags.Count == 0
				? Object.FindObjectsOfType<Transform>().Select( x => x.gameObject )
				: tags.SelectMany( GameObject.FindGameObjectsWithTag );
			return gameObjects.Distinct()
				.Select( CheatableGameObject.TryConstruct )
				.Where( x => x != null )
				.ToList();
		}
	}
}
