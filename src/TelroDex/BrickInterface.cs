/*
 * Builds a grid of interface cells from this object's footprint and tracks whether the studs of
 * surrounding bricks cover each cell. AwakeEx waits for the injected ConstructionSpot and then
 * runs Initialize. Initialize splits the lossy scale into whole grid cells and stores each cell in
 * construction-spot space. In play mode it also spawns one animated marker per cell.
 * UpdateFulfilled receives world-space stud sets, maps every stored cell back to world space, and
 * lets each cell's PositionObjectReferences compute its state and drive its animator. Fulfilled is
 * true only when every cell is covered in all required directions.
 */
using System.Collections;
using System.Collections.Generic;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.Math;
using UnityEngine;

namespace TelroDex
{
    public class BrickInterface : InitializationBehaviour
    {

        #region Nested Types

        /// <summary>
        /// Flags can be combined. A value of zero requires no direction, which makes
        /// _UpdateFulfilled return true at once.
        /// </summary>
        [System.Flags]
        public enum InterfaceDirection
        {
            BuildBeneath = 1,
            BuildAbove = 2
        }

        #endregion

        #region Serialized

        /// <summary>
        /// Its local scale is divided out when Initialize computes the cell positions.
        /// </summary>
        [SerializeField] private Transform scaleRootTransform;
        [SerializeField] private GameObject interfacePositionPrefab;
        [SerializeField] private Transform interfacePositionsParent;

        [Injected] private ConstructionSpot constructionSpot;

        [SerializeField] private InterfaceDirection _directions = InterfaceDirection.BuildAbove;
        public InterfaceDirection Directions => _directions;

        public Transform ScaleRootTransform => scaleRootTransform;
        /// <summary>
        /// Unity's Object-to-bool conversion makes this return the field while it is set or the
        /// game is running. Only in edit mode with no injected spot does it look up the parent
        /// ConstructionSpot and cache it.
        /// </summary>
        private ConstructionSpot ConstructionSpot => constructionSpot || Application.isPlaying ? constructionSpot : constructionSpot = this.GetComponentInParent<ConstructionSpot>();

        #endregion

        #region State

        // stored as construction-local space postions.
        private List<Vector3Int> positions_CS;

        /// <summary>
        /// Keyed by cell index, which equals the position's index in positions_CS because both are
        /// filled in the same x-then-z order. It is only created in play mode.
        /// </summary>
        private Dictionary<int, PositionObjectReferences> objectReferences;

        /// <summary>
        /// Holds the result of the last UpdateFulfilled call and stays false until one has run.
        /// </summary>
        public bool Fulfilled { get; private set; }

        #endregion

        #region Lifetime

        protected override IEnumerable AwakeEx()
        {
            // Initialize needs the injected ConstructionSpot, so it runs only after the base awake
            // and the service lookup have both completed.
            yield return WaitAll(base.AwakeEx(), base.GetService(out constructionSpot));
            Initialize();
        }

        #endregion

        #region Initialization

