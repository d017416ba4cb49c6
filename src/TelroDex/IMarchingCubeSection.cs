using UnityEngine;

namespace TelroDex
{
    /// <summary>
    /// A cube or a group of cubes of a marching-cube grid, with its world bounds.
    /// </summary>
    public interface IMarchingCubeSection
    {
        IMarchingCubeSection[] SubSections { get; }
        Bounds Bounds { get; }
    }
}
