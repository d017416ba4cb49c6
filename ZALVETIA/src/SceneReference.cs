using System;
using UnityEngine;
using Object = UnityEngine.Object;


[Serializable]
public class SceneReference : ISerializationCallbackReceiver
{
	[SerializeField]
	private string scenePath = string.Empty;

	[SerializeField, HideInInspector]
	private string sceneGUID = string.Empty;

	public string ScenePath { get { return scenePath; } }
	public string SceneName { get { var path = ScenePath; return path.Substring(path.LastIndexOf("/") + 1).Replace(".unity", ""); } }

	public static implicit operator string(SceneReference sceneReference)
	{
		return sceneReference.ScenePath;
	}

	public override string ToString()
	{
		return ScenePath;
	}
	
	public void OnBeforeSerialize()
	{
#if UNITY_EDITOR
		if (string.IsNullOrEmpty(scenePath) && !string.IsNullOrEmpty(sceneGUID))
		{
			scenePath = UnityEditor.AssetDatabase.GUIDToAssetPath(sceneGUID);
			if (string.IsNullOrEmpty(scenePath))
			{
				Debug.LogWarning("[SceneReference] Asset with GUID " + sceneGUID + " was not found In The project!");
			}
		}
#endif
	}

	public void OnAfterDeserialize()
	{
	}
}
