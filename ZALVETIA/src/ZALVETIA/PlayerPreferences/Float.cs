/*
 * Float preference kept with the PlayerPrefs float calls; a missing key gets its default on first
 * read.
 */
using UnityEngine;

namespace ZALVETIA.PlayerPreferences
{
	public class Float : APlayerPref<float>
	{
		public Float(string key, float initial = 0f) : base(key, initial)
		{
		}

		protected override float _Value
		{
			get { return PlayerPrefs.GetFloat (Key); }
			set { PlayerPrefs.SetFloat (Key, value); }
		}
	}
}
