/*
 * Reduces a brick's transform to a canonical grid position and rotation based on its rotational
 * symmetry. Asymmetric bricks keep their rounded position and their actual rotation. Four-fold
 * bricks get identity rotation. Two-fold bricks get identity or a 90° yaw, depending on whether
 * their right axis runs more along x or along z. The position is shifted to match: the pivot is
 * projected along the stud-aligned axes, then the unrotated or 90°-rotated pivot is subtracted, so
 * placements that look the same give the same position. Unknown symmetry values throw.
 */
using UnityEngine;

namespace TelroDex
{
	public static class RotationalSymmetryTransformationNormalizer
	{
		public static void Normalize(Brick brick, out Vector3Int position, out Quaternion rotation)
		{
			position = GetPosition(brick);
			rotation = GetRotation(brick);
		}

		static Vector3Int GetPosition(Brick brick)
		{
			var transform = brick.transform;

			var transformPosition = Vector3Int.RoundToInt(transform.position);

			var rotation = transform.rotation;
			var brickConfiguration = brick.BrickConfiguration;

			var centerPivot = brickConfiguration.CenterPivot;
			// Only the horizontal pivot is used, since every case here turns the brick about the
			// vertical axis.
			centerPivot.y = 0;
			var studRotation = LegoGrid.AlignRotation(rotation);
			var right = LegoGrid.RotateDirection(new Vector3Int(1, 0, 0), studRotation);
			var forward = LegoGrid.RotateDirection(new Vector3Int(0, 0, 1), studRotation);
			// With identity rotation, right is x and forward is z, so this is the position plus
			// the pivot. The four-fold result then equals the rounded position itself.
			var projectedStudPosition = transformPosition + right * centerPivot.x + forward * centerPivot.z;

			switch (brickConfiguration.RotationalSymmetry)
			{
				case RotationalSymmetry.None:
				{
					return Vector3Int.RoundToInt(transform.position);
				}
				case RotationalSymmetry.TwoFold:
				{
					// The same x-versus-z test appears in GetRotation, so position and rotation
					// choose the same branch. A tie goes to the unrotated branch in both methods.
					if (Mathf.Abs(right.x) < Mathf.Abs(right.z))
					{
						return projectedStudPosition - LegoGrid.RotateDirection(centerPivot, 90);
					}
					else
					{
						return projectedStudPosition - centerPivot;
					}
				}
				case RotationalSymmetry.FourFold:
				{
					return projectedStudPosition - centerPivot;
				}
				default:
				{
					throw new System.NotImplementedException();
				}
			}
		}

		static Quaternion GetRotation(Brick brick)
		{
			var transform = brick.transform;
			switch (brick.BrickConfiguration.RotationalSymmetry)
			{
				case RotationalSymmetry.None:
				{
					return transform.rotation;
				}
				case RotationalSymmetry.TwoFold:
				{
					var right = transform.right;
					// Ties where |x| equals |z| pick identity, matching the else branch of
					// GetPosition.
					if (Mathf.Abs(right.x) >= Mathf.Abs(right.z))
					{
						return Quaternion.identity;
					}
					else
					{
						return Quaternion.Euler(0, 90, 0);
					}
				}
				case RotationalSymmetry.FourFold:
				{
					return Quaternion.identity;
				}
				default:
				{
					throw new System.NotImplementedException();
				}
			}
		}
	}
}
