/*
 * Integer preference kept with the PlayerPrefs int calls; a missing key gets its default on first
 * read.
 */
using UnityEngine;

namespace ZALVETIA.PlayerPreferences
{
	public class Int : APlayerPref<int>
	{
		public Int(string key, int initial = 0) : base(key, initial)
		{
		}

		protected override int _Value
		{
	    	get { return PlayerPrefs.GetInt (Key); }
			set { PlayerPrefs.SetInt (Key, value); }
		}
	}
}
