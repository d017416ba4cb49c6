namespace ZALVETIA.Essentials.Math
{
    using System;
    using UnityEngine;

    /// <summary>
    ///     <para>A random seed for use with NumberHelper's overload for deterministic generations.</para>
    /// </summary>
    public class RandomSeedAttribute : PropertyAttribute
    {
        //##################################################################################################################################################
        // CONSTRUCTORS

        /// <summary>
        ///     <para>Initializes a new instance of the <see cref="RandomSeedAttribute" /> class.</para>
        /// </summary>
        public RandomSeedAttribute() { }
    }
}
