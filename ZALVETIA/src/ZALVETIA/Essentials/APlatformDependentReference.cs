/*
 * Holds an inspector-set object reference together with platform flags and define constraints.
 * Valid checks only the flags against the current platform, while the constraints are only exposed
 * through DefineConstraints.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZALVETIA.Essentials
{
    /// <summary>
    /// A serialized object reference that is only valid on the selected platforms.
    /// </summary>
    [Serializable]
    public abstract class APlatformDependentReference : IPlatformDependentReference
    {
        [SerializeField]
        private UnityEngine.Object objectReference;

        [SerializeField]
        private PlatformHelper.PlatformFlags platformFlags = PlatformHelper.PlatformFlags.All;

        [SerializeField, Tooltip("Scripting define symbols this entry is meant for; empty entries are ignored.")]
        private List<string> defineConstraints = new List<string>();

        public UnityEngine.Object ObjectReference => objectReference;

        public PlatformHelper.PlatformFlags PlatformFlags => platformFlags;

        public IEnumerable<string> DefineConstraints => defineConstraints;

        /// <summary>
        /// Evaluated on every access, so it follows whatever platform GetPlatform reports at that
        /// moment.
        /// </summary>
        public bool Valid => PlatformHelper.HasPlatformFlag(platformFlags, PlatformHelper.GetPlatform());
    }
}
