/*
 * Rotates one brick by 90 degrees about a grid pivot in construction-spot space. The rotation is
 * applied only after it has been checked. Both public entry points ignore invalid meta and show an
 * error for bricks that do not allow rotation. RotateBrick raises BeforeBricksRotated, then
 * computes the pivot from the aligned manipulation position. It finds each brick's end pose by
 * rotating the brick on trial and then restoring it. SmartBrickRotator decides whether the move is
 * allowed. On success it plays a sound, fires an instruction event, records the spot state in the
 * change history, applies the poses and raises BricksRotated; otherwise it shows an error. In both
 * cases the build-volume intersections are refreshed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZALVETIA.AudioToolkit;
using ZALVETIA.Essentials;
using ZALVETIA.InstructionMachine;
using ZALVETIA.Undo;
using UnityEngine;

namespace TelroDex.Grid
{
    public class BrickRotator : InitializationBehaviour
    {
        [SerializeField]
        string RotateBrickAudioId = "Brick_Rotate";

        [Injected]
        protected IBinding<ConstructionSpot> selectedConstructionSpotBinding;

        [SerializeField]
        string selectedConstructionSpotBindingName;

        /// <summary>
        /// These lists run in parallel: the entry at index i belongs to bricks[i]. Both are cleared
        /// and refilled on every rotation.
        /// </summary>
        List<RotationConfiguration> rotationConfigurations = new List<RotationConfiguration>();

        List<Brick> bricks = new List<Brick>();

        public event Action<IEnumerable<Brick>> BeforeBricksRotated;
        public event Action<IEnumerable<Brick>> BricksRotated;

        /// <summary>
        /// The pivot is in construction-spot grid coordinates, rounded to whole cells by
        /// UpdatePivot.
        /// </summary>
        Vector3Int pivot;

        protected override IEnumerable AwakeEx()
        {
            yield return InitializationBehaviour.WaitAll(
                base.AwakeEx(),
                GetService(out selectedConstructionSpotBinding, selectedConstructionSpotBindingName)
            );
        }

        public void RotateCounterClockwise(BrickHandlerMeta meta)
        {
            if (!meta.Valid)
            {
                return;
            }

            if (!meta.Brick.allowRotation)
            {
                SingletonInitializationBehaviour<BrickErrorHandler>.instance.ShowBrickError(meta.Brick);
                return;
            }

            // Counter-clockwise is the negative angle, which also selects the other instruction
            // event name below.
            RotateBrick(-90, meta);
        }

        public void RotateClockwise(BrickHandlerMeta meta)
        {
            if (!meta.Valid)
            {
                return;
            }

            if (!meta.Brick.allowRotation)
            {
                SingletonInitializationBehaviour<BrickErrorHandler>.instance.ShowBrickError(meta.Brick);
                return;
            }

            RotateBrick(90, meta);
        }

        void RotateBrick(int angle, BrickHandlerMeta meta)
        {
            // Clear all elements previous rotation data.
            BeforeBricksRotated?.Invoke(meta.Brick.Yield());

            UpdatePivot(meta);
            rotationConfigurations.Clear();
            bricks.Clear();

            // This specific mode doesn't support rotating of grouped Bricks
            bricks.Add(meta.Brick);

            // Capacity only ever grows, so the list keeps its storage between calls.
            if (rotationConfigurations.Capacity < bricks.Count)
            {
                rotationConfigurations.Capacity = bricks.Count;
            }

            // This leaves each brick at its start pose. Only the configurations hold the rotated
            // result.
            CalculateRotationEndConfigurations(pivot, angle, bricks, rotationConfigurations);

            ConstructionSpot targetSpot = selectedConstructionSpotBinding.Data;

            // Check if its all clear for rotation.
            if (
                SmartBrickRotator.SmartRotate(
                    bricks,
                    rotationConfigurations,
                    pivot,
                    targetSpot,
                    out var isSelectedBrickInRotation
                )
            )
            {
                AudioController.Play(
                    RotateBrickAudioId,                    
                    meta.Brick.WorldPosition,
                    null,
                    AudioChannelType.SoundEffect
                );

                // A positive angle fires "BrickRotated", and a counter-clockwise turn fires
                // "BrickRotatedWithModifier".
                InstructionMachine.FireInstructionEvent(angle > 0 ? "BrickRotated" : "BrickRotatedWithModifier");

                // The spot state is recorded before ApplyRotation changes any pose, so the history
                // entry holds the arrangement from before the turn.
                ChangeHistory.PerformCommand(new SaveCurrentConstructionSpotStateCommand { Spot = meta.Brick.ConstructionSpot }, ignoreTransactionStatus: true);

                ApplyRotation(bricks);
                
                // The pivot is recomputed from the meta only when SmartRotate reports
                // isSelectedBrickInRotation as false.
                if (!isSelectedBrickInRotation)
                {
                    UpdatePivot(meta);
                }
            }
            else
            {
                SingletonInitializationBehaviour<BrickErrorHandler>.instance.ShowBrickError(bricks);
            }

            // This runs after both success and failure, so the intersection state matches
            // whichever pose the brick ends up in.
            bricks.ForEach(x => x.UpdateBuildVolumeIntersection());

            // bricks[0] always exists here, because exactly one brick was added above.
            NoBuildVolumeIntersectionUpdater.UpdateNoBuildVolumeIntersection(bricks, bricks[0].ConstructionSpot.ActiveBricks);
        }

        void UpdatePivot(BrickHandlerMeta meta)
        {
            if (!meta.Valid)
            {
                return;
            }

            // The aligned position is turned into spot-local space and rounded. For example, local
            // (2.4, 0.6, -3.7) becomes the pivot (2, 1, -4).
            pivot = Vector3Int
                .RoundToInt(
                    meta.Brick.ConstructionSpot.transform.InverseTransformPoint(meta.CurrentAlignedManipulationPosition_WS)
                );
        }

        /// <summary>
        /// Expects rotationConfigurations to have been filled for this same list in the same order,
        /// since entries are matched by index.
        /// </summary>
        void ApplyRotation(IList<Brick> bricks)
        {
            for (int i = 0; i < bricks.Count; i++)
            {
                RotationConfiguration configuration = rotationConfigurations[i];
                Brick brick = bricks[i];

                brick.ConstructionSpotSpacePosition = configuration.targetPosition;
                brick.ConstructionSpotSpaceRotation = LegoGrid.AlignRotation(configuration.targetRotation);
            }

            BricksRotated?.Invoke(bricks);
        }

        /// <summary>
        /// Each brick is really rotated with RotateAround so the grid logic yields its target pose.
        /// That pose is stored, and then the start position and rotation are written back, so
        /// nothing has moved when this returns.
        /// </summary>
        static void CalculateRotationEndConfigurations(
            Vector3Int pivot,
            int angle,
            IList<Brick> bricks,
            List<RotationConfiguration> rotationConfigurations
        )
        {
            foreach (Brick brick in bricks)
            {
                Vector3Int start = brick.ConstructionSpotSpacePosition;
                int startRotation = brick.ConstructionSpotSpaceRotation;

                var originalRotation = Quaternion.Euler(0, startRotation, 0);

                var inverseOriginalRotation = Quaternion.Inverse(originalRotation);

                brick.RotateAround(pivot, angle);

                Vector3Int target = brick.ConstructionSpotSpacePosition;
                Quaternion targetRotation = Quaternion.Euler(
                    0,
                    brick.ConstructionSpotSpaceRotation,
                    0
                );

                var configuration = new RotationConfiguration
                {
                    originalRotation = originalRotation,
                    inverseOriginalRotation = inverseOriginalRotation,
                    targetPosition = target,
                    targetRotation = targetRotation,
                    pivotToTransform = start - pivot,
                };

                rotationConfigurations.Add(configuration);

                // Reset transform rotation.
                brick.ConstructionSpotSpacePosition = start;
                brick.ConstructionSpotSpaceRotation = startRotation;
            }
        }
    }
}