        private void Initialize()
        {
            // In play mode the cells are built only once; in edit mode each call rebuilds them.
            if (Application.isPlaying && positions_CS != null)
                return;

            // init positions
            Vector3 buildingAreaScale = this.transform.lossyScale.Divide(LegoGrid.gridSize);

            // Abs accepts mirrored, negative scales and rounding absorbs float error. For example,
            // a lossy scale of 3 grid sizes in x and 2 in z gives 6 cells; y is not used.
            int xScale = Mathf.RoundToInt(Mathf.Abs(buildingAreaScale.x));
            int zScale = Mathf.RoundToInt(Mathf.Abs(buildingAreaScale.z));

            // calculate the amount of instances to create by multiplying the x and z scale
            int count = xScale * zScale;

            //create the local positions
            positions_CS = new List<Vector3Int>(count);

            if (Application.isPlaying)
            {
                objectReferences = new Dictionary<int, PositionObjectReferences>(count);
            }

            using (Initializer.Lock())
            {
                // loop over the x and z scales and create instances in a loop
                for (int x = 0; x < xScale; x++)
                {
                    // The index x * zScale + z equals the cell's position in positions_CS. The
                    // grid offset is divided by the scale root's local scale before TransformPoint
                    // applies that scale, so cells stay one grid step apart in world space. The
                    // rounded world point is then stored relative to the ConstructionSpot, and
                    // _UpdateFulfilled rebuilds world positions from the spot's current transform.
                    for (int z = 0; z < zScale; z++)
                    {
                        // get the array index by multiplying the x index by the z array size and adding the z index
                        int index = x * zScale + z;

                        // get the world position for this array index, the same way as it's calculated in the brigde
                        Vector3Int LDrawCell_WS = Vector3Int.RoundToInt(ScaleRootTransform.TransformPoint(Vector3IntHelper.Divide(new Vector3Int(x, 0, z) * LegoGrid.gridSize, ScaleRootTransform.localScale)));

                        // transform the world position to this GameObject's space
                        Vector3Int LDrawCell_CS = Vector3Int.RoundToInt(ConstructionSpot.transform.InverseTransformPoint(LDrawCell_WS));

                        //optional// create save the local position
                        positions_CS.Add(LDrawCell_CS);

                        if (Application.isPlaying)
                        {
                            // only instantiate the prefab if it has a value
                            if (interfacePositionPrefab != null)
                            {
                                // Each marker is parented under interfacePositionsParent and
                                // placed at the cell's world position. Its Animator, if present,
                                // displays the cell's fulfilment state.
                                var instance = GameObjectHelper.Instantiate(interfacePositionPrefab, interfacePositionsParent, null, null, null, null, ActivationType.Activate);
                                instance.transform.position = LDrawCell_WS; //in this case, placing it at the world position
                                var animator = instance.GetComponent<Animator>();
                                var pos = new PositionObjectReferences(instance, animator);

                                objectReferences.Add(index, pos);
                            }
                            else //dummy instance, no instance to create but we know it must be fulfilled
                            {
                                // A default entry has no instance and no Animator, so
                                // SetFulfillment still computes the state but skips animation.
                                objectReferences.Add(index, default);
                            }
                        }

                    }
                }
            }
        }

        #endregion

        #region Operations

        /// <summary>
        /// Expects world-space stud positions, the same space the stored cells are converted back
        /// into.
        /// </summary>
        public void UpdateFulfilled(HashSet<Vector3Int> upStudPositions_WS, HashSet<Vector3Int> downStudPositions_WS)
        {
            Fulfilled = _UpdateFulfilled(upStudPositions_WS, downStudPositions_WS);
        }
        public bool _UpdateFulfilled(HashSet<Vector3Int> upStudPositions_WS, HashSet<Vector3Int> downStudPositions_WS)
        {
            using (TordeRelProfiling.Profile("[BrickInterface] InterfaceFulfilled"))
            {
                // BuildAbove requires the cell to appear in downStudPositions_WS, and BuildBeneath
                // requires it in upStudPositions_WS.
                bool bottomAllowed = Directions.HasFlag(InterfaceDirection.BuildAbove);
                bool topAllowed = Directions.HasFlag(InterfaceDirection.BuildBeneath);

                int totalAllowed = 0;
                if (bottomAllowed) totalAllowed++;
                if (topAllowed) totalAllowed++;

                if (totalAllowed == 0)
                    return true; // no needed ls, so we are fulfilled

                bool isFulfilled = true;
                for (int i = 0; i < positions_CS.Count; i++)
                {
                    // Rounded the same way as in Initialize, so the exact HashSet lookups match
                    // integer stud positions.
                    Vector3Int LDrawCell_WS = Vector3Int.RoundToInt(ConstructionSpot.transform.TransformPoint(positions_CS[i]));

                    // A direction that is not required starts as satisfied. With only BuildAbove
                    // set, an uncovered cell is HalfFulfilled and a cell under a down stud is
                    // Fulfilled.
                    bool topFulfilled = !bottomAllowed;
                    bool bottomFulfilled = !topAllowed;

                    if (bottomAllowed)
                    {
                        if (downStudPositions_WS.Contains(LDrawCell_WS))
                            topFulfilled = true;
                    }

                    if (topAllowed)
                    {
                        if (upStudPositions_WS.Contains(LDrawCell_WS))
                            bottomFulfilled = true;
                    }

                    // Dictionary values are struct copies, so the updated copy must be written
                    // back or its FulfillmentState is lost.
                    var reference = objectReferences[i];

                    // &= still evaluates SetFulfillment for every cell after one fails, so all
                    // markers get their animation updated.
                    isFulfilled &= reference.SetFulfillment(topFulfilled, bottomFulfilled);

                    objectReferences[i] = reference;
                }

                return isFulfilled;
            }
        }
        #endregion

