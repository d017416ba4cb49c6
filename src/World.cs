/*
 * Describes one world as an asset: its name and localization key, its scenes, and five game
 * collections for overall progress, story, chests, shop and collectibles. It also holds a
 * collectibles key. All of these are exposed through read-only properties.
 */
using System.Collections.Generic;
using TelroDex;
using ZALVETIA.GameCollections;
using UnityEngine;

public class World : ScriptableObject
{
	[SerializeField]
	private string _worldName;

	[SerializeField]
	private string _worldNameLokaKey;

	[SerializeField]
	private List<SceneReference> _scenes;

	[SerializeField]
	private GameCollection gameCollection_OverallProgress;

	[SerializeField]
	private GameCollection gameCollection_Story;

	[SerializeField]
	private GameCollection gameCollection_Chests;

	[SerializeField]
	private GameCollection gameCollection_Shop;

	[SerializeField]
	private GameCollection gameCollection_Collectibles;

	/// <summary>
	/// The only field with a default value, used until it is set in the inspector.
	/// </summary>
	[SerializeField]
	private string gameCollection_Collectibles_LC = "LC_Collectibles";

	public string WorldName
	{
		get
		{
			return _worldName;
		}
	}

	public string WorldNameLokaKey
	{
		get
		{
			return _worldNameLokaKey;
		}
	}

	public List<SceneReference> Scenes
	{
		get
		{
			// Returns the serialized list itself, so changes made by callers alter the asset's
			// data.
			return _scenes;
		}
	}

	public GameCollection GameCollection_OverallProgress
	{
		get
		{
			return gameCollection_OverallProgress;
		}
	}

	public GameCollection GameCollection_Story
	{
		get
		{
			return gameCollection_Story;
		}
	}

	public GameCollection GameCollection_Chests
	{
		get
		{
			return gameCollection_Chests;
		}
	}

	public GameCollection GameCollection_Shop
	{
		get
		{
			return gameCollection_Shop;
		}
	}

	public GameCollection GameCollection_Collectibles
	{
		get
		{
			return gameCollection_Collectibles;
		}
	}

    public string GameCollection_Collectibles_LC
    {
        get
        {
            return gameCollection_Collectibles_LC;
        }
    }
}
