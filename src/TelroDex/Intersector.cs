/*
 * Answers grid-based collision questions for bricks. CreateGlobalBox turns each of a brick's box
 * colliders into an axis-aligned integer box, which is shrunk by extentsEpsilon. That box is
 * tested against the brick collision layer with non-allocating overlap and box-cast calls, which
 * write into the shared RaycastCache arrays. Hits on the brick itself or on an ignored set are
 * skipped. On top of this it reports whether a group is blocked, finds the grid step that moves a
 * group to a free place, and measures the grid distance to the nearest face along a direction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.Math;
using UnityEngine;

namespace TelroDex
{
	public static class Intersector
	{
		/// <summary>
		/// A quarter of the grid height; subtracting it from every extent keeps boxes that only
		/// share a face from counting as overlapping.
		/// </summary>
		private static readonly int       intersectionTestTolerance = LegoGrid.quarterGridSize.y;
		public static readonly Vector3Int extentsEpsilon = new Vector3Int(intersectionTestTolerance, intersectionTestTolerance, intersectionTestTolerance);

		public static bool OverlapBrick(Brick brick, Vector3Int brickPosition, int brickRotation,
			IEnumerable<Brick> ignoredBricks)
		{
			foreach (BoxCollider boxCollider in brick.BoxColliders)
			{
				var globalBox = CreateGlobalBox(brick, boxCollider, brickPosition, brickRotation);
				globalBox.extents -= extentsEpsilon;

				// Results go into the shared RaycastCache.colliders buffer, so hits beyond its
				// length are dropped and the next query overwrites it.
				int numOverlaps = Physics.OverlapBoxNonAlloc(globalBox.center, globalBox.extents, RaycastCache.colliders,
					Quaternion.identity, Config_Lego.BrickCollisionLayerMask);

				for (int i = 0; i < numOverlaps; i++)
				{
					var otherBrick = RaycastCache.colliders[i].GetComponentInParent<Brick>();
					// A collider with no Brick parent yields null and counts as a hit unless the
					// ignored set contains null.
					if (otherBrick != null && otherBrick == brick)
						continue;
					if (ignoredBricks != null && ignoredBricks.Contains(otherBrick))
						continue;

					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Same test as above, but also flags any collider without a Brick parent. The method
		/// returns at the first counted hit, so hasHitEnvironment covers only colliders examined up
		/// to then.
		/// </summary>
		public static bool OverlapBrick(Brick brick, Vector3Int brickPosition, int brickRotation,
			IList<Brick> ignoredBricks, out bool hasHitEnvironment)
		{
			hasHitEnvironment = false;
			foreach (BoxCollider boxCollider in brick.BoxColliders)
			{
				var globalBox = CreateGlobalBox(brick, boxCollider, brickPosition, brickRotation);
				globalBox.extents -= extentsEpsilon;

				int numOverlaps = Physics.OverlapBoxNonAlloc(globalBox.center, globalBox.extents, RaycastCache.colliders,
					Quaternion.identity, Config_Lego.BrickCollisionLayerMask);

				for (int i = 0; i < numOverlaps; i++)
				{
					var otherBrick = RaycastCache.colliders[i].GetComponentInParent<Brick>();
					if (otherBrick == null)
						hasHitEnvironment = true;
					if (otherBrick != null && otherBrick == brick)
						continue;
					if (ignoredBricks != null && ignoredBricks.Contains(otherBrick))
						continue;

					return true;
				}
			}
			return false;
		}

		public static bool BrickCast(Brick brick, Vector3 worldOffset, IEnumerable<Brick> ignoredBricks)
		{
			float   maxDistance = worldOffset.magnitude;
			Vector3 normalized  = worldOffset.normalized;

			foreach (BoxCollider boxCollider in brick.BoxColliders)
			{
				// The box starts from the brick's current spot-space position and rotation, and
				// the cast runs along the offset's direction for its full length.
				var globalBox = CreateGlobalBox(brick, boxCollider, brick.ConstructionSpotSpacePosition, brick.ConstructionSpotSpaceRotation);
				globalBox.extents -= extentsEpsilon;

				int numHits = Physics.BoxCastNonAlloc(globalBox.center, globalBox.extents, normalized, RaycastCache.raycastHits,
					Quaternion.identity, maxDistance, Config_Lego.BrickCollisionLayerMask);
				for (int i = 0; i < numHits; i++)
				{
					RaycastHit raycastHit = RaycastCache.raycastHits[i];
					var otherBrick = raycastHit.collider.GetComponentInParent<Brick>();
					if (otherBrick != null && otherBrick == brick)
						continue;
					if (ignoredBricks != null && ignoredBricks.Contains(otherBrick))
						continue;

					return true;
				}
			}
			return false;
		}

		public static int BoxCast(GlobalBox globalBox, Vector3 direction, float distance, RaycastHit[] raycastHits)
		{
			int numHits = Physics.BoxCastNonAlloc(globalBox.center, globalBox.extents, direction, raycastHits,
				Quaternion.identity, distance, Config_Lego.BrickCollisionLayerMask);
			// Only the first numHits entries are sorted, with RaycastHitComparer;
			// ProjectColliderBox walks them in this order and stops at the first hit it accepts.
			Array.Sort(raycastHits, 0, numHits, RaycastHitComparer.instance);
			return numHits;
		}

		/// <summary>
		/// Rounds the collider centre into brick-local space. It rotates the spot-space position by
		/// the spot's aligned rotation and the local centre by spot plus brick rotation, then adds
		/// both to the rounded spot position. Half extents come from size times lossyScale, rounded
		/// and rotated by RotateSize. Example: size (4,2,4) at unit scale gives half extents
		/// (2,1,2). Because everything is integer, the box is snapped to whole units.
		/// </summary>
		public static GlobalBox CreateGlobalBox(Brick brick, BoxCollider boxCollider, Vector3Int constructionSpotSpacePosition,
			int constructionSpotSpaceRotation)
		{
			Transform transform = boxCollider.transform;
			
			Vector3 lossyScale = transform.lossyScale;
			Vector3 worldCenter = transform.TransformPoint(boxCollider.center);
			Vector3Int brickSpaceCenter = Vector3Int.RoundToInt(brick.transform.InverseTransformPoint(worldCenter));
			Vector3 halfExtents = Vector3.Scale(lossyScale, boxCollider.size) / 2f;
			Transform constructionSpotTransform = brick.ConstructionSpot.transform;
			Vector3Int worldConstructionSpotCenter = Vector3Int.RoundToInt(constructionSpotTransform.position);
			int alignedConstructionSpotRotation = LegoGrid.AlignRotation(constructionSpotTransform.rotation);
			Vector3Int globalCenter = worldConstructionSpotCenter
				+ LegoGrid.RotateDirection(constructionSpotSpacePosition, alignedConstructionSpotRotation)
				+ LegoGrid.RotateDirection(brickSpaceCenter, alignedConstructionSpotRotation + constructionSpotSpaceRotation);
			Vector3Int globalExtents = LegoGrid.RotateSize(Vector3Int.RoundToInt(halfExtents), alignedConstructionSpotRotation + constructionSpotSpaceRotation);

			return new GlobalBox
			{
				center = globalCenter,
				extents = globalExtents,
			};
		}

		public static bool IsBlockedInDirection(IEnumerable<Brick> bricks, Vector3 direction)
		{
			// A 1000-unit offset stands in for an unlimited cast.
			return IsBlockedInOffset(bricks, direction * 1000f);
		}

		public static bool IsBlockedInOffset(IEnumerable<Brick> bricks, Vector3 offset)
		{
			bool anyRaycastHit = false;
			foreach (var brick in bricks)
			{
				// Each brick ignores the whole group, so bricks moving together never block one
				// another; |= keeps casting after a hit.
				anyRaycastHit |= BrickCast(brick, offset, bricks);
			}
			return anyRaycastHit;
		}

		/// <summary>
		/// Moves the group one grid step at a time (direction scaled by gridSize) and returns the
		/// first offset at which no brick overlaps. Each brick's bounds are clamped into the spot
		/// and its position re-aligned before the test. Example: direction (1,0,0) tries
		/// 1×gridStep, then 2×gridStep, and so on. The returned offset excludes clampOffset;
		/// wasClamped reports clamping on the returning step. goingThroughEnvironment accumulates
		/// over every step tried.
		/// </summary>
		public static Vector3Int GetTeleportOffset(Vector3Int direction, IList<Brick> bricks, 
			TransformLegoGridBounds constructionSpotBounds, out bool wasClamped, out bool goingThroughEnvironment)
		{
			int counter = 1;
			Vector3Int gridSize = LegoGrid.gridSize;
			var gridStep = Vector3Int.Scale(direction, gridSize);
			goingThroughEnvironment = false;

			Vector3Int brickOffset;
			while (true)
			{
				brickOffset = counter * gridStep;
				wasClamped = false;

				bool anyOverlap = false;
				foreach (var brick in bricks)
				{
					var globalPosition = brick.ConstructionSpotSpacePosition + brickOffset;
					globalPosition = LegoGrid.AlignWithGrid(globalPosition);
					var brickBounds = BrickBoundsHelper.Transform(brick.BrickConfiguration.LocalBounds,
						globalPosition, brick.ConstructionSpotSpaceRotation);
					Vector3Int clampOffset;
					wasClamped |= constructionSpotBounds.ClampToBounds(brickBounds, out clampOffset);
					globalPosition = LegoGrid.AlignWithGrid(globalPosition + clampOffset);
					anyOverlap |= OverlapBrick(brick, globalPosition, brick.ConstructionSpotSpaceRotation, bricks, out bool hasHitEnvironment);
					goingThroughEnvironment |= hasHitEnvironment;
					// Remaining bricks are skipped after the first overlap, so wasClamped covers
					// only bricks checked so far.
					if (anyOverlap)
						break;
				}
				if (!anyOverlap)
					break;

				// An overlapping step that also needed clamping ends the search with a zero
				// offset.
				if (wasClamped)
					return Vector3Int.zero;

				counter++;
			}

			return brickOffset;
		}

		/// <summary>
		/// Projects each collider box and keeps a result when it is nearer or has a higher Mode
		/// value. If every box hits nothing, distanceAlongAxis stays int.MaxValue and the mode
		/// stays at the enum default. Up-stud checking is switched on here.
		/// </summary>
		public static FaceProjectionResult GetClosestFaceProjectionResult(Brick brick, Vector3Int position, int rotation, 
			Vector3 direction, IEnumerable<Brick> ignoredBricks = null)
		{
			var closestResult = new FaceProjectionResult { distanceAlongAxis = int.MaxValue };
			foreach (BoxCollider boxCollider in brick.BoxColliders)
			{
				var globalBox = CreateGlobalBox(brick, boxCollider, position, rotation);
				globalBox.extents -= extentsEpsilon;
				var result = ProjectColliderBox(direction, globalBox, brick, ignoredBricks, true);
				if (result.mode != FaceProjectionResult.Mode.HitNothing)
				{
					if (result.distanceAlongAxis < closestResult.distanceAlongAxis || result.mode > closestResult.mode)
						closestResult = result;
				}
			}

			return closestResult;
		}

		/// <summary>
		/// Applies offset to every brick, ignores the whole group, and keeps the smallest distance;
		/// only distance is compared here, not mode.
		/// </summary>
		public static FaceProjectionResult GetClosestFaceProjectionResult(IEnumerable<Brick> bricks, Vector3Int offset, Vector3Int direction)
		{
			var closestResult = new FaceProjectionResult { distanceAlongAxis = int.MaxValue };
			foreach (var brick in bricks)
			{
				var position = brick.ConstructionSpotSpacePosition + offset;
				var rotation = brick.ConstructionSpotSpaceRotation;
				var result = GetClosestFaceProjectionResult(brick, position, rotation, direction, bricks);
				if (result.distanceAlongAxis < closestResult.distanceAlongAxis)
					closestResult = result;
			}

			return closestResult;
		}

		/// <summary>
		/// Casts with no distance limit and looks only at the first hit that is neither
		/// ignoredBrick nor in ignoredBricks. A hit nearer than one grid height counts as touching.
		/// An upward cast with checkUpStuds downgrades it to not connected when the hit has no
		/// Brick or when no stud positions match. A farther hit gives HitFace with a grid distance.
		/// </summary>
		private static FaceProjectionResult ProjectColliderBox(Vector3 direction, GlobalBox globalBox, Brick ignoredBrick, 
			IEnumerable<Brick> ignoredBricks, bool checkUpStuds = false)
		{
			var result = new FaceProjectionResult
			{
				mode = FaceProjectionResult.Mode.HitNothing,
			};
			RaycastHit[] raycastHits = RaycastCache.raycastHits;
			int numHits = BoxCast(globalBox, direction, float.MaxValue, raycastHits);
			for (var j = 0; j < numHits; j++)
			{
				RaycastHit raycastHit = raycastHits[j];
				var otherBrick = raycastHit.collider.GetComponentInParent<Brick>();
				if (otherBrick != null && otherBrick == ignoredBrick)
					continue;
				if (ignoredBricks != null && ignoredBricks.Contains(otherBrick))
					continue;
				var gridSize = LegoGrid.gridSize;
				result.collider = raycastHit.collider;
				if (raycastHit.distance < gridSize.y)
				{
					result.mode = FaceProjectionResult.Mode.CurrentlyTouching;
					using (TordeRelProfiling.Profile("Intersector.CheckUpStudConnection"))
					{
						if (direction == Vector3.up & checkUpStuds)
						{
							if (otherBrick == null)
							{
								result.mode = FaceProjectionResult.Mode.CurrentlyTouchingNotConnected;
								break;
							}
							Transform brickTransform = otherBrick.transform;
							// Studs are moved to world space and rounded, so they count as joined
							// only when they land on the same integer point.
							var ourStuds = ignoredBrick.BrickConfiguration.UpStuds.studs
								.Select(x => Vector3Int.RoundToInt(ignoredBrick.transform.TransformPoint(x)));
							var otherBrickStuds = otherBrick.BrickConfiguration.DownStuds.studs
								.Select(x => Vector3Int.RoundToInt(brickTransform.transform.TransformPoint(x)));
							if (!ourStuds.Intersect(otherBrickStuds).Any())
								result.mode = FaceProjectionResult.Mode.CurrentlyTouchingNotConnected;
						}
					}
					break;
				}
				else
				{
					// Snaps the distance to grid-height steps, then along the direction to the
					// grid, giving an integer distance.
					Vector3Int gridDistance = LegoGrid.AlignWithGrid((int)NumberHelper.Round(raycastHit.distance, gridSize.y) * direction);
					// A single distance lets GetClosestFaceProjectionResult compare hits from
					// different colliders and bricks.
					result.distanceAlongAxis = LegoGrid.ManhattanLength(gridDistance);
					result.mode = FaceProjectionResult.Mode.HitFace;
					break;
				}
			}

			return result;
		}
	}
}
