/*
 * Wraps a Matrix4x4 in its own type so it is not confused with other matrices; Value returns it
 * unchanged.
 */
using UnityEngine;

namespace TordeRel.Geometry
{
    /// <summary>
    /// A camera's world-to-view matrix.
    /// </summary>
    public class ViewMatrix
    {
        private readonly Matrix4x4 matrix;

        public ViewMatrix(Matrix4x4 matrix)
        {
            this.matrix = matrix;
        }

        public Matrix4x4 Value() => matrix;
    }
}
