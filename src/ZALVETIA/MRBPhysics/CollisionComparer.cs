/*
 * Gives a fixed total order to Unity collisions, cluster collision forces and contact points, so
 * lists of them can be sorted into a repeatable order. Each Compare method checks numeric fields
 * one after another and returns the first nonzero result. A Collision is ordered by relative
 * velocity, then impulse, then contact count, then each contact in turn, and finally by the other
 * collider's name and transform. Vectors and quaternions are compared component by component, and
 * one shared static instance serves all three interfaces.
 */
using ZALVETIA.MRBPhysics;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ZALVETIA.MRBPhysics
{
    public class CollisionComparer : IComparer<Collision>, IComparer<Cluster.CollisionForce>, IComparer<ContactPoint>
    {
        /// <summary>
        /// Holds no state, so this one instance can be passed anywhere an IComparer of any of the
        /// three types is needed.
        /// </summary>
        public static CollisionComparer instance = new CollisionComparer();
        /// <summary>
        /// This is an explicit interface implementation, so it is reached only through an
        /// IComparer&lt;Collision&gt; reference, for example the instance handed to List.Sort.
        /// </summary>
        int IComparer<Collision>.Compare(Collision x, Collision y)
        {
            int hashCompare = Compare(x.relativeVelocity, y.relativeVelocity);
            if (hashCompare != 0)
                return hashCompare;

            hashCompare = Compare(x.impulse, y.impulse);
            if (hashCompare != 0)
                return hashCompare;

            hashCompare = x.contactCount.CompareTo(y.contactCount);
            if (hashCompare != 0)
                return hashCompare;

            // The contact counts are equal by this point, so indexing y with x's count stays in
            // range. The first pair of contacts that differ decides the result.
            for (int i = 0; i < x.contactCount; i++)
            {
                hashCompare = CompareContactPoints(x.GetContact(i), y.GetContact(i));
                if (hashCompare != 0)
                    break;
            }

            if (hashCompare != 0)
                return hashCompare;


            // we take the collider to stabilize the order when both bricks collide
            return Compare(x.collider, y.collider);
        }



        static int Compare(Collider a, Collider b)
        {
            // Ordinal comparison uses character codes only, so the result does not change with the
            // current culture.
            int hashCompare = string.CompareOrdinal(a.name, b.name);
            if (hashCompare != 0)
                return hashCompare;


            return Compare(a.transform, b.transform);
        }

        /// <summary>
        /// Compares position, then rotation, then lossy scale. Two distinct transforms that are
        /// equal in all three compare as 0.
        /// </summary>
        static int Compare(Transform a, Transform b)
        {
            int hashCompare = Compare(a.position, b.position);
            if (hashCompare != 0)
                return hashCompare;

            hashCompare = Compare(a.rotation, b.rotation);
            if (hashCompare != 0)
                return hashCompare;

            hashCompare = Compare(a.lossyScale, b.lossyScale);
            if (hashCompare != 0)
                return hashCompare;

            return 0;
        }



        /// <summary>
        /// Compares the raw x, y, z and w values, so q and −q, which describe the same rotation,
        /// are not treated as equal.
        /// </summary>
        static int Compare(Quaternion a, Quaternion b)
        {
            int hashCompare = a.x.CompareTo(b.x);
            if (hashCompare != 0)
                return hashCompare;

            hashCompare = a.y.CompareTo(b.y);
            if (hashCompare != 0)
                return hashCompare;

            hashCompare = a.z.CompareTo(b.z);
            if (hashCompare != 0)
                return hashCompare;

            return a.w.CompareTo(b.w);
        }

        /// <summary>
        /// The comparison is lexicographic: (1,5,0) against (1,2,9) ties on x, returns a positive
        /// value on y and never reaches z.
        /// </summary>
        static int Compare(Vector3 a, Vector3 b)
        {
            int hashCompare = a.x.CompareTo(b.x);
            if (hashCompare != 0)
                return hashCompare;

            hashCompare = a.y.CompareTo(b.y);
            if (hashCompare != 0)
                return hashCompare;

            return a.z.CompareTo(b.z);
        }
        /// <summary>
        /// Orders contacts by point, then normal, then separation.
        /// </summary>
        static int CompareContactPoints(ContactPoint a, ContactPoint b)
        {
            int hashCompare = Compare(a.point, b.point);
            if (hashCompare != 0)
                return hashCompare;

            hashCompare = Compare(a.normal, b.normal);
            if (hashCompare != 0)
                return hashCompare;

            return a.separation.CompareTo(b.separation);
        }




        /// <summary>
        /// Orders forces by position first, then by the linear part and then the rotational part of
        /// forceTorque.
        /// </summary>
        public int Compare(Cluster.CollisionForce x, Cluster.CollisionForce y)
        {
            int hashCompare = Compare(x.position, y.position);
            if (hashCompare != 0)
                return hashCompare;
            hashCompare = Compare(x.forceTorque.lin, y.forceTorque.lin);
            if (hashCompare != 0)
                return hashCompare;
            hashCompare = Compare(x.forceTorque.rot, y.forceTorque.rot);
            if (hashCompare != 0)
                return hashCompare;

            return 0;
        }

        public int Compare(ContactPoint x, ContactPoint y)
        {
            return CompareContactPoints(x, y);
        }
    }
}
