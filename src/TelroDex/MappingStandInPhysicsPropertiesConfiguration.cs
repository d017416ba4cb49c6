using UnityEngine;
using UnityEngine.Serialization;

namespace TelroDex
{
	/// <summary>
	/// Select a brick which physics properties will be used instead of the stand in properties.
	/// </summary>
	[CreateAssetMenu(fileName = "MappingStandInPhysicsPropertiesConfiguration", menuName = "ScriptableObjects/StandInPhysicsPropertiesConfiguration/Implementations/MappingStandInPhysicsPropertiesConfiguration")]
	public class MappingStandInPhysicsPropertiesConfiguration : StandInPhysicsPropertiesConfiguration
	{
		[SerializeField]
		[FormerlySerializedAs("brickId")]
		string partId;

		[SerializeField]
		[Tooltip("The physics properties of this part will be used instead.")]
		[FormerlySerializedAs("brickIdToUseInstead")]
		string partIdToUseInstead;

		[SerializeField] Vector3Int position;

		/// <summary>
		/// Degrees; the Range attribute bounds only the inspector slider and does not enforce
		/// quarter steps.
		/// </summary>
		[SerializeField]
		[Range(0, 270)]
		int rotation;
	}
}
