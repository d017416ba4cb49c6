/*
 * Decides whether enough checked bricks lie inside the grid region placed around active reference
 * bricks, and publishes the result through a bool binding. UpdateIsFulfilled must be called from
 * outside. IsFulfilled only reads the binding, so it reflects the latest call. The configuration
 * supplies both brick lists and the required count. It also supplies flags that let each checked
 * brick count only once and limit each reference brick to one checked brick.
 */
using System.Collections;
using System.Collections.Generic;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.Math;
using UnityEngine;
using UnityEngine.Serialization;

namespace TelroDex
{
    public class SpatialRelationChecker : InitializationBehaviour
    {
        #region Dependencies

        [Injected] private SpatialRelationConfiguration spatialRelationConfiguration;
        [Injected] private RootBinding<bool> isFulfilledBinding;

        [SerializeField, FormerlySerializedAs("fulfilledBindingName")]
        private string isFulfilledBindingName;
        #endregion

        #region State

        private readonly List<Brick> checkedBricks = new List<Brick>();
        private readonly List<Brick> referenceBricks = new List<Brick>();

        #endregion

        #region Lifetime

        protected override IEnumerable AwakeEx()
        {
            yield return WaitAll(
                base.AwakeEx(),
                base.GetService(out spatialRelationConfiguration),
                base.GetService(out isFulfilledBinding, name: isFulfilledBindingName));
        }

        #endregion

        #region State

        public bool IsFulfilled => isFulfilledBinding.Data;

        #endregion

        #region Operations

        public void UpdateIsFulfilled()
        {
            isFulfilledBinding.SetImmediate(EvaluateIsFulfilled());
        }

        private bool EvaluateIsFulfilled()
        {
            referenceBricks.Clear();
            checkedBricks.Clear();

            spatialRelationConfiguration.GetReferenceBrickInstances(referenceBricks);
            spatialRelationConfiguration.GetCheckedBrickInstances(checkedBricks);

            // An empty list on either side fails at once, even when the required count is zero.
            if (referenceBricks.Count == 0 || checkedBricks.Count == 0)
            {
                return false; // early exit -> not fulfilled
            }

            int required = spatialRelationConfiguration.Count;
            int satisfiedCount = 0;

            foreach (var referenceBrick in referenceBricks)
            {
                if (referenceBrick.IsBrickActive)
                {
                    // update all of this to be able to use it later on
                    spatialRelationConfiguration.UpdateGridBoundsPosition(referenceBrick);

                    // Read only after UpdateGridBoundsPosition has moved the configured region to
                    // this reference brick.
                    var bounds = spatialRelationConfiguration.TransformLegoGridBounds;

                    // Iterates backwards so that RemoveAt on a claimed brick does not skip the
                    // next one.
                    for (int i = checkedBricks.Count - 1; i >= 0; i--)
                    {
                        var checkedBrick = checkedBricks[i];

                        if (checkedBrick.IsBrickActive)
                        {
                            if (BoundsIntHelper.Contains(bounds.ConstructionSpotBoundsInt, checkedBrick.Bounds_CS))
                            {
                                satisfiedCount++;

                                if (spatialRelationConfiguration.IsRelationVisualizedWithLines)
                                {
                                    // The debug line lasts three seconds and ignores depth.
                                    Debug.DrawLine(checkedBrick.WorldPosition, referenceBrick.WorldPosition, Color.white, 3, false);
                                }

                                // Claiming stops one checked brick from counting for several
                                // references. With two references, one checked brick inside both
                                // and a required count of 2, the result is true without claiming
                                // and false with it.
                                if (spatialRelationConfiguration.IsCheckedBrickClaimedByReferenceBrick)
                                {
                                    checkedBricks.RemoveAt(i);
                                }

                                // Stops after the first hit for this reference and leaves the
                                // remaining checked bricks for later references.
                                if (spatialRelationConfiguration.IsReferenceBrickLimitedToOneCheckedBrick)
                                {
                                    break;
                                }
                            }

                            if (satisfiedCount >= required)
                            {
                                return true; // early exit once we fulfilled the required amount
                            }
                        }
                    }
                }
            }

            return satisfiedCount >= required;
        }

        #endregion

    }
}
