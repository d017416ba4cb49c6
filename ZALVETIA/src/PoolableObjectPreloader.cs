/*
 * On Awake, passes each listed GameObject, in list order, to ObjectPoolController.Preload.
 */
using System.Collections.Generic;
using ZALVETIA.Essentials;
using UnityEngine;


public class PoolableObjectPreloader : MonoBehaviour
{
	[SerializeField]
	private List<GameObject> preloadObjects = new List<GameObject>();

	void Awake()
	{
		preloadObjects.ForEach(x => ObjectPoolController.Preload(x));
	}
}