        #region Nested Types

        /// <summary>
        /// Pairs a per-cell marker with its current fulfilment. As a value type, changes made
        /// through a copy persist only when the copy is stored back.
        /// </summary>
        private struct PositionObjectReferences
        {
            public enum Fulfillment
            {
                Unfulfilled,
                HalfFulfilled,
                Fulfilled
            }

            const string AnimatorStateParameterName = "State";

            public GameObject Instance { get; private set; }
            public Animator Animator { get; private set; }

            public Fulfillment FulfillmentState { get; private set; }

            public PositionObjectReferences(GameObject instance, Animator animator)
            {
                Instance = instance;
                Animator = animator;
                FulfillmentState = Fulfillment.Unfulfilled;

                // Resets the State parameter of an active marker to the unfulfilled value 0.
                if (Animator.isActiveAndEnabled)
                    Animator.SetInteger(AnimatorStateParameterName, 0);
            }

            /// <summary>
            /// Counts satisfied sides: 0 gives Unfulfilled, 1 gives HalfFulfilled and 2 gives
            /// Fulfilled. Only the last returns true.
            /// </summary>
            public bool SetFulfillment(bool topFulfilled, bool bottomFulfilled)
            {
                int sum = 0;
                if (topFulfilled) sum++;
                if (bottomFulfilled) sum++;

                FulfillmentState = sum switch
                {
                    1 => Fulfillment.HalfFulfilled,
                    2 => Fulfillment.Fulfilled,
                    _ => Fulfillment.Unfulfilled
                };

                if (Animator != null)
                {
                    Animator.SetInteger(AnimatorStateParameterName, GetFulfillmentAniState(FulfillmentState, topFulfilled));
                    // Keeps the animator's state while the marker is disabled instead of resetting
                    // it.
                    Animator.keepAnimatorStateOnDisable = true;
                }

                return FulfillmentState == Fulfillment.Fulfilled;
            }

            /// <summary>
            /// Maps the state to the State parameter: 0 for unfulfilled and 3 for fulfilled. Half
            /// fulfilled gives 1 when the top side is the satisfied one, otherwise 2.
            /// </summary>
            private int GetFulfillmentAniState(Fulfillment fulfillment, bool topFulfilled)
            {
                switch (fulfillment)
                {
                    case Fulfillment.Unfulfilled:
                        return 0;
                    case Fulfillment.Fulfilled:
                        return 3;
                    default:
                        if (topFulfilled)
                            return 1;
                        return 2;
                }
            }

            /// <summary>
            /// Destroys the marker immediately and clears the reference in this copy only; the
            /// caller must store the struct back for the cleared reference to stick.
            /// </summary>
            internal void DestroyInstance()
            {
                if (Instance != null)
                    GameObjectHelper.DestroyImmediate(Instance);
                Instance = null;
            }
        }
        #endregion

    }
}
