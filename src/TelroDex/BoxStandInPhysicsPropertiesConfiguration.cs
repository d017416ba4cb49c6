using ZALVETIA.Essentials;
using UnityEngine;
using UnityEngine.Serialization;

namespace TelroDex
{
	[CreateAssetMenu(fileName = "BoxStandInPhysicsPropertiesConfiguration", menuName = "ScriptableObjects/StandInPhysicsPropertiesConfiguration/Implementations/BoxStandInPhysicsPropertiesConfiguration")]
	public class BoxStandInPhysicsPropertiesConfiguration : StandInPhysicsPropertiesConfiguration
	{
		[SerializeField]
		[FormerlySerializedAs("brickId")]
		string partId;

		[SerializeField] Vector3 centerOfMass;
		[SerializeField] BoxStandInPhysicsPropertiesConfigurationBox[] boxes = { };

		static readonly Vector3 boxSpaceToBrickSpace = new Vector3(-10, 0, -10);
	}

	[System.Serializable]
	public class BoxStandInPhysicsPropertiesConfigurationBox
	{
		const float massTweakFactor = 0.7f;
		const float tileMass = 0.126f;
		static readonly float tileVolume = LegoGrid.gridSize.x * LegoGrid.gridSize.y * LegoGrid.gridSize.z;
		/// <summary>
		/// Density is the tile mass per grid-cell volume, so a box exactly one grid cell in size
		/// weighs 0.126 and one two cells wide weighs 0.252.
		/// </summary>
		static readonly float massPerVolume = tileMass / tileVolume;

		float Volume { get { return size.x * size.y * size.z; } }

		public float Mass { get { return Volume * massPerVolume; } }

		/// <summary>
		/// position is the corner the size extends from: position (0,0,0) with size (2,4,2) gives
		/// centre (1,2,1).
		/// </summary>
		public Vector3 Center { get { return position + size * 0.5f; } }

		public Vector3 position;
		public bool alignPosition;
		public Vector3 size;
		public bool alignSize;
	}
}
