/*
 * Declares a public SetVisible that forwards to the Visibility base.
 */
using ZALVETIA.Essentials;
using UnityEngine;

namespace TelroDex
{
	public class TutorialVisibility : Visibility
	{
		public void SetVisible(bool visible)
		{
			base.SetVisible(visible);
		}
	}
}
