/*
 * Places a target Transform, or this object's own Transform when none is set, at the constrained
 * pose read from a Pose binding. It moves on OnServiceChanged. When
 * changeImmediateOnBindingDataChanged is set, it also moves on each data-changed event while the
 * source is bound. It subscribes in OnEnableEx and unsubscribes in OnDisableEx.
 */
using ZALVETIA.Essentials;
using UnityEngine;


public class PoseBindingGameObjectPositioner : InitializationBehaviour<IBinding<Pose>>
{
	[SerializeField]
	private Transform target;
	[SerializeField]
	private ConstraintPose constraint = ConstraintPose.Default;

	[SerializeField, Tooltip("True: Changed immediate when binding changes.\nFalse: Change in next DependencySynchronizer.RunQueue")]
	private bool changeImmediateOnBindingDataChanged;

	protected override void OnEnableEx()
	{
		base.OnEnableEx();

		source.OnDataChanged += Source_OnDataChanged;
	}

	protected override void OnDisableEx()
	{
		base.OnDisableEx();

		// IsNull treats a destroyed Unity object as null, so unsubscribing is skipped then.
		if (source.IsNull()) return;

		source.OnDataChanged -= Source_OnDataChanged;
	}

	protected override void OnServiceChanged()
	{
		var pose = constraint.Constrain(source.Data);
		(target != null ? target : transform).SetPositionAndRotation(pose.position, pose.rotation);
	}

	private void Source_OnDataChanged(bool wasBoundBefore)
	{
		if (!changeImmediateOnBindingDataChanged || !source.IsBound) return;

		var pose = constraint.Constrain(source.Data);
		(target != null ? target : transform).SetPositionAndRotation(pose.position, pose.rotation);
	}
}
