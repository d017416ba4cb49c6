/*
 * Boolean preference kept in PlayerPrefs as the int 1 for true and 0 for false; any other stored
 * int reads as false.
 */
using UnityEngine;

namespace ZALVETIA.PlayerPreferences
{
    public class Bool : APlayerPref<bool>
	{

		public Bool(string key, bool initial = false) : base(key, initial)
		{
		}

		protected override bool _Value
		{
			get { return (PlayerPrefs.GetInt (Key) == 1); }
			set { PlayerPrefs.SetInt (Key, value ? 1 : 0); }
		}
	}
}
