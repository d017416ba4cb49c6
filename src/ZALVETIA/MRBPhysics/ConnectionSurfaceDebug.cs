/*
 * While the game is playing, draws a cube gizmo for every occupied stud of every connection across
 * all brick clusters. It gathers bricks from the cluster manager singleton and merges their up and
 * down connection lists. Each stud's cube is placed from the stud index in the connected brick's
 * local grid and rotated with that brick.
 */
using System.Collections.Generic;
using System.Linq;
using TelroDex;
using ZALVETIA.Essentials;
using UnityEngine;

// ReSharper disable Unity.PreferAddressByIdToGraphicsParams

namespace ZALVETIA.MRBPhysics
{
    public class ConnectionSurfaceDebug : InitializationBehaviour
    {
        public bool active = true;


        private void OnDrawGizmos()
        {
            // Skipped in edit mode, and also when disabled.
            if (!Application.isPlaying || !active)
                return;

            // Avoids touching BrickClusterManager.instance before the singleton exists.
            if (!SingletonInitializationBehaviour<BrickClusterManager>.DoesSingletonInstanceExist())
                return;

            List<SimulatedBrick> allSimulatedBricks = BrickClusterManager.instance.Clusters.SelectMany(x => x.Bricks).ToList();
            List<BrickConnection> connections = allSimulatedBricks
                .SelectMany(x => x.connectionsUp).Union(allSimulatedBricks.SelectMany(x => x.connectionsDown)).Distinct().ToList();


            for (int i = 0; i < connections.Count; i++)
            {
                BrickConnection connection = connections[i];

                for (int j = 0; j < connection.connectedBrickOccupiedStuds.Count; j++)
                {
                    Vector2Int connectionPointStud = connection.connectedBrickOccupiedStuds[j];
                    Transform connectedBrickTransform = connection.ConnectedBrick.transform;
                    Vector3 connectionPointLocalPos = connectedBrickTransform.InverseTransformPoint(connection.WorldPosition);

                    // Scales the stud index by the grid size on X and Z, keeps the connection
                    // point's local height, then converts to world space. For example, stud (2,1)
                    // maps to local (2·gx, y, 1·gz).
                    Vector3 cubeLocalPos = connectedBrickTransform.TransformPoint(new Vector3(connectionPointStud.x * LegoGrid.gridSize.x, connectionPointLocalPos.y, connectionPointStud.y * LegoGrid.gridSize.z));
                    

                    // Together with the next line, this rotates about the cube's own center, so
                    // the axis-aligned DrawCube call ends up aligned with the brick.
                    Gizmos.matrix = Matrix4x4.TRS(cubeLocalPos, connectedBrickTransform.rotation, Vector3.one);
                    Gizmos.matrix *= Matrix4x4.Translate(-cubeLocalPos);

                    // Shrinking each axis by one leaves visible gaps between neighbouring stud
                    // cubes.
                    Gizmos.DrawCube(cubeLocalPos, LegoGrid.gridSize - Vector3Int.one);
                }
            }
        }
    }
}
