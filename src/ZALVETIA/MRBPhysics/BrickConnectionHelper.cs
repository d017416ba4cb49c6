/*
 * Builds up the stud points of one brick connection. Each AddWorldPoint call appends the world
 * position and adds it to a running sum, so InitialPosition can return the average. It also widens
 * a box over the studs' local XZ coordinates. The surface methods read that box and pad it by the
 * grid offset on each side, so even a single stud yields a non-zero surface. All of these values
 * stay empty or zero until the first point is added.
 */
using System.Collections.Generic;
using MathNet.Numerics.LinearAlgebra;
using UnityEngine;

namespace ZALVETIA.MRBPhysics
{
    public struct BrickConnectionHelper
    {
        public int StudsCount { get; private set; }
        
        //The sum of vectors for all stud world connections atm, the inital position can be calculated by dividing this
        //sum through the number of studs
        private Vector3 accumulatedInitialConnectionWPos;

        private Vector2 minXZ;
        private Vector2 maxXZ;
        /// <summary>
        /// False until the first point arrives, so the bounds are not compared against the default
        /// zero vectors.
        /// </summary>
        private bool minMaxInit;

        public List<Vector3> worldPoints;

        //bounding the connection size, we calculate the total area of all studs within this connection
        public float Area => StudsCount * TelroDex.LegoGrid.gridSize.x * TelroDex.LegoGrid.gridSize.z;

        public Vector3 AreaNormal { get; set; }

        /// <summary>
        /// The mean of all added world points. It returns zero when no stud has been added, which
        /// avoids a divide by zero.
        /// </summary>
        public Vector3 InitialPosition
        {
            get
            {
                if (StudsCount == 0)
                {
                    return Vector3.zero;
                }

                return accumulatedInitialConnectionWPos / (float) StudsCount;
            }
        }

        public void AddWorldPoint(Vector3 worldPoint, Vector2 localXZ)
        {
            if (worldPoints == null)
                worldPoints = new List<Vector3>();

            worldPoints.Add(worldPoint);

            accumulatedInitialConnectionWPos += worldPoint;
            StudsCount++;

            // The first point seeds both bounds. Later points only push min down or max up, per
            // axis.
            if (!minMaxInit)
            {
                minMaxInit = true;
                minXZ = localXZ;
                maxXZ = localXZ;
                return;
            }

            minXZ = Vector2.Min(minXZ, localXZ);
            maxXZ = Vector2.Max(maxXZ, localXZ);
        }

        /// <summary>
        /// Gives the padded X and Z extent of the studs, with Y always 0. For example, studs at
        /// local x 0 and 2 span 2, plus the offset on both sides.
        /// </summary>
        public Vector3 GetConnectionSurface()
        {
            Vector2 minXZ = GetConnectionSurfaceMinXZ();
            Vector2 maxXZ = GetConnectionSurfaceMaxXZ();
            Vector2 dimension = maxXZ - minXZ;

            return new Vector3(dimension.x, 0, dimension.y);
        }

        public Vector2 GetConnectionSurfaceMinXZ()
        {
            return minXZ - (Vector2) TelroDex.LegoGrid.gridOffset;
        }

        public Vector2 GetConnectionSurfaceMaxXZ()
        {
            return maxXZ + (Vector2) TelroDex.LegoGrid.gridOffset;
        }
    }
}
