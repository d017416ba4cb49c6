/*
 * Drags a single brick around the selected construction spot under the cursor, and moves groups of
 * bricks by keyed steps or jumps. BeginTranslate records the grab offsets, the cursor planes and
 * an undo snapshot in the shared TranslateInfo, and locks ChangeHistory. TranslateBrick is then
 * called repeatedly: it projects the snapped cursor onto a plane, grid-aligns the target and, if
 * the target overlaps, searches back from the full offset for a free position. EndTranslate drops
 * the brick onto the face below and submits the snapshot, while Cancel restores the start pose.
 * MoveOrTeleportSelectedBricks runs without a drag session but resets the cursor-plane fields, so
 * a later drag starts at the new height.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TelroDex;
using ZALVETIA.AudioToolkit;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.Math;
using ZALVETIA.GameSDK;
using ZALVETIA.GameSDK.Cursor;
using ZALVETIA.InstructionMachine;
using ZALVETIA.Undo;
using UnityEngine;

/// <summary>
/// Acts as a cursor manipulator and as the brick translation delegator. All drag state lives in
/// fields, so only one drag can run at a time; BeginTranslate enforces this by rejecting calls
/// while meta is valid.
/// </summary>
public class BrickTranslator2 : ACursorPositionManipulator, IBrickTranslationDelegator
{
	[SerializeField] string brickJumpUpAudioId = "Brick_JumpUp";
	[SerializeField] string brickJumpDownAudioId = "Brick_JumpDown";
	[SerializeField] string brickStepUpAudioId = "Brick_StepUp";
	[SerializeField] string brickStepDownAudioId = "Brick_StepDown";
	/// <summary>
	/// Chooses whether an overlapping drag target first tries positions raised above the obstacle
	/// before the plain step-back search. The raised search never runs while the y axis is locked.
	/// </summary>
	[SerializeField] BlockedPositionBehaviourEnum blockedPositionBehaviour;
	/// <summary>
	/// Maps the horizontal drag length to how far above the brick's top the raised search may go.
	/// It is only read when the flag below is set.
	/// </summary>
	[SerializeField] AnimationCurve tryPlaceOnTopBeforeStepTowardsLimitHeightByRubberBandLengthCurve;
	[SerializeField] bool tryPlaceOnTopBeforeStepTowardsLimitHeightByRubberBandLength = true;
	/// <summary>
	/// Minimum extra height added above the brick top for the raised search, even when the curve
	/// yields less.
	/// </summary>
	[SerializeField] int tryPlaceOnTopBeforeStepTowardsLimitHeightByRubberBandLengthMinStepHeight = 24;
	[Injected] CursorPositionSnapper cursorPositionSnapper;
	[Injected] IBinding<ConstructionSpot> selectedConstructionSpotBinding;
	[SerializeField] string selectedConstructionSpotBindingName;

	/// <summary>
	/// Hides the inherited camera member. It is assigned from Camera.main on each enable and used
	/// for every cursor ray.
	/// </summary>
	new Camera camera;

	/// <summary>
	/// Horizontal plane the cursor ray is projected onto. It starts at the grab height and moves to
	/// any top face the cursor hits.
	/// </summary>
	Plane originalCursorPlane;
	Plane movedBrickFloorPlane;
	/// <summary>
	/// Per-frame copy of originalCursorPlane that may be raised to a side-face hit or to a far
	/// bounds wall. Only the y-unlocked path resets it.
	/// </summary>
	Plane adjustedCursorPlane;
	/// <summary>
	/// XZ offset from the cursor's hit on the cursor plane to the grid-aligned grab point. It is
	/// added back each frame so the brick does not jump when the drag starts, and it is zeroed once
	/// the cursor lands on a top face.
	/// </summary>
	Vector2 cursorPlaneCursorXZOffsetFromLegoGrid;
	/// <summary>
	/// Lowest grid-aligned floor height the dragged brick may take; side-face placements are
	/// clamped to it.
	/// </summary>
	int movedBrickYMin;
	int newBrickPositionY;
	RaycastHit hitPoint;
	Vector3 cursorPlaneHitPosition;

	/// <summary>
	/// Single reused session object; its Valid state is what marks a drag as running.
	/// </summary>
	TranslateInfo meta = new TranslateInfo();
	/// <summary>
	/// Holds the far bounds walls found by GetFacingPlanes. boundsPlanesCnt says how many entries
	/// are current, and the gizmos read both.
	/// </summary>
	Plane[] boundsPlanesHelper = new Plane[3];
	int boundsPlanesCnt;


	/// <summary>
	/// One drag session: the manipulation data, the start pose used for cancelling, the grab
	/// offset, the undo snapshot, and whether this session still holds the ChangeHistory lock.
	/// </summary>
	public class TranslateInfo
	{
		bool _valid;
		bool _changeHistoryLock;

		public BrickHandlerMeta ManipulationMeta { get; set; }

		public Vector3Int BrickStartPosition { get; private set; }
		public int BrickStartRotation { get; private set; }

		/// <summary>
		/// Needs both the session flag and the manipulation data to be valid, so invalid
		/// ManipulationMeta also makes the session invalid.
		/// </summary>
		public bool Valid { get { if (!_valid) { return false; } return ManipulationMeta.Valid; } }

		public Brick Brick
		{
			get { return ManipulationMeta.Brick; }
		}

		/// <summary>
		/// Grab point offset from the brick's floor origin, in the brick's own unrotated frame.
		/// </summary>
		public Vector2Int MovedBrickOffsetXZ_LS { get; set; }

		public Vector3Int MovedBrickOffsetXZ_CS
		{
			// Rotates the stored offset by the brick's current rotation about up and rounds it, so
			// the offset follows rotations made during the drag. For example, with rotation 90 an
			// offset of (8, 0) gives (0, 0, -8).
			get { return Vector3Int.RoundToInt((Quaternion.AngleAxis(Brick.ConstructionSpotSpaceRotation, Vector3.up)) * new Vector3(MovedBrickOffsetXZ_LS.x, 0, MovedBrickOffsetXZ_LS.y)); }
		}

		/// <summary>
		/// Starts a session. It locks ChangeHistory and sets the flag so the lock is released at
		/// most once, then captures the start pose. The given undo command is kept only when it has
		/// a Spot; otherwise the brick's spot is snapshotted as it is now, before any movement.
		/// </summary>
		public void Init(BrickHandlerMeta manipulationMeta, SaveCurrentConstructionSpotStateCommand optionalUndoCommand)
		{
			_valid = true;
			_changeHistoryLock = true;
			ChangeHistory.Lock();

			ManipulationMeta = manipulationMeta;

			MovedBrickOffsetXZ_LS = default(Vector2Int);

			BrickStartPosition = Brick.ConstructionSpotSpacePosition;
			BrickStartRotation = Brick.ConstructionSpotSpaceRotation;
			undoCommand = (optionalUndoCommand.Spot != null) ? optionalUndoCommand : SaveCurrentConstructionSpotStateCommand.CreateFromCurrentSpotState(Brick.ConstructionSpot);
		}

		/// <summary>
		/// Pre-move snapshot; EndTranslate submits it to ChangeHistory only if the pose changed.
		/// </summary>
		public IChangeHistoryCommand undoCommand;

		/// <summary>
		/// Idempotent; ending the session also releases the ChangeHistory lock if this session
		/// still holds it.
		/// </summary>
		public void Invalidate()
		{
			if (!_valid) { return; }
			_valid = false;
			UnlockChangeHistory();
		}

		/// <summary>
		/// The flag guard means the repeated calls from EndTranslate, Invalidate and
		/// BeginTranslate's safety catch unlock ChangeHistory only once per Init.
		/// </summary>
		public void UnlockChangeHistory()
		{
			if (_changeHistoryLock)
			{
				_changeHistoryLock = false;
				ChangeHistory.Unlock();
			}
		}
	}

	/// <summary>
	/// One axis of a candidate move: a unit direction and a non-negative step count. The three
	/// instances are sorted and reordered so the search loops can treat their slots as first,
	/// second and third axis.
	/// </summary>
	private class MoveHelper
	{
		public Vector3Int direction;
		public int steps;

		public Vector3Int GetOffset(int offsetSteps)
		{
			// Vector3Int multiplication is component-wise, so this gives steps times the cell size
			// on the one nonzero axis. For example, 3 steps along -x give (-3 * gridSize.x, 0, 0).
			return offsetSteps * direction * LegoGrid.gridSize;
		}

		internal static MoveHelperComparerF2N FarthestToNearestDistancePerAxisComparer = new MoveHelperComparerF2N();

		internal class MoveHelperComparerF2N : IComparer
		{
			public int Compare(object x, object y)
			{
				MoveHelper xh = x as MoveHelper;
				MoveHelper yh = y as MoveHelper;
				// Negating the squared-length comparison makes Array.Sort order the helpers from
				// the longest axis offset to the shortest.
				return -1 * xh.GetOffset(xh.steps).sqrMagnitude.CompareTo(yh.GetOffset(yh.steps).sqrMagnitude);
			}
		}

		internal void Init(Vector3Int direction, int steps)
		{
			this.direction = direction;
			this.steps = steps;
		}
	}
	/// <summary>
	/// Reused every frame. Sorting permutes this array, so TranslateBrick re-Inits slots 0, 1 and 2
	/// as x, y and z before each search.
	/// </summary>
	MoveHelper[] moveHelper = new[]
		{
			new MoveHelper(),
			new MoveHelper(),
			new MoveHelper()
		};

	/// <summary>
	/// Scratch list passed as the ignore list to both face projections in EndTranslate; it is
	/// filled and cleared within that call.
	/// </summary>
	List<Brick> ignoredBricks = new List<Brick>(1);

	#region Properties

	public event Action<IEnumerable<Brick>> TranslateStarted;
	public event IBrickTranslationDelegator.TranslateUpdatedCallback TranslateUpdated;
	public event IBrickTranslationDelegator.TranslateEndedCallback TranslateEnded;

	public override bool Active
	{
		get { return true; }
	}

	/// <summary>
	/// Registered as a cursor manipulator, but it leaves the cursor position unchanged and reports
	/// no manipulation.
	/// </summary>
	public override bool Perform(Vector2 cursorPosition_SS, out Vector2 cursorPosition_SS_Manipulated)
	{
		cursorPosition_SS_Manipulated = cursorPosition_SS;
		return false;
	}

	public void Cancel()
	{
		if (!meta.Valid) { return; }
		CancelTranslate();
	}

	public TranslateInfo Meta { get { return meta; } }

	#endregion

	#region Unity

	/// <summary>
	/// Initialization waits for the base class, the construction spot binding looked up by the
	/// configured name, and the cursor snapper.
	/// </summary>
	protected override IEnumerable AwakeEx()
	{
		yield return InitializationBehaviour.WaitAll
				(
					base.AwakeEx(),
					GetService<IBinding<ConstructionSpot>>(out selectedConstructionSpotBinding, selectedConstructionSpotBindingName),
					GetService(out cursorPositionSnapper)
				);
	}

	protected override void OnEnableEx()
	{
		base.OnEnableEx();
		camera = Camera.main;
	}
	#endregion

	#region Methods

	/// <summary>
	/// Starts a drag of the brick in manipulationMeta. It returns false if the data is invalid, a
	/// drag is already running, or any manipulation lock is held by something other than
	/// BrickMoving_InputDelegator; the safety unlock is the only side effect in that case.
	/// </summary>
	public bool BeginTranslate(BrickHandlerMeta manipulationMeta, SaveCurrentConstructionSpotStateCommand optionalUndoCommand = default)
	{
		// Safety catch ensuring that ChangeHistory is unlocked even in case of unexpected states or errors.
		meta.UnlockChangeHistory();

		if (!manipulationMeta.Valid) { return false; }

		if
			(
				meta.Valid
				||
				ElementManipulationLock.LockedBy.Any(x => x.GetType() != typeof(BrickMoving_InputDelegator))
			)
		{
			return false;
		}

		// Init must come first, because the offsets below read meta.Brick and
		// meta.ManipulationMeta.
		meta.Init(manipulationMeta, optionalUndoCommand);
		originalCursorPlane = new Plane(Vector3.up, manipulationMeta.InitialManipulationPosition_WS);
		float distance;
		// Plane.Raycast fails for a ray parallel to the plane or pointing away from it; that case
		// is only logged.
		if (!originalCursorPlane.Raycast(manipulationMeta.CursorRay, out distance)) { CSDebug.LogError("Ray hit nothing! Begin_Translate", this); }
		adjustedCursorPlane = originalCursorPlane;
		Vector3 cursorPlaneVisionOfInitialBrickPosition = manipulationMeta.CursorRay.origin + manipulationMeta.CursorRay.direction * distance;
		// XZ offset from where the cursor meets the grab-height plane to the grid-aligned grab
		// point. Later cursor hits add it back so the brick keeps its position relative to the
		// cursor.
		cursorPlaneCursorXZOffsetFromLegoGrid = Vector3Helper.XZ(meta.ManipulationMeta.InitialAlignedManipulationPosition_WS - cursorPlaneVisionOfInitialBrickPosition);
		// Undoes the brick's rotation so the grab offset is stored in the brick's own frame;
		// MovedBrickOffsetXZ_CS reapplies the current rotation each frame.
		meta.MovedBrickOffsetXZ_LS = Vector2Int.RoundToInt(Vector3Helper.XZ(Quaternion.Inverse(Quaternion.AngleAxis(meta.Brick.ConstructionSpotSpaceRotation, Vector3.up)) * (meta.ManipulationMeta.InitialAlignedManipulationPosition_WS - meta.Brick.WorldPosition_Floor)));
		movedBrickFloorPlane = new Plane(Vector3.up, meta.Brick.WorldPosition_Floor);
		if (!movedBrickFloorPlane.Raycast(manipulationMeta.CursorRay, out distance)) { CSDebug.LogError("Ray hit nothing! Begin_Tanslate", this); }
		// Initial floor limit: the grid-aligned y where the cursor ray meets the brick's floor
		// plane.
		movedBrickYMin = LegoGrid.AlignWithGrid(manipulationMeta.CursorRay.origin + manipulationMeta.CursorRay.direction * distance).y;
		newBrickPositionY = movedBrickYMin;

		TranslateStarted?.Invoke(manipulationMeta.Brick.Yield());

		return true;
	}

	/// <summary>
	/// Per-frame drag step. It projects the snapped cursor onto a horizontal plane, which is
	/// recomputed from brick hits and far bounds walls unless yAxisLocked. The hit becomes a
	/// grid-aligned target clamped into the spot, and the brick moves there or, if that overlaps,
	/// to the first free search candidate. The drag is cancelled if the spot binding is lost.
	/// </summary>
	public void TranslateBrick(bool yAxisLocked)
	{
		if (!Meta.Valid) { return; }

		if (!selectedConstructionSpotBinding.IsBound)
		{
			CancelTranslate();
			return;
		}

		Ray ray = camera.ScreenPointToRay(cursorPositionSnapper.SnappedCursorPosition_SS);

		Vector3Int boundsOrigin = meta.Brick.WorldPosition_Floor;
		// The floor plane is placed at movedBrickYMin under the brick, so the brick raycast range
		// is measured to the drag's lowest height.
		boundsOrigin.y = movedBrickYMin;
		movedBrickFloorPlane = new Plane(Vector3.up, boundsOrigin);
		float distance;
		// With no hit, distance falls back to the far clip plane so the brick raycast still has a
		// range.
		if (!movedBrickFloorPlane.Raycast(ray, out distance)) { distance = camera.farClipPlane; }

		Vector2 initialPlanedManipulationPosition = cursorPlaneCursorXZOffsetFromLegoGrid;

		// Converts an offset given in construction-spot space to world space, then refreshes the
		// brick's build-volume and no-build-volume state.
		void MoveBrick(Vector3Int offset)
		{
			meta.Brick.WorldPosition_Floor += Vector3Int.RoundToInt(selectedConstructionSpotBinding.Data.transform.TransformVector(offset));
			meta.Brick.UpdateBuildVolumeIntersection();
			NoBuildVolumeIntersectionUpdater.UpdateNoBuildVolumeIntersection(meta.Brick, meta.Brick.ConstructionSpot.ActiveBricks);
		}

		BoundsInt constructionSpotBounds = selectedConstructionSpotBinding.Data.Bounds.WorldBoundsInt;
		Ray toFacingPlaneRay = ray;
		if (!yAxisLocked)
		{
			// With the y axis unlocked, the height is recomputed from scratch each frame, starting
			// from the floor limit and the unraised cursor plane.
			newBrickPositionY = movedBrickYMin;
			adjustedCursorPlane = originalCursorPlane;
			distance = Mathf.Min(distance, camera.farClipPlane);
			// Clearing leaves no hits from earlier calls in the shared cache.
			Array.Clear(RaycastCache.raycastHits, 0, RaycastCache.raycastHits.Length);

			int hitCnt;
			hitCnt = Physics.RaycastNonAlloc(ray, RaycastCache.raycastHits, distance - 0.1f, Config_Lego.BrickCollisionLayerMask);
			Array.Sort(RaycastCache.raycastHits, RaycastCache.RaycastHitDistanceComparison);
			hitPoint = new RaycastHit();
			// Takes the first hit that is neither on the dragged brick nor outside the spot's
			// vertical bounds. A hit with a slanted normal still ends the loop but changes no
			// plane.
			for (int i = 0; i < hitCnt; i++)
			{
				RaycastHit hitInfo = RaycastCache.raycastHits[i];
				Brick hitBrick = hitInfo.collider.GetComponentInParent<Brick>();
				if (hitBrick != null && hitBrick == meta.Brick) { continue; }
				if (hitInfo.point.y < constructionSpotBounds.min.y) { continue; }
				if (hitInfo.point.y > constructionSpotBounds.max.y) { continue; }
				// Upward-facing hit (dot with up above 0.99): the brick goes on that top face. The
				// cursor plane moves to the hit height, the grab offsets are dropped, and the
				// floor limit rises with it.
				if (1 - Vector3.Dot(Vector3.up, hitInfo.normal) < 0.01f)
				{
					originalCursorPlane = new Plane(Vector3.up, hitInfo.point);
					adjustedCursorPlane = originalCursorPlane;
					movedBrickYMin = LegoGrid.AlignWithGrid(hitInfo.point).y;
					initialPlanedManipulationPosition = Vector2.zero;
					cursorPlaneCursorXZOffsetFromLegoGrid = Vector2.zero;
					newBrickPositionY = LegoGrid.FloorToGrid(hitInfo.point).y;
				}
				else if (Mathf.Abs(Vector3.Dot(Vector3.up, hitInfo.normal)) < 0.01f)
				{
					// Vertical side-face hit: the cursor plane moves to the hit height. The ray is
					// re-aimed through a point half a cell out from the face, so the target lands
					// in front of the face rather than inside it.
					adjustedCursorPlane = new Plane(Vector3.up, hitInfo.point);
					toFacingPlaneRay = camera.ScreenPointToRay(camera.WorldToScreenPoint(hitInfo.point + Vector3.Scale(hitInfo.normal, LegoGrid.halfGridSize)));
					Vector3 newPlanePos = hitInfo.point;
					// Lowers the hit by the brick's pivot height above its floor plus the grab
					// point's local height, so the grabbed point rather than the floor sits at the
					// hit. The result never goes below movedBrickYMin.
					newPlanePos.y -= (meta.Brick.WorldPosition.y - meta.Brick.WorldPosition_Floor.y + meta.ManipulationMeta.AlignedManipulationPosition_LS.y);
					newBrickPositionY = Mathf.Max(LegoGrid.FloorToGrid(newPlanePos).y, movedBrickYMin);
				}
				hitPoint = hitInfo;
				break;
			}

			// If the cursor ray reaches a far bounds wall above the current cursor plane, the
			// plane is raised to that point. This makes the brick climb the wall instead of
			// running past the spot.
			boundsPlanesCnt = GetFacingPlanes(constructionSpotBounds, toFacingPlaneRay.direction, boundsPlanesHelper);
			float distanceToClosestPlane = Single.PositiveInfinity;
			for (int i = 0; i < boundsPlanesCnt; i++)
			{
				Plane facingPlane = boundsPlanesHelper[i];
				float planeDist;
				facingPlane.Raycast(toFacingPlaneRay, out planeDist);
				if (planeDist < distanceToClosestPlane)
				{
					distanceToClosestPlane = planeDist;
				}
			}

			Vector3 hitFacingBoundsPlane = toFacingPlaneRay.origin + toFacingPlaneRay.direction * distanceToClosestPlane;
			// For a horizontal plane built through a point, distance is minus that point's y, so
			// this compares heights.
			if (hitFacingBoundsPlane.y > adjustedCursorPlane.distance * -1)
			{
				adjustedCursorPlane = new Plane(Vector3.up, hitFacingBoundsPlane);
				newBrickPositionY = LegoGrid.FloorToGrid(hitFacingBoundsPlane).y;
			}
		}

		// On a miss, the plane is pushed 2000 units in the ray's vertical direction (down for a
		// descending ray, up otherwise) and tried once more. A second miss logs an error and skips
		// this frame.
		if (!adjustedCursorPlane.Raycast(toFacingPlaneRay, out float dist))
		{
			adjustedCursorPlane.distance -= 2000 * (toFacingPlaneRay.direction.y < 0 ? -1 : 1);
			if (!adjustedCursorPlane.Raycast(toFacingPlaneRay, out dist))
			{
				CSDebug.LogError("Raycast hit nothing!", this);
				return;
			}
		}

		dist = Mathf.Min(dist, camera.farClipPlane);

		cursorPlaneHitPosition = toFacingPlaneRay.origin + toFacingPlaneRay.direction * dist;
		// Re-adds the grab offset; it is zero after a top-face hit.
		Vector2 newBrickPosition_XZ = Vector3Helper.XZ(cursorPlaneHitPosition) + initialPlanedManipulationPosition;

		// Grid-aligns the target and removes the grab point offset, so the result is the brick's
		// floor origin.
		Vector3Int newBrickPosition_WS = LegoGrid.AlignWithGrid(new Vector3(newBrickPosition_XZ.x, newBrickPositionY, newBrickPosition_XZ.y)) - meta.MovedBrickOffsetXZ_CS;

		//Set it to the offset from the previous "cumulative" stepping
		Vector3Int newBrickPositionOffset_WS = newBrickPosition_WS - meta.Brick.WorldPosition_Floor;


		Vector3Int newBrickPositionOffset_CS = Vector3Int.RoundToInt(selectedConstructionSpotBinding.Data.transform.InverseTransformVector(newBrickPositionOffset_WS));

		BoundsInt movedBounds = BrickBoundsHelper.Transform(meta.Brick.BrickConfiguration.LocalBounds, meta.Brick.ConstructionSpotSpacePosition + newBrickPositionOffset_CS, meta.Brick.ConstructionSpotSpaceRotation);
		// Pulls the moved bounds back inside the spot; the returned delta is added to the offset.
		if (selectedConstructionSpotBinding.Data.Bounds.ClampToBounds(movedBounds, out Vector3Int brickPositionDelta))
		{
			newBrickPositionOffset_CS += brickPositionDelta;
		}

		//Backup brickPosition_WS to find out whether or not it has changed
		Vector3Int originalPosition = meta.Brick.WorldPosition_Floor;
		// Every exit below, including the early returns, passes through finally, which raises the
		// update event only when the floor position changed.
		try
		{
			//Direction
			Vector3Int blocks = Vector3IntHelper.Divide(newBrickPositionOffset_CS, LegoGrid.gridSize);

			if (blocks == Vector3Int.zero)
			{
				return;
			}

			// Mathf.Sign returns 1 for 0, so an axis without movement gets a positive direction
			// and 0 steps.
			moveHelper[0].Init(Vector3Int.right * (int)Mathf.Sign(blocks.x), Mathf.Abs(blocks.x));
			moveHelper[1].Init(Vector3Int.up * (int)Mathf.Sign(blocks.y), Mathf.Abs(blocks.y));
			moveHelper[2].Init(Vector3Int.forward * (int)Mathf.Sign(blocks.z), Mathf.Abs(blocks.z));

			if (!yAxisLocked && blockedPositionBehaviour == BlockedPositionBehaviourEnum.TryPlaceOnTopBeforeStepTowards)
			{
				Vector3Int upScaledOffset;
				// If the full target is free it is used directly in the else branch; otherwise the
				// raised search starts.
				if (Overlap(moveHelper[0].steps, moveHelper[1].steps, moveHelper[2].steps, out upScaledOffset))
				{
					int minYOffsetToUpStep;
					// Ceiling for the raised search: the spot's top, lowered to the rubber-band
					// limit when that mode is on.
					minYOffsetToUpStep = selectedConstructionSpotBinding.Data.Bounds.WorldBoundsInt.yMax;
					int brickMinY = newBrickPosition_WS.y;
					// Height one row above the brick's top when it stands at the target.
					int brickTopY = brickMinY + LegoGrid.gridSize.y + meta.Brick.BrickConfiguration.LocalBounds.size.y;
					if (tryPlaceOnTopBeforeStepTowardsLimitHeightByRubberBandLength)
					{
						float horizontalMoveDistance = Vector3IntHelper.XZ(newBrickPositionOffset_WS).magnitude;
						float limitHeight = tryPlaceOnTopBeforeStepTowardsLimitHeightByRubberBandLengthCurve.Evaluate(horizontalMoveDistance);
						// Rounds the curve value to the nearest multiple of 8, with the configured
						// minimum as a floor. For example, a curve value of 50 gives 48; with the
						// default 24, a value of 10 gives 24.
						int relativeLimitHeight = brickTopY + Mathf.Max(tryPlaceOnTopBeforeStepTowardsLimitHeightByRubberBandLengthMinStepHeight, Mathf.RoundToInt(limitHeight / 8f) * 8);
						minYOffsetToUpStep = Mathf.Min(minYOffsetToUpStep, relativeLimitHeight);
					}

					// Signed vertical steps of the target plus one.
					int yMoveStepsToUp = moveHelper[1].steps * moveHelper[1].direction.y + 1;


					// Whole rows between the brick top and the ceiling; integer division drops a
					// partial row. With too few rows the raised search is skipped and only the
					// plain search runs.
					int yMoveAvailableUp = (minYOffsetToUpStep - brickTopY) / LegoGrid.gridSize.y;
					if (yMoveAvailableUp >= yMoveStepsToUp)
					{
						int minYMoveLimitLowerBound = 0;
						int minYMoveLimitUpperBound = yMoveAvailableUp - yMoveStepsToUp;

						//Sort move helpers by distance, then bring the vertical one to the front
						var yMoveHelper = moveHelper[1];
						// After this sort and the switch, slot 0 holds the vertical helper and
						// slots 1 and 2 hold the horizontal ones in farthest-first order. The
						// loops and Overlap's argument order rely on this.
						Array.Sort(moveHelper, MoveHelper.FarthestToNearestDistancePerAxisComparer);
						int newIndex = Array.IndexOf(moveHelper, yMoveHelper);
						switch (newIndex)
						{
							case 1:
								moveHelper[1] = moveHelper[0];
								moveHelper[0] = yMoveHelper;
								break;

							case 2:
								moveHelper[2] = moveHelper[1];
								moveHelper[1] = moveHelper[0];
								moveHelper[0] = yMoveHelper;
								break;

							case 0:
								break;
						}


						// In rubber-band mode the extra height starts at the highest allowed row
						// and drops one row per pass. Otherwise it is lower bound plus one while
						// the lower bound climbs. The loop stops once the lower bound passes the
						// upper.
						int yOffsetDoUpStep = minYMoveLimitUpperBound;
						bool skipFirstPlaceOnTopIteration = true;

						do
						{
							// Each pass tries horizontal step counts from the full target back
							// toward zero, with the farther axis outermost.
							for (int y = moveHelper[1].steps; y >= 0; y--)
							{
								for (int x = moveHelper[2].steps; x >= 0; x--)
								{
									// In the first pass, the purely vertical candidate is skipped
									// outright.
									if (minYMoveLimitLowerBound == 0 && y == 0 && x == 0 && yOffsetDoUpStep == minYMoveLimitUpperBound) { continue; }

									bool nextStepIsFree = false;
									if (tryPlaceOnTopBeforeStepTowardsLimitHeightByRubberBandLength)
									{
										// Adding the extra rows times the vertical direction
										// raises the candidate by that many rows for either sign:
										// steps grow when moving up and shrink when moving down.
										nextStepIsFree = Overlap(moveHelper[0].steps + yOffsetDoUpStep * moveHelper[0].direction.y, y, x, out upScaledOffset);
									}
									else
									{
										nextStepIsFree = Overlap(moveHelper[0].steps + (minYMoveLimitLowerBound + 1) * moveHelper[0].direction.y, y, x, out upScaledOffset);
									}

									// A candidate that does not overlap is taken. While
									// skipFirstPlaceOnTopIteration holds, a free purely vertical
									// candidate is passed over; the flag clears once a purely
									// vertical candidate has overlapped.
									if (!nextStepIsFree)
									{
										//The first candidate is always the same
										if (y == 0 && x == 0 && skipFirstPlaceOnTopIteration) { continue; }

										Vector3Int validUpOffset = upScaledOffset;
										if (tryPlaceOnTopBeforeStepTowardsLimitHeightByRubberBandLength)
										{
											// Lowers the free candidate row by row while it stays
											// free and above the lower bound, keeping the lowest
											// free height found.
											while (--yOffsetDoUpStep >= minYMoveLimitLowerBound && !Overlap(moveHelper[0].steps + yOffsetDoUpStep * moveHelper[0].direction.y, y, x, out upScaledOffset))
											{
												validUpOffset = upScaledOffset;
											}
										}
										MoveBrick(validUpOffset);
										return;
									}
									else if (y == 0 && x == 0)
									{
										skipFirstPlaceOnTopIteration = false;
									}
								}
							}

							if (tryPlaceOnTopBeforeStepTowardsLimitHeightByRubberBandLength)
							{
								yOffsetDoUpStep--;
							}
							else
							{
								minYMoveLimitLowerBound++;
							}
						} while (minYMoveLimitLowerBound <= yOffsetDoUpStep);
					}
				}
				else
				{
					MoveBrick(upScaledOffset);
					return;
				}
			}

			// Plain search: helpers sorted farthest first, step counts tried from the full offset
			// downward with the longest axis outermost. The first non-overlapping candidate is
			// taken; if none is free, the brick stays where it is.
			Array.Sort(moveHelper, MoveHelper.FarthestToNearestDistancePerAxisComparer);
			// for candidate move X,Y,Z <=> eg: 8,1,8 => X,Z,Y <=> 8,8,1
			for (int x = moveHelper[0].steps; x >= 0; x--)
			{
				for (int y = moveHelper[1].steps; y >= 0; y--)
				{
					for (int z = moveHelper[2].steps; z >= 0; z--)
					{
						// This case is already checked in clamping
						if (x == 0 && y == 0 && z == 0)
						{
							break;
						}

						if (!Overlap(x, y, z, out Vector3Int offset))
						{
							MoveBrick(offset);
							return;
						}
					}
				}
			}
		}
		finally
		{
			// Only an actual move is reported; the instruction event marks moves made with the y
			// axis locked.
			if (originalPosition != meta.Brick.WorldPosition_Floor)
			{
				if (yAxisLocked) { InstructionMachine.FireInstructionEvent("BrickMovedWithModifier"); }
				TranslateUpdated?.Invoke(meta.ManipulationMeta.Brick.Yield(), true, true);
			}
		}
	}

	/// <summary>
	/// Builds the four vertical walls of the bounds with outward normals: -z and -x through min, +z
	/// and +x through max. It keeps those whose normal points along viewDir by more than 0.2, which
	/// are the walls on the far side from the camera. Opposite normals are negations, so at most
	/// two pass.
	/// </summary>
	private int GetFacingPlanes(BoundsInt bounds, Vector3 viewDir, Plane[] results)
	{
		Vector3Int northeast = bounds.min;
		northeast.x = bounds.max.x;
		Vector3Int northwest = bounds.min;
		northwest.z = bounds.max.z;
		Vector3Int edgeNe = northeast - bounds.min;
		Vector3Int edgeNW = northwest - bounds.min;
		Vector3 normal00 = Vector3.Cross(((Vector3)edgeNe).normalized, Vector3.down);
		Vector3 normal10 = normal00 * -1;
		Vector3 normal01 = Vector3.Cross(((Vector3)edgeNW).normalized, Vector3.up);
		Vector3 normal11 = normal01 * -1;
		float dotEpsilon = 0.2f;
		int validPlanes = 0;
		if (Vector3.Dot(normal00, viewDir) > dotEpsilon) { results[validPlanes++] = new Plane(normal00, bounds.min); }
		if (Vector3.Dot(normal10, viewDir) > dotEpsilon) { results[validPlanes++] = new Plane(normal10, bounds.max); }
		if (Vector3.Dot(normal01, viewDir) > dotEpsilon) { results[validPlanes++] = new Plane(normal01, bounds.min); }
		if (validPlanes < 3 && Vector3.Dot(normal11, viewDir) > dotEpsilon) { results[validPlanes++] = new Plane(normal11, bounds.max); }

		return validPlanes;
	}

	/// <summary>
	/// Sums each helper's offset for the given step counts in slot order and asks the intersector
	/// whether the brick, moved by that offset in spot space, overlaps. The offset is output either
	/// way.
	/// </summary>
	private bool Overlap(int firstAxisSteps, int secondAxisSteps, int thirdAxisSteps, out Vector3Int calculatedOffset)
	{
		calculatedOffset = moveHelper[0].GetOffset(firstAxisSteps) + moveHelper[1].GetOffset(secondAxisSteps) + moveHelper[2].GetOffset(thirdAxisSteps);
		return Intersector.OverlapBrick(meta.Brick, meta.Brick.ConstructionSpotSpacePosition + calculatedOffset, meta.Brick.ConstructionSpotSpaceRotation, meta.Brick.Yield());
	}

	/// <summary>
	/// Restores the start pose and ends the session as cancelled; no undo command is submitted.
	/// </summary>
	void CancelTranslate()
	{
		if (!Meta.Valid) { return; }

		meta.Brick.ConstructionSpotSpacePosition = meta.BrickStartPosition;
		meta.Brick.ConstructionSpotSpaceRotation = meta.BrickStartRotation;

		FinalizeTranslation(meta, true, true);
	}

	/// <summary>
	/// Ends a drag. Without a session it only releases any lock still held. Otherwise, unless
	/// yAxisLocked, it drops the brick onto the nearest face below when nothing touches it from
	/// above, submits the undo snapshot if the pose changed, and finalizes.
	/// </summary>
	public void EndTranslate(bool yAxisLocked)
	{
		if (!Meta.Valid)
		{
			Meta.UnlockChangeHistory();
			return;
		}

		ignoredBricks.Add(meta.Brick);

		if (!yAxisLocked)
		{
			// Drop
			FaceProjectionResult downProjectionResult = Intersector.GetClosestFaceProjectionResult(meta.Brick, meta.Brick.ConstructionSpotSpacePosition, meta.Brick.ConstructionSpotSpaceRotation, Vector3Int.down, ignoredBricks);
			FaceProjectionResult upProjectionResult = Intersector.GetClosestFaceProjectionResult(meta.Brick, meta.Brick.ConstructionSpotSpacePosition, meta.Brick.ConstructionSpotSpaceRotation, Vector3Int.up, ignoredBricks);

			if (downProjectionResult.mode == FaceProjectionResult.Mode.HitFace && upProjectionResult.mode != FaceProjectionResult.Mode.CurrentlyTouching)
			{
				DropBricks(downProjectionResult);
			}
		}

		ignoredBricks.Clear();

		if (meta.Brick.ConstructionSpotSpacePosition != meta.BrickStartPosition || meta.Brick.ConstructionSpotSpaceRotation != meta.BrickStartRotation)
		{
			//Unlock ChangeHistory and Execute undo command
			meta.UnlockChangeHistory();
			ChangeHistory.PerformCommand(meta.undoCommand);
		}

		if (yAxisLocked) { InstructionMachine.FireInstructionEvent("BrickMoveEndedWithModifier"); }

		FinalizeTranslation(meta, true);
	}

	/// <summary>
	/// Moves the brick down by the projected distance, grid-aligned and clamped so its bounds stay
	/// inside the spot, then reports the update.
	/// </summary>
	private void DropBricks(FaceProjectionResult downProjectionResult)
	{
		Brick brick = meta.Brick;
		Vector3Int downOffset = LegoGrid.AlignWithGrid(Vector3.down * downProjectionResult.distanceAlongAxis);
		BoundsInt bounds = BrickBoundsHelper.Transform(brick.BrickConfiguration.LocalBounds, brick.ConstructionSpotSpacePosition + downOffset, brick.ConstructionSpotSpaceRotation);

		if (selectedConstructionSpotBinding.Data.Bounds.ClampToBounds(bounds, out Vector3Int delta))
		{
			downOffset += delta;
		}

		brick.ConstructionSpotSpacePosition = brick.ConstructionSpotSpacePosition + downOffset;

		TranslateUpdated?.Invoke(brick.Yield(), true, true);
	}

	/// <summary>
	/// The parameter shadows the meta field. Invalidation happens before TranslateEnded fires, so
	/// listeners already see the session as invalid, though the brick is still reachable through
	/// ManipulationMeta.
	/// </summary>
	void FinalizeTranslation(TranslateInfo meta, bool invalidateMeta, bool cancelled = false)
	{
		meta.Brick.UpdateBuildVolumeIntersection();
		NoBuildVolumeIntersectionUpdater.UpdateNoBuildVolumeIntersection(meta.Brick, meta.Brick.ConstructionSpot.ActiveBricks);

		if (invalidateMeta)
		{
			meta.Invalidate();
		}

		TranslateEnded?.Invoke(meta.ManipulationMeta.Brick.Yield(), cancelled);
	}

	/// <summary>
	/// Keyed move of a set of bricks in one direction; returns whether they moved. The first
	/// brick's spot defines the grid axes and the bounds used for every brick.
	/// </summary>
	public bool MoveOrTeleportSelectedBricks(Vector3Int direction_WS, bool stepped, IEnumerable<Brick> bricks)
	{
		// Direction expressed in the spot's local axes, rounded to integers.
		Vector3Int dirInGrid = Vector3Int.RoundToInt(bricks.First().ConstructionSpot.transform.InverseTransformDirection(direction_WS));

		FaceProjectionResult faceProjection = Intersector.GetClosestFaceProjectionResult(bricks, Vector3Int.zero, direction_WS);

		Vector3Int offset;
		bool nonVerticalMovement = Mathf.Abs(Vector3.Dot(direction_WS, Vector3.up)) < 0.01f;
		// A horizontal, non-stepped move whose projection mode is ClosestFaceTooFar or later first
		// shifts the bricks one cell sideways, then tries a non-stepped move up. If that fails the
		// shift is undone. The recursive call is vertical, so it cannot re-enter this branch.
		if (faceProjection.mode >= FaceProjectionResult.Mode.ClosestFaceTooFar && nonVerticalMovement && !stepped)
		{
			offset = dirInGrid * LegoGrid.gridSize.x;
			//Try a step up
			foreach (var brick in bricks)
			{
				brick.ConstructionSpotSpacePosition += offset;
			}
			bool result = MoveOrTeleportSelectedBricks(Vector3Int.up, false, bricks);
			if (!result)
			{
				foreach (var brick in bricks)
				{
					brick.ConstructionSpotSpacePosition -= offset;
				}
			}
			return result;
		}

		// A vertical non-stepped move with a face already touching in that direction fails.
		if (!nonVerticalMovement && !stepped && faceProjection.mode == FaceProjectionResult.Mode.CurrentlyTouching)
		{
			//Blocked horizontal up-/downwards
			BrickErrorHandler.instance.ShowBrickError(bricks);
			return false;
		}

		//No special handling of brick position and rotation: Move to "free" location.
		if (faceProjection.mode >= FaceProjectionResult.Mode.ClosestFaceTooFar && Intersector.IsBlockedInDirection(bricks, direction_WS))
		{
			// The bricks skip ahead to the first free position in that direction. Audio and the
			// instruction event are raised only for straight up or down.
			if (TeleportToOtherSide(dirInGrid, bricks))
			{
				foreach (var brick in bricks)
				{
					brick.UpdateBuildVolumeIntersection();
				}
				NoBuildVolumeIntersectionUpdater.UpdateNoBuildVolumeIntersection(bricks, bricks.First().ConstructionSpot.ActiveBricks);

				if (direction_WS == Vector3Int.up)
				{
					AudioController.Play(brickJumpUpAudioId, bricks.FirstOrDefault().WorldPosition);
				}
				else if (direction_WS == Vector3Int.down)
				{
					AudioController.Play(brickJumpDownAudioId, bricks.FirstOrDefault().WorldPosition);
				}
				if (direction_WS == Vector3Int.up || direction_WS == Vector3Int.down)
				{
					InstructionMachine.FireInstructionEvent(stepped ? "BrickSteppedUpOrDown" : "BrickMovedUpOrDown");
				}
				return true;
			}
			else
			{
				BrickErrorHandler.instance.ShowBrickError(bricks);
				return false;
			}
		}
		else
		{
			if (dirInGrid == Vector3Int.up || dirInGrid == Vector3Int.down)
			{
				// A non-stepped vertical move goes the full distance to the nearest face, or to the
				// spot's bounds when there is none; a stepped one goes a single grid row.
				offset = dirInGrid * (stepped ? LegoGrid.gridSize.y
					: faceProjection.mode == FaceProjectionResult.Mode.HitNothing ? selectedConstructionSpotBinding.Data.Bounds.ConstructionSpotBoundsInt.size.y
					: faceProjection.distanceAlongAxis);
			}
			else
			{
				// Horizontal moves always go one cell, using the x cell size.
				offset = dirInGrid * LegoGrid.gridSize.x;
			}
		}

		BoundsInt bounds = BrickBoundsHelper.GetBounds(bricks);

		// Clamps the shifted group bounds into the spot; if the clamp cancels the whole offset,
		// the move is rejected.
		bounds.position += offset;
		if (selectedConstructionSpotBinding.Data.Bounds.ClampToBounds(bounds, out Vector3Int delta))
		{
			offset += delta;
		}
		if (offset == Vector3Int.zero)
		{
			BrickErrorHandler.instance.ShowBrickError(bricks);
			return false;
		}
		foreach (var brick in bricks)
		{
			brick.ConstructionSpotSpacePosition += offset;
		}
		NoBuildVolumeIntersectionUpdater.UpdateNoBuildVolumeIntersection(bricks, bricks.First().ConstructionSpot.ActiveBricks);

		TranslateUpdated?.Invoke(bricks, true, true);

		// Resets the drag planes to the first brick's new floor height so a following drag starts
		// there.
		movedBrickYMin = bricks.First().WorldPosition_Floor.y;
		newBrickPositionY = movedBrickYMin;
		originalCursorPlane = new Plane(Vector3.up, Vector3.up * movedBrickYMin);
		adjustedCursorPlane = originalCursorPlane;

		if (dirInGrid == Vector3.up)
		{
			if (!stepped)
			{
				AudioController.Play(brickJumpUpAudioId, bricks.FirstOrDefault().WorldPosition);
			}
			else
			{
				AudioController.Play(brickStepUpAudioId, bricks.FirstOrDefault().WorldPosition);
			}
		}
		else
		{
			if (!stepped)
			{
				AudioController.Play(brickJumpDownAudioId, bricks.FirstOrDefault().WorldPosition);
			}
			else
			{
				AudioController.Play(brickStepDownAudioId, bricks.FirstOrDefault().WorldPosition);
			}
		}

		InstructionMachine.FireInstructionEvent(stepped ? "BrickSteppedUpOrDown" : "BrickMovedUpOrDown");

		return true;

	}

	/// <summary>
	/// Tries one, two, three or more cells ahead until no brick overlaps at its candidate position.
	/// It fails as soon as any brick would leave the spot bounds, which also ends the loop. On
	/// success all bricks shift by the same grid-aligned offset.
	/// </summary>
	private bool TeleportToOtherSide(Vector3 direction, IEnumerable<Brick> bricks)
	{
		int steps = 1;
		Vector3 multiplier = Vector3.Scale(direction, LegoGrid.gridSize);
		Vector3 offset;
		while (true)
		{
			offset = steps * multiplier;
			bool isOutOfBounds = false, isOverlapping = false;
			foreach (var brick in bricks)
			{
				Vector3 pos_CS = brick.ConstructionSpotSpacePosition + offset;
				pos_CS = LegoGrid.AlignWithGrid(pos_CS);
				BoundsInt bounds = BrickBoundsHelper.Transform(brick.BrickConfiguration.LocalBounds, Vector3Int.RoundToInt(pos_CS), brick.ConstructionSpotSpaceRotation);
				isOutOfBounds = selectedConstructionSpotBinding.Data.Bounds.ClampToBounds(bounds, out var delta);
				if (isOutOfBounds) { break; }

				pos_CS = LegoGrid.AlignWithGrid(pos_CS + delta);
				isOverlapping = Intersector.OverlapBrick(brick, Vector3Int.RoundToInt(pos_CS), brick.ConstructionSpotSpaceRotation, bricks);
				if (isOverlapping) { break; }
			}
			if (isOutOfBounds)
			{
				return false;
			}
			if (!isOverlapping)
			{
				break;
			}
			steps += 1;
		}

		foreach (var brick in bricks)
		{
			brick.ConstructionSpotSpacePosition = LegoGrid.AlignWithGrid(brick.ConstructionSpotSpacePosition + offset);
		}

		TranslateUpdated?.Invoke(bricks, true, true);
		return true;
	}
	#endregion

	public enum BlockedPositionBehaviourEnum
	{
		StepTowards,
		TryPlaceOnTopBeforeStepTowards
	}

	// Gizmos
	private void OnDrawGizmosSelected()
	{
		// Play-mode debug drawing of the cursor plane and the stored far bounds walls, plus,
		// during a drag, a one-cell cube at the aligned manipulation point. Drawing is batched and
		// committed at the end.
		if (!Application.isPlaying) { return; }
		if (meta.Brick == null) { return; }

		//Draw closest point on cursor plane
		SortedGizmos.color = new Color(1, 1, 1, 0.4f);
		SortedGizmos.DrawCube(originalCursorPlane.ClosestPointOnPlane(meta.Brick.WorldPosition_Floor), new Vector3(200, 1, 200));

		for (int i = 0; i < boundsPlanesCnt; i++)
		{
			Plane boundsPlane = boundsPlanesHelper[i];
			SortedGizmos.color = new Color(1, 1, 0, 0.4f);
			SortedGizmos.DrawCube(boundsPlane.ClosestPointOnPlane(meta.Brick.WorldPosition_Floor), Quaternion.FromToRotation(Vector3.up, boundsPlane.normal) * new Vector3(1000, 1, 1000));
		}

		//Draw brick
		if (meta.Valid)
		{
			SortedGizmos.color = new Color(1, 0, 0, 1.0f);
			Vector3 alignedPos = meta.ManipulationMeta.CurrentAlignedManipulationPosition_WS;
			Vector3 normal = Vector3.up;
			SortedGizmos.DrawCube(alignedPos + normal * LegoGrid.halfGridSize.y, LegoGrid.gridSize);
		}
		SortedGizmos.BatchCommit();
	}
}
