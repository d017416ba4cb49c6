/*
 * Turns a requested jump direction into a grid step and raises MoveBrickInWorldDirection with it
 * and the current modifier state. Up and Down are sent as fixed world vectors. The four horizontal
 * directions can first be turned about the world up axis by the camera's aligned angle, so Forward
 * follows the view. Nothing is sent unless the delegator is registered, which OnEnableEx does, and
 * each send happens inside an undo group handle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZALVETIA.Essentials;
using ZALVETIA.GameSDK.PlayerInput.Rewired;
using ZALVETIA.Undo;
using UnityEngine;

public class BrickJump_InputDelegator : AInputDelegator_Rewired
{
	public enum JumpDirection
	{
		Up,
		Down,
		Left,
		Forward,
		Right,
		Back
	}

	/// <summary>
	/// Unit grid offsets for each direction: x is left and right, y is up and down, z is forward
	/// and back.
	/// </summary>
	public static Dictionary<JumpDirection, Vector3Int> JumpDirectionVector = new Dictionary<JumpDirection, Vector3Int>
	{
		{
			JumpDirection.Up,
			new Vector3Int(0, 1, 0)
		},
		{
			JumpDirection.Down,
			new Vector3Int(0, -1, 0)
		},
		{
			JumpDirection.Left,
			new Vector3Int(-1, 0, 0)
		},
		{
			JumpDirection.Forward,
			new Vector3Int(0, 0, 1)
		},
		{
			JumpDirection.Right,
			new Vector3Int(1, 0, 0)
		},
		{
			JumpDirection.Back,
			new Vector3Int(0, 0, -1)
		}
	};

	[Injected]
	private IBinding<bool> modifierBinding;

	[SerializeField]
	private string modifierBindingName;

	private Camera camera;

	public event Action<Vector3Int, bool> MoveBrickInWorldDirection;

	protected override IEnumerable AwakeEx()
	{
		// The modifier binding is resolved by its serialized name; every MoveBrick call reads its
		// Data as the second event argument.
		yield return InitializationBehaviour.WaitAll(base.AwakeEx(), GetService(out modifierBinding, modifierBindingName));
	}

	protected override void OnEnableEx()
	{
		base.OnEnableEx();
		Register();
		// Cached on each enable and read only when rotateToViewSpace is set.
		camera = Camera.main;
	}

	public void MoveBrick(JumpDirection jumpDirection, bool rotateToViewSpace)
	{
		if (base.IsRegistered)
		{
			// The handle is disposed when the block exits, including the early return for vertical
			// jumps, so listener changes fall inside the group.
			using (ChangeHistory.UndoGroupHandle undoGroupHandle = ChangeHistory.GetUndoGroupHandle())
			{
				if (jumpDirection == JumpDirection.Up || jumpDirection == JumpDirection.Down)
				{
					this.MoveBrickInWorldDirection?.Invoke(JumpDirectionVector[jumpDirection], modifierBinding.Data);
					return;
				}
				Vector3Int value = JumpDirectionVector[jumpDirection];
				if (rotateToViewSpace)
				{
					// AlignRotation reduces the camera rotation to an angle about world up; if it
					// returned 90, Forward (0,0,1) would become (1,0,0), and rounding brings
					// floating error back to whole cells.
					value = Vector3Int.RoundToInt(Quaternion.AngleAxis(TelroDex.LegoGrid.AlignRotation(camera.transform.rotation), Vector3.up) * (Vector3)value);
				}
				this.MoveBrickInWorldDirection?.Invoke(value, modifierBinding.Data);
			}
		}
	}
}
