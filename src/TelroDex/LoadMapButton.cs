/*
 * Loads the scene named Start on click, replacing the currently loaded scenes.
 */
using ZALVETIA.Essentials;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TelroDex
{
	public class LoadMapButton : CSButton
	{
		protected override void OnClicked()
		{
			SceneManager.LoadScene("Start");
		}
	}
}
