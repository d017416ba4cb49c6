using UnityEngine;

namespace TelroDex
{
	/// <summary>
	/// Preconfigured stand in <see cref="PhysicsProperties"/> for common brick types.
	/// </summary>
	public abstract class StandInPhysicsPropertiesConfiguration : ScriptableObject
	{
	}
}
