/*
 * Inspector-set references to GameObjects and a list of GameObjects, held as private serialized
 * fields with no logic of their own.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TelroDex.TerrainMeshBakings
{
    public class TerrainMeshBakingConfiguration : MonoBehaviour
    {
        [SerializeField] private GameObject additionalCameras;
        [SerializeField] private GameObject meshes;
        [SerializeField] private GameObject shadowMeshes;
        [SerializeField] private List<GameObject> deactivatedRenderers;
    }
}
