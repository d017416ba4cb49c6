/*
 * Stores one prefab reference per named tile shape in an asset that the Create menu makes under
 * ScriptableObjects at order 4. The class only holds these references and has no logic.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "MarchingCubeTileColliderPrefabs", menuName = "ScriptableObjects/MarchingCubeTileColliderPrefabs", order = 4)]
public class MarchingCubeTileColliderPrefabs : ScriptableObject
{
    public GameObject bottomInnerCorner;
    public GameObject bottomOuterCorner;
    public GameObject bottomWall;
    public GameObject bottomFull;
    public GameObject bottomColumn;
    public GameObject topColumn;
    public GameObject topFull;
    public GameObject topTripod;
    public GameObject topTripodSharp;
    public GameObject topColumnCwL;
    public GameObject topColumnCcwL;
    public GameObject topCwL;
    public GameObject topCcwL;
    public GameObject topWideL;
}
