using UnityEngine;

namespace ZALVETIA.PlayerPreferences
{
	/// <summary>
	/// String preference kept with the PlayerPrefs string calls; inside this namespace the class
	/// name hides System.String, though the string keyword still means System.String.
	/// </summary>
	public class String : APlayerPref<string>
	{
		public String(string key, string initial = null) : base(key, initial)
		{
		}

		protected override string _Value
		{
    		get { return PlayerPrefs.GetString(Key); }
			set { PlayerPrefs.SetString (Key, value); }
		}
	}
}
