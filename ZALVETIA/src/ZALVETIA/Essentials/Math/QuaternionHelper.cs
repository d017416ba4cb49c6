/*
 * Extension methods for Quaternion that test approximate equality, find the rotation between two
 * orientations, mirror a rotation across a plane, and print with G17. The axis-plane mirrors rely
 * on q and -q giving the same rotation.
 */
using UnityEngine;

namespace ZALVETIA.Essentials.Math
{
    public static class QuaternionHelper
    {
        public static bool Approximates(this Quaternion a, Quaternion b)
        {
            // Each component is compared on its own, so q and -q count as different even though
            // they rotate alike.
            return Mathf.Approximately(a.x, b.x) && Mathf.Approximately(a.y, b.y) && Mathf.Approximately(a.z, b.z) && Mathf.Approximately(a.w, b.w);
        }

        public static Quaternion FromToRotation(this Quaternion from, Quaternion to)
        {
            // Result times from equals to, so the result is the world-space rotation that carries
            // from onto to.
            return to * Quaternion.Inverse(from);
        }

        /// <summary>
        ///     Returns the quaternion reflected in a plane defined by the given axis
        /// </summary>
        public static Quaternion ReflectAboutPlane(this Quaternion objectWorldRotation, Vector3 planeNormal)
        {
            // Sandwiching q between the pure quaternion n gives (-w, v - 2(v·n)n) for unit n; a
            // non-unit normal scales the result by its squared length.
            Quaternion reflectionQuaternion = new Quaternion(planeNormal.x, planeNormal.y, planeNormal.z, 0);
            return reflectionQuaternion * objectWorldRotation * reflectionQuaternion;
        }

        /// <summary>
        ///     Returns the quaternion reflected in a YZ plane
        /// </summary>
        public static Quaternion ReflectAboutYZPlane(this Quaternion objectWorldRotation)
        {
            // Negating x and w matches keeping them and negating y and z instead, which mirrors
            // across the plane whose normal is x.
            objectWorldRotation.x = -objectWorldRotation.x;
            objectWorldRotation.w = -objectWorldRotation.w;
            return objectWorldRotation;
        }

        /// <summary>
        ///     Returns the quaternion reflected in a XZ plane
        /// </summary>
        public static Quaternion ReflectAboutXZPlane(this Quaternion objectWorldRotation)
        {
            objectWorldRotation.y = -objectWorldRotation.y;
            objectWorldRotation.w = -objectWorldRotation.w;
            return objectWorldRotation;
        }

        /// <summary>
        /// Same sign pattern as the two mirrors above, with z as the plane normal.
        /// </summary>
        public static Quaternion ReflectAboutXYPlane(this Quaternion objectWorldRotation)
        {
            objectWorldRotation.z = -objectWorldRotation.z;
            objectWorldRotation.w = -objectWorldRotation.w;
            return objectWorldRotation;
        }

        public static string ToStringG17(this Quaternion q)
        {
            return q.ToString("G17");
        }
    }
}
