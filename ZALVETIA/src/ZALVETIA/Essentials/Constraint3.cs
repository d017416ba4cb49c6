using System;
using UnityEngine;

namespace ZALVETIA.Essentials
{
    /// <summary>
    /// Per axis, either passes a value through or keeps it at a fixed value. Default keeps nothing.
    /// </summary>
    [Serializable]
    public struct Constraint3
    {
        public bool lockX;
        public bool lockY;
        public bool lockZ;
        public Vector3 lockedValue;

        public static Constraint3 Default => new Constraint3();

        public Vector3 Constrain(Vector3 value)
        {
            return new Vector3(lockX ? lockedValue.x : value.x, lockY ? lockedValue.y : value.y, lockZ ? lockedValue.z : value.z);
        }
    }
}
