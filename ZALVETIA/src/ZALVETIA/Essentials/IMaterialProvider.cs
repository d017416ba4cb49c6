using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ZALVETIA.Essentials
{
    /// <summary>
    /// Implement this interface on any implementation that has mutable materials.
    /// </summary>
    public interface IMaterialProvider : IEnumerable<Material>
    {
        /// <summary>
        /// Gives indexed access through MaterialCount and GetMaterial, alongside enumeration.
        /// </summary>
        int MaterialCount { get; }
        Material GetMaterial(int idx);
    }
}
