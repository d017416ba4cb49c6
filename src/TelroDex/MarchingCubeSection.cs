/*
 * A non-leaf node of the section tree: it holds child sections and a box stored relative to the
 * parent grid's CubeOrigin. The world box is built in the constructor. It is rebuilt lazily, only
 * when a read finds that the grid's CubeOrigin has changed since the last build, so it follows the
 * grid without recomputing on every read.
 */
using UnityEngine;

namespace TelroDex
{
    public class MarchingCubeSection : IMarchingCubeSection
    {
        public IMarchingCubeSection[] SubSections { get; private set; }

        private Vector3 localBoundsMin;
        private Vector3 localBoundsMax;

        private MarchingCubeGrid parentGrid;
        private Vector3 parentGridCubeOrigin;

        private Bounds bounds;

        public Bounds Bounds
        {
            get
            {
                // Comparing against the cached origin stops an unmoved grid from rebuilding the
                // box.
                if (parentGrid.CubeOrigin != parentGridCubeOrigin)
                {
                    parentGridCubeOrigin = parentGrid.CubeOrigin;
                    bounds = new Bounds
                    {
                        min = parentGridCubeOrigin + localBoundsMin,
                        max = parentGridCubeOrigin + localBoundsMax
                    };
                }

                return bounds;
            }
        }
        
        public MarchingCubeSection(MarchingCubeGrid parentGrid, IMarchingCubeSection[] subSections, Vector3 localBoundsMin, Vector3 localBoundsMax)
        {
            SubSections = subSections;
            this.localBoundsMin = localBoundsMin;
            this.localBoundsMax = localBoundsMax;
            this.parentGridCubeOrigin = parentGrid.CubeOrigin;
            this.parentGrid = parentGrid;
            this.bounds = new Bounds
            {
                min = parentGridCubeOrigin + localBoundsMin,
                max = parentGridCubeOrigin + localBoundsMax
            };
        }
    }
}
