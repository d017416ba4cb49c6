using UnityEngine;

namespace TelroDex
{
	[CreateAssetMenu(fileName = "StandInPhysicsPropertiesConfigurationContainer", menuName = "ScriptableObjects/StandInPhysicsPropertiesConfiguration/StandInPhysicsPropertiesConfigurationContainer")]
	public class StandInPhysicsPropertiesConfigurationContainer : ScriptableObject
	{
		public const string path = "Assets/Project/Configuration/StandInPhysicsPropertiesConfigurationContainer.asset";

		[SerializeField] StandInPhysicsPropertiesConfiguration[] configurations = { };
	}
}
