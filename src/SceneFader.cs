/*
 * Fades the screen out before a scene change and marks it faded in again once the requested scene
 * has loaded. LoadSceneAsync advances FadeTime each frame until fadeOutDuration passes, then loads
 * the scene. SceneManager_sceneLoaded sets State back to FadedIn when the loaded scene's name
 * matches the request. Changes to State or FadeTime set a dirty flag, which LateUpdate turns into
 * at most one SetChanged call per frame.
 */
using System;
using System.Threading.Tasks;
using ZALVETIA.Essentials;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneFader : SingletonInitializationBehaviour<SceneFader>
{
	public enum FadeState
	{
		FadedIn,
		FadingOut,
		FadedOut
	}

	[SerializeField]
	private float fadeOutDuration = 0.2f;

	[SerializeField]
	private bool debugLog;

	private string currentlyLoadedScene = "";

	private float _fadeTime;

	private FadeState _state;

	private bool dirty;

	private float FadeTime
	{
		get
		{
			return _fadeTime;
		}
		set
		{
			_fadeTime = value;
			dirty = true;
		}
	}

	/// <summary>
	/// With fadeOutDuration 0.2 and FadeTime 0.1 this gives 0.5; a FadeTime past the duration
	/// clamps to 1.
	/// </summary>
	public float FadeValueNormalized => Mathf.Clamp01(FadeTime / fadeOutDuration);

	public FadeState State
	{
		get
		{
			return _state;
		}
		set
		{
			_state = value;
			dirty = true;
			// Entering FadedIn resets FadeTime, so FadeValueNormalized drops back to 0.
			if (_state == FadeState.FadedIn)
			{
				FadeTime = 0f;
			}
		}
	}

	public static event Action<string> WillChangeScene;

	protected override System.Collections.IEnumerable AwakeEx()
	{
		yield return InitializationBehaviour.WaitAll(base.AwakeEx());
		SceneManager.sceneLoaded += SceneManager_sceneLoaded;
	}

	protected override void OnDestroyEx()
	{
		base.OnDestroyEx();
		SceneManager.sceneLoaded -= SceneManager_sceneLoaded;
	}

	private void LateUpdate()
	{
		if (dirty)
		{
			dirty = false;
			SetChanged();
		}
	}

	private void SceneManager_sceneLoaded(Scene arg0, LoadSceneMode arg1)
	{
		if (!(arg0.name != currentlyLoadedScene))
		{
			State = FadeState.FadedIn;
			if (debugLog)
			{
				Debug.Log("[SceneFader] Scene loaded " + arg0.name.Quoted());
			}
		}
	}

	public async void LoadScene(string sceneToLoad, bool async)
	{
		if (debugLog)
		{
			Debug.Log($"[SceneFader] Load scene {sceneToLoad.Quoted()}, async: {async}");
		}
		await LoadSceneAsync(sceneToLoad, async);
	}

	public async Task LoadSceneAsync(string sceneToLoad, bool async)
	{
		// A request made while not FadedIn is dropped, so a second change cannot start until the
		// pending scene has loaded.
		if (State != FadeState.FadedIn)
		{
			return;
		}
		// Stored before loading so SceneManager_sceneLoaded can recognise the arriving scene by
		// name.
		currentlyLoadedScene = sceneToLoad;
		SceneFader.WillChangeScene?.Invoke(sceneToLoad);
		// A duration of 0 or less skips the fade and goes straight to FadedOut.
		if (fadeOutDuration > 0f)
		{
			State = FadeState.FadingOut;
			FadeTime = 0f;
			while (FadeTime < fadeOutDuration)
			{
				await Task.Yield();
				FadeTime += Time.deltaTime;
			}
		}
		State = FadeState.FadedOut;
		if (debugLog)
		{
			Debug.Log("[SceneFader] Actual LoadScene-Function call " + sceneToLoad.Quoted());
		}
		if (async)
		{
			AsyncOperation op = SceneManager.LoadSceneAsync(sceneToLoad);
			while (!op.isDone)
			{
				await Task.Yield();
			}
			if (debugLog)
			{
				Debug.Log("[SceneFader] Async LoadScene-Function operation finished");
			}
		}
		else
		{
			SceneManager.LoadScene(sceneToLoad);
		}
	}
}
