using System;
using UnityEngine;

/// <summary>
/// Per-axis locks for a pose: a locked position axis is set to zero and a locked rotation axis
/// to an angle of zero. Default locks nothing.
/// </summary>
[Serializable]
public struct ConstraintPose
{
	public static ConstraintPose Default => new ConstraintPose();

	[SerializeField]
	private bool lockPositionX, lockPositionY, lockPositionZ;
	[SerializeField]
	private bool lockRotationX, lockRotationY, lockRotationZ;

	public Pose Constrain(Pose pose)
	{
		Vector3 position = pose.position;
		if (lockPositionX) position.x = 0;
		if (lockPositionY) position.y = 0;
		if (lockPositionZ) position.z = 0;

		if (!lockRotationX && !lockRotationY && !lockRotationZ)
		{
			return new Pose(position, pose.rotation);
		}

		Vector3 euler = pose.rotation.eulerAngles;
		if (lockRotationX) euler.x = 0;
		if (lockRotationY) euler.y = 0;
		if (lockRotationZ) euler.z = 0;
		return new Pose(position, Quaternion.Euler(euler));
	}
}
