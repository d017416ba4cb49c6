/*
 * Describes one spatial relation between a reference brick and a checked brick on a construction
 * spot. It carries options for how matches pair up (one checked brick per reference, claiming, any
 * brick), a count and debug line drawing. After awake it records the grid bounds' local pose,
 * which UpdateGridBoundsPosition later reapplies relative to a chosen reference brick instance.
 * The list getters resolve each serialized brick into the bricks that take part.
 */
using ZALVETIA.Essentials;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;


namespace TelroDex {

	public class SpatialRelationConfiguration : InitializationBehaviour {

		#region Serialized fields

		[SerializeField]
		private Brick_Base referenceBrick;

		[SerializeField]
		private Brick_Base checkedBrick;

		[SerializeField]
		private TransformLegoGridBounds transformLegoGridBounds;

		[Header("Relations (1:1, N:1, 1:M, N:M)")]

		[FormerlySerializedAs("uniqueReference")]
		[SerializeField, Tooltip("If enabled only the first matching Checked Brick is taken into account by each Reference Brick.")]
		private bool limitToOneCheckedBrick;

		[SerializeField, Tooltip("If enabled Checked Bricks are claimed by Reference Bricks and can not be taken into account by another Reference Brick.")]
		private bool claimCheckedBricks;

		[SerializeField, Tooltip("If enabled and checked brick is not set, any active brick counts as checked brick.")]
		private bool checkAnyBrick;

		[SerializeField]
		private int count = 1;

		[Header("Debug")]

		[SerializeField, Tooltip("Shows relation lines when bricks are moved.")]
		private bool visualizeRelationWithLines;

		#endregion

		#region Fields

		private ConstructionSpot constructionSpot;

		private Vector3 boundsPosition_LS;

		private Quaternion boundsRotation_LS;

		#endregion

		#region Properties

		public TransformLegoGridBounds TransformLegoGridBounds {
			get { return transformLegoGridBounds; }
		}

		public int Count {
			get { return count; }
		}

		public bool IsReferenceBrickLimitedToOneCheckedBrick {
			get { return limitToOneCheckedBrick; }
		}

		public bool IsCheckedBrickClaimedByReferenceBrick {
			get { return claimCheckedBricks; }
		}

		public bool IsRelationVisualizedWithLines {
			get { return visualizeRelationWithLines; }
		}

		private Brick _referenceBrickInstance;
		public Brick ReferenceBrickInstance {
			get {
				if (_referenceBrickInstance == null) {
					// Returns the first active brick sharing the configuration. A null result is
					// stored as well, so the search runs again on the next access.
					// constructionSpot must already be set by AwakeEx.
					return _referenceBrickInstance = constructionSpot.ActiveBricks.FirstOrDefault(
						x => x.BrickConfiguration == referenceBrick.BrickConfiguration
					);
				}
				return _referenceBrickInstance;
			}
		}
		
		private Brick _checkedBrickInstance;
		public Brick CheckedBrickInstance {
			get {
				if (_checkedBrickInstance == null) {
					return _checkedBrickInstance = constructionSpot.ActiveBricks.FirstOrDefault(
						x => x.BrickConfiguration == checkedBrick.BrickConfiguration
					);
				}
				return _checkedBrickInstance;
			}
		}

		public Brick_Base Editor_ReferenceBrick {
			get { return referenceBrick; }
		}

		public Brick_Base Editor_CheckedBrick {
			get { return checkedBrick; }
		}

		#endregion

		#region Methods

		/// <summary>
		/// The grid transform is read only after base awake, the service lookup and the bounds' own
		/// awake have all finished.
		/// </summary>
		protected override System.Collections.IEnumerable AwakeEx() {
			yield return WaitAll(
				base.AwakeEx(),
				GetService(out constructionSpot),
				WaitForServiceToAwake(transformLegoGridBounds)
			);

			// This local pose is kept as the bounds' offset from whatever reference brick
			// UpdateGridBoundsPosition is given.
			var grid = transformLegoGridBounds.transform;
			boundsPosition_LS = grid.localPosition;
			boundsRotation_LS = grid.localRotation;
		}

		public void GetCheckedBrickInstances(List<Brick> list) {
			GetBrickInstances(checkedBrick, list);
		}

		public void GetReferenceBrickInstances(List<Brick> list) {
			GetBrickInstances(referenceBrick, list);
		}

		/// <summary>
		/// Appends to the caller's list without clearing it. A concrete Brick is added as-is,
		/// without checking whether it is active.
		/// </summary>
		private void GetBrickInstances(Brick_Base brick, List<Brick> list) {

			//Check whether a brick or palette brick should be obtained.
			if (!IsPaletteBrick(brick)) {
				list.Add(brick as Brick);
				return;
			}

			// A null brick counts as a palette brick, because `is` yields false for null. With
			// checkAnyBrick, every active brick is added whatever its source.
			if (brick == null && checkAnyBrick) {
				GetPaletteBrickInstances(list);
				return;
			}

			GetPaletteBrickInstancesWithConfiguration(brick.BrickConfiguration, list);
		}

		/// <summary>
		/// True for anything that is not a concrete Brick, null included.
		/// </summary>
		public bool IsPaletteBrick(Brick_Base brick) {
			return !(brick is Brick);
		}

		private void GetPaletteBrickInstancesWithConfiguration(BrickConfiguration brickConfiguration, List<Brick> list) {
			list.AddRange(
				constructionSpot.ActiveBricks.Where(b => b.Source == Brick.BrickSource.Palette && b.BrickConfiguration == brickConfiguration)
			);
		}

		private void GetPaletteBrickInstances(List<Brick> list) {
			list.AddRange(constructionSpot.ActiveBricks);
		}

		public void UpdateGridBoundsPosition(Brick referenceBrick) {
			var referenceTransform = referenceBrick.transform;
			var boundsTransform = transformLegoGridBounds.transform;
			// For example, a reference turned 90° about Y with a stored offset rotation of
			// identity leaves the bounds turned 90°. A stored position of (1,0,0) at unit scale
			// lands at the reference position plus (0,0,-1).
			boundsTransform.rotation = referenceTransform.rotation * boundsRotation_LS;
			boundsTransform.position = referenceTransform.TransformPoint(boundsPosition_LS);
		}

		#endregion
	}
}
