using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Threading.Tasks;
using System.Collections.Generic;
using UnityEngine.AI;


namespace ZALVETIA.Essentials
{
	public class AppRestarter
	{
		const string SurvivorTopDownProviderName = "SurvivorCamp";

		/// <summary>
		/// Roots in the DontDestroyOnLoad scene with these names are never destroyed; matching is
		/// by name only.
		/// </summary>
		static HashSet<string> persistentObjectsToKeep = new HashSet<string>()
		{
			SurvivorTopDownProviderName,
			"ResourceManagerCallbacks",

			// special survivor objects that we will never destroy
			"prime[31]",
			"Oculus.Platform.CallbackRunner",
		};

		private static GameObject survivorTopDownProvider = null;

		/// <summary>
		/// called on any restart.
		/// </summary>
		public static event Action OnBeforeAppRestart;

		/// <summary>
		/// Destroys all rootObjects, preserves all AppRestarterSurvivor elements
		/// </summary>
		public static async void Restart(float delay = 0, string startSceneName = null)
		{
			// A second request during a restart is ignored, along with its delay and scene name.
			if(Restarting) { return; }
			Restarting = true;
			Debug.Log($"Requested App Restart in {delay} seconds, start scene: {startSceneName}");
			// Raised before the delay starts.
			OnBeforeAppRestart?.Invoke();
			await DestroyAll(delay, startSceneName);
			Restarting = false;
		}

		static async System.Threading.Tasks.Task DestroyAll(float delay, string startSceneName)
		{
			if(delay == 0) 
			{
				// Even with no delay, the destruction runs after the caller's current call
				// returns.
				await System.Threading.Tasks.Task.Yield();
			}
			else
			{
				await TaskHelper.WaitForRealSeconds(delay);
			}

			// Scenes cleanup
			for(int i = 0; i < SceneManager.sceneCount; ++i)
			{
				Scene scene = SceneManager.GetSceneAt(i);
				GameObject[] rootGameObjects = scene.GetRootGameObjects();
				foreach (GameObject g in rootGameObjects) 
				{
					// Roots with this name are kept in every scene.
					if(g.name != "prime[31]" && g.GetComponent<AppRestarterSurvivor>() == null)
					{
						GameObject.Destroy(g);
					}
				}
			}

			// Don't destroy on load scene cleanup
			DestroyAllDontDestroyOnLoadObjects();

			// Undo any pause that set the time scale to zero before the new scene starts.
			Time.timeScale = 1;

			// Wait for all singletons to destory themselfs to prevent mono exceptions.
			while(SingletonSystemRegistry.SingletonSystems.Count > 0) 
			{
				// There is no timeout: the restart waits until every singleton has left the
				// registry.
				await System.Threading.Tasks.Task.Yield();
			}
			
			// give OnDisable and similar some time to run through.
			await System.Threading.Tasks.Task.Yield();

			if (string.IsNullOrEmpty(startSceneName))
			{
				// With no scene name, build index 0 is loaded.
				SceneManager.LoadScene(0);
			} 
			else
			{
				SceneManager.LoadScene(startSceneName);
			}
		}

		public static void DestroyAllDontDestroyOnLoadObjects()
		{
			// Don't Destroy on load scene cleanup
			HashSet<string> exceptions = new HashSet<string>(persistentObjectsToKeep);

			// Runs in the same frame as the scene cleanup; Destroy takes effect at frame end, so
			// survivors moved out here escape the roots queued above.
			foreach (AppRestarterSurvivor survivor in Registry<AppRestarterSurvivor>.Elements)
			{
				if (survivor.GetComponentInParent<ATopDownServicesProvider>() != null) 
				{
					// Survive objects of the top down camera provider
					// persist the camera, the camera provider, and all ancestor objects.
					EnsureSurvivorCampExists();
					// Survivors under a top-down services provider are gathered under the
					// SurvivorCamp root, which is kept by name.
					survivor.gameObject.transform.SetParent(survivorTopDownProvider.transform);
				}
				else
				{
					// DontDestroyOnLoad applies only to root objects, so the survivor is detached
					// first.
					survivor.gameObject.transform.SetParent(null);
					if (survivor.gameObject.scene != DontDestroyOnLoadSceneHandle.DontDestroyOnLoadScene)
					{
						GameObject.DontDestroyOnLoad(survivor.gameObject);
					}
					// Any other root with the same name survives too.
					exceptions.Add(survivor.gameObject.name);
				}
			}

			foreach (GameObject g in DontDestroyOnLoadSceneHandle.DontDestroyOnLoadScene.GetRootGameObjects())
			{
				if (!exceptions.Contains(g.name))
				{
					GameObject.Destroy(g);
				}
			}
		}

		static void EnsureSurvivorCampExists()
		{
			// Uses Unity's null check, so the holder is recreated if it was destroyed.
			if (survivorTopDownProvider == null)
			{
				survivorTopDownProvider = new GameObject(SurvivorTopDownProviderName);
				GameObject.DontDestroyOnLoad(survivorTopDownProvider);
				survivorTopDownProvider.AddComponent<HierarchyServicesProvider>();
			}
		}

		/// <summary>
		/// True between Restart() and when the LoadScene() fully loaded.
		/// </summary>
		public static bool Restarting { get; private set; } = false;
	}
}
