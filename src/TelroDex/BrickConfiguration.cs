using System;
using System.Collections.Generic;
using UnityEngine;

namespace TelroDex
{
    /// <summary>
    /// One LEGO brick shape: its ids, grid geometry in LDraw units (brick space, y up) and the
    /// prefabs for building, navigating, ghosting and simulating.
    /// </summary>
    [CreateAssetMenu(menuName = "TelroDex/BrickConfiguration")]
    public class BrickConfiguration : ScriptableObject
    {
        [Serializable]
        public class Studs
        {
            public List<Vector3Int> studs = new List<Vector3Int>();
        }

        [Serializable]
        public class DownVolumeConfiguration
        {
            public Vector3 top;
            public int height;
        }

        [SerializeField] string legoId;
        [SerializeField] string legoName;
        [SerializeField] MeshConfiguration meshConfiguration = new MeshConfiguration();
        [SerializeField] BoundsInt localBounds;
        [SerializeField] Vector3Int centerPivot;
        [SerializeField] int boxColliderTileCount;
        [SerializeField] Studs upStuds = new Studs();
        [SerializeField] Studs downStuds = new Studs();
        [SerializeField] List<Vector3Int> downProjectionPositions = new List<Vector3Int>();
        [SerializeField] List<DownVolumeConfiguration> downVolumeConfigurations = new List<DownVolumeConfiguration>();
        [SerializeField] RotationalSymmetry rotationalSymmetry = RotationalSymmetry.None;
        [SerializeField] Vector3Int brickSize;
        [SerializeField] Vector3 brickScale;
        [SerializeField] Vector3Int studSpaceOrigin;
        [SerializeField] float mass = 1f;
        [SerializeField] Vector3 centerOfMass;
        [SerializeField] Matrix4x4 inertiaTensor = Matrix4x4.identity;
        [SerializeField] GameObject buildPrefab;
        [SerializeField] GameObject navigatePrefab;
        [SerializeField] GameObject ghostPrefab;
        [SerializeField] GameObject simulatePrefab;

        public string LegoId => legoId;
        public string LegoName => legoName;
        public MeshConfiguration MeshConfiguration => meshConfiguration;
        /// <summary>
        /// The brick's box in brick space.
        /// </summary>
        public BoundsInt LocalBounds => localBounds;
        public Vector3Int CenterPivot => centerPivot;
        /// <summary>
        /// Grid cells covered by all the brick's box colliders together.
        /// </summary>
        public int BoxColliderTileCount => boxColliderTileCount;
        /// <summary>
        /// Stud centres on top of the brick, in brick space.
        /// </summary>
        public Studs UpStuds => upStuds;
        /// <summary>
        /// Tube centres under the brick, in brick space.
        /// </summary>
        public Studs DownStuds => downStuds;
        public IEnumerable<Vector3Int> DownProjectionPositions => downProjectionPositions;
        public IEnumerable<DownVolumeConfiguration> DownVolumeConfigurations => downVolumeConfigurations;
        public RotationalSymmetry RotationalSymmetry => rotationalSymmetry;
        /// <summary>
        /// Size in studs (x, z) and plates (y).
        /// </summary>
        public Vector3Int BrickSize => brickSize;
        public Vector3 BrickScale => brickScale;
        public Vector3Int StudSpaceOrigin => studSpaceOrigin;
        public float Mass => mass;
        public Vector3 CenterOfMass => centerOfMass;
        public Matrix4x4 InertiaTensor => inertiaTensor;
        public GameObject BuildPrefab => buildPrefab;
        public GameObject NavigatePrefab => navigatePrefab;
        public GameObject GhostPrefab => ghostPrefab;
        public GameObject SimulatePrefab => simulatePrefab;

        public override string ToString()
        {
            return legoId;
        }
    }
}
