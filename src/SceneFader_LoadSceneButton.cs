/*
 * Button that asks its SceneFader source to load the configured scene, either synchronously or
 * asynchronously, when clicked.
 */
using ZALVETIA.Essentials;
using UnityEngine;
using UnityEngine.UI;

public class SceneFader_LoadSceneButton : CSButton<SceneFader>
{
	[SerializeField]
	private string sceneName = "";

	[SerializeField]
	private bool async;

	protected override void OnClicked()
	{
		base.Source.LoadScene(sceneName, async);
	}
}
