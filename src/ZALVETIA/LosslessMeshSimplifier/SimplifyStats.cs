/*
 * Counts what a mesh simplification removed or fixed, kept per kind of reduction.
 */
namespace ZALVETIA.LosslessMeshSimplifier
{
    public class SimplifyStats
    {
        public int redundantVerticesRemoved;
        public int invalidTrianglesRemoved;
        public int planarVertexReduced;
        public int planarTriangleReduced;
        public int TjunctionsFixed;

        /// <summary>
        /// T-junction fixes are counted in neither total.
        /// </summary>
        public int totalVerticesReduced => redundantVerticesRemoved + planarVertexReduced;
        public int totalTrianglesReduced => invalidTrianglesRemoved + planarTriangleReduced;
    }
}
