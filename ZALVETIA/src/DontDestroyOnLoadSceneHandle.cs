using UnityEngine;
using UnityEngine.SceneManagement;


public static class DontDestroyOnLoadSceneHandle
{
	#region Private Vars
	private static GameObject _lamb;
	/// <summary>
	/// A destroyed lamb also compares equal to null here, so it is recreated on next access.
	/// </summary>
	private static GameObject Lamb { get { return _lamb != null ? _lamb : CreateLamb(); } }        //- OPTIMIZATION: use cached version of game objects instead directly search
																					//  WARNING: only if only a single game object will live all the time						
	#endregion

	private static GameObject CreateLamb()
	{
		_lamb = new GameObject("Sacrificial Lamb");
		Object.DontDestroyOnLoad(_lamb);
		return _lamb;
	}

	public static Scene DontDestroyOnLoadScene { get { return Lamb.scene; } }
}
