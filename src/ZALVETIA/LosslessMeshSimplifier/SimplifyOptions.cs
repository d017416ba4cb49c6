namespace ZALVETIA.LosslessMeshSimplifier
{
    public class SimplifyOptions
    {
        public bool removeColor = false;
        public bool removeAllUVs = false;
        public bool removeRedundantVertices = true;
        public bool reducePlanarVertices = true;
        /// <summary>
        /// Must stay on while reducePlanarVertices is on: a vertex without triangles is only
        /// handled by this removal.
        /// </summary>
        public bool removeVerticesWithoutTriangles = true;
        public bool callUnityMeshOptimize = false;
        public bool debugOutput = false;
        public float vertexMergeRadius_Absolute = 0.001f;
        public float vertexMergeRadius_Relative = 0.0001f;
        /// <summary>
        /// Sine of the largest angle at which two edges still count as one line.
        /// </summary>
        public float edgeInLineTolerance = 0.001f;
        /// <summary>
        /// Sine of the largest angle between triangle normals that still counts as planar.
        /// </summary>
        public float normalTolerance = 0.001f;
        public float uvTolerance = 0.01f;
        /// <summary>
        /// Zero or less turns T-junction fixing off.
        /// </summary>
        public float offsetTjunctions = 0f;
        public int maxNumberOfIteration = 10;
        /// <summary>
        /// Zero means no limit.
        /// </summary>
        public int maxNumberOfVerticesPerIteration = 0;
    }
}
