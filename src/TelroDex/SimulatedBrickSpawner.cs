/*
 * Builds physics-simulated copies of a set of bricks. CreateSimulatedBricks filters the bricks,
 * creates one copy per kept brick through CreateSimulatedBrick, adds it to both caller-supplied
 * lists and rewires joint connections for anchors. Each copy is instantiated from the brick's
 * simulation prefab at a grid-snapped pose and takes over the brick's identity data. Its visual is
 * turned to match the original orientation, and when the brick has a moving anchor, the copy gets
 * one that follows the original brick.
 */
using System.Collections.Generic;
using ZALVETIA.Essentials;
using ZALVETIA.GameSDK.ConsistentPhysics;
using UnityEngine;

namespace TelroDex
{
    public class SimulatedBrickSpawner : InitializationBehaviour
    {
        public void CreateSimulatedBricks(
            IEnumerable<Brick>   bricks,
            List<SimulatedBrick> simulatedBricks,
            List<SimulatedBrick> clusterableSimulatedBricks)
        {
            foreach (Brick b in bricks)
            {
                // Inactive bricks are skipped, as are build anchors not marked as simulate
                // anchors.
                if (!b.IsBrickActive)
                {
                    continue;
                }

                if (b.IsBuildAnchor && !b.IsSimulateAnchor)
                {
                    continue;
                }

                SimulatedBrick sb = CreateSimulatedBrick(b);
                simulatedBricks.Add(sb);
                // The same instance goes into both lists; callers own the lists, and nothing is
                // cleared first.
                clusterableSimulatedBricks.Add(sb);

                if (!b.IsAnchor)
                {
                    continue;
                }

                // For anchors with a joint body, the copy gets its own
                // SimulationJointConnectedBody, and the shared connector is linked to it in both
                // directions, so the joint acts on the simulated brick.
                var connected = b.GetComponent<SimulationJointConnectedBody>();
                if (connected != null)
                {
                    var connectedSb = sb.gameObject.AddComponent<SimulationJointConnectedBody>();
                    connected.connector.connectedSimulatedBody = connectedSb;
                    connectedSb.connector                      = connected.connector;
                }
            }
        }

        private SimulatedBrick CreateSimulatedBrick(Brick brick)
        {
            var          brickShapeAndColor = brick.GetComponent<IBinding<BrickShapeAndColor>>().Data;
            GameObject   prefab             = brickShapeAndColor.brickConfiguration.SimulatePrefab;
            if (prefab == null)
            {
                Debug.LogError("Could not find simulated brick prefab for brick " + brick.name, brick);
                return null;
            }

            Vector3Int rounded;
            Quaternion rotation;
            // Anchors keep their exact rotation and a position rounded to whole units; other
            // bricks get their position and rotation from the symmetry normalizer.
            if (brick.IsAnchor)
            {
                rounded  = Vector3Int.RoundToInt(brick.transform.position);
                rotation = brick.transform.rotation;
            }
            else
            {
                RotationalSymmetryTransformationNormalizer.Normalize(brick, out rounded, out rotation);
            }

            using (Initializer.Lock())
            {
                GameObject simulatedBrickGO = GlobalEntityInstantiator.InstantiateObject(prefab, "Bricks", rounded, rotation);
                var        simulatedBrick   = simulatedBrickGO.GetComponent<SimulatedBrick>();
                simulatedBrick.brickId       = brick.brickId;
                simulatedBrick.IsAnchor      = brick.IsAnchor;
                simulatedBrick.name          = brick.name;
                simulatedBrick.ConstructionSpot = brick.ConstructionSpot; // copied to allow usage in clusterDetectors, detectors are cloned onto physics clusters too!
                simulatedBrickGO.GetComponent<RootBinding<BrickShapeAndColor>>().SetImmediate(brickShapeAndColor);

                //determine Visually needed rotation
                int rotate = LegoGrid.AlignRotation(brick.transform.rotation) -
                             LegoGrid.AlignRotation(rotation);
                if (rotate > 0)
                {
                    simulatedBrick.VisualRenderer.transform.RotateAround(brick.WorldCenterPivot,
                                                                         Vector3.up,
                                                                         rotate);
                }

                TryCloneMovingAnchor(brick, simulatedBrickGO);

                return simulatedBrick;
            }
        }

        private void TryCloneMovingAnchor(Brick brick, GameObject instance)
        {
            var movingAnchor = brick.GetComponent<MovingAnchor>();
            if (movingAnchor == null)
            {
                return;
            }

            // The copy references the original brick's transform as its movement ghost and takes
            // over its applyRotation setting.
            var movingAnchorCopy = instance.AddComponent<SimulatedMovingAnchor>();
            movingAnchorCopy.ApplyRotation  = movingAnchor.applyRotation;
            movingAnchorCopy.MovementGhost  = movingAnchor.transform;
        }
    }
}
