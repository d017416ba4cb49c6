/*
 * Forwards Unity collision callbacks from a cluster's colliders to the Cluster obtained through a
 * service binding. Enter and stay events go through AddCollision. It returns early until the
 * binding is bound, rejects contacts where neither collider's rigidbody is the cluster's body, and
 * drops zero-impulse overlaps unless the cluster is dynamic or kinematically moved. Enter contacts
 * with impulse above 1 are reported to BrickClusterManager even for anchor bricks, but anchor
 * contacts are not passed on to the cluster. Enter sets the other body's sleep threshold to zero,
 * and exit restores the global default before forwarding the exit.
 */
using UnityEngine;
using ZALVETIA.Essentials;
using System.Collections;

namespace ZALVETIA.MRBPhysics
{
    //-------------------------------------------------------------------------
    public class ClusterCollision : InitializationBehaviour
    {
        //---------------------------------------------------------------------
        private const float MIN_IMPULSE_FOR_COLLISION_NOTIFY = 1.0f;

        //---------------------------------------------------------------------
        [SerializeField]
        private bool logCollisions = false;

        //---------------------------------------------------------------------
        private IBinding<Cluster> clusterBinding;

        //---------------------------------------------------------------------
        protected override IEnumerable AwakeEx()
        {
            //---
            yield return WaitAll
            (
                base.AwakeEx()
                ,GetService(out clusterBinding)
            );
        }

        //---------------------------------------------------------------------
        private void AddCollision(Collision collision, bool onEnter)
        {
            if(!clusterBinding.IsBound)
            {
                return;
            }
            Cluster cluster = clusterBinding.Data;

            //---
            ContactPoint contactPoint = collision.contacts[0];

            // Only the first contact point is examined; its thisCollider is on this object's side
            // of the collision.
            GameObject otherObj = contactPoint.otherCollider.gameObject;

            //---
            GameObject thisObj = contactPoint.thisCollider.gameObject;

            //---
            var brick = thisObj.GetComponentInParent<TelroDex.SimulatedBrick>();
            // A collider outside any brick only logs warnings and processing goes on; a null brick
            // counts as a non-anchor further down.
            if (brick == null)
            {
                Debug.LogWarning("Collision with none-brick", thisObj);
                Debug.LogWarning(  "              other brick", otherObj);
            }

            //---
            Rigidbody thisColliderBody = contactPoint.thisCollider.attachedRigidbody;
            Rigidbody otherColliderBody = contactPoint.otherCollider.attachedRigidbody;
            Rigidbody thisBody   = cluster.Rigidbody;
            
            // The cluster's body may appear on either side of the contact, so both attached bodies
            // are checked.
            if (thisColliderBody != thisBody && otherColliderBody != thisBody)
            {
                Debug.Log("Received wrong collision - belongs to other cluster", gameObject);
                return;
            }

            // Example: an impulse of 0 on a static cluster is dropped, while the same contact on a
            // Dynamic cluster continues.
            if (collision.impulse.magnitude == 0 && cluster.clusterType != ClusterType.Dynamic && cluster.clusterType != ClusterType.KinematicallyMoved)
            {
                // no collision happened, since collider only overlap
                return;
            }

            if (onEnter)
            {
                // Example: an impulse of exactly 1.0 is not reported, while 1.5 is.
                if (collision.impulse.magnitude > MIN_IMPULSE_FOR_COLLISION_NOTIFY)
                {
                    BrickClusterManager.instance.NotifyCollision(contactPoint.point, collision.impulse.magnitude, contactPoint.thisCollider, contactPoint.otherCollider);
                }
            }

            // Anchor contacts have already been notified above but never reach
            // cluster.AddCollision.
            if (brick != null && brick.IsAnchor)
            {
                return;
            }


            //-----------------------------------------------------------------
            if(logCollisions)
            {
                Debug.Log("Collision with " + contactPoint.thisCollider + $" ({contactPoint.thisCollider.GetInstanceID()}) Impulse: " + collision.impulse.magnitude.ToString(), contactPoint.thisCollider);
                Debug.Log("          and " + contactPoint.otherCollider + $" ({contactPoint.otherCollider.GetInstanceID()}) at contact pos " + contactPoint.point.ToString(), contactPoint.otherCollider);
            }

            //---
            cluster.AddCollision(collision);

        }

        //---------------------------------------------------------------------
        private void NotifyCollisionExit(Collision collision)
        {
            if (!clusterBinding.IsBound)
            {
                return;
            }

            clusterBinding.Data.NotifyCollisionExit(collision);
        }

        //---------------------------------------------------------------------
        private void OnCollisionEnter(Collision collision)
        {
            if (collision.rigidbody)
            {
                // A sleep threshold of zero keeps the other body awake while it stays in contact.
                collision.rigidbody.sleepThreshold = 0f;
            }

            AddCollision(collision, true);
        }

        //---------------------------------------------------------------------
        private void OnCollisionStay(Collision collision)
        {
            // Passing false means stay events can reach the cluster but never trigger the manager
            // notification.
            AddCollision(collision, false);
        }

        //---------------------------------------------------------------------
        private void OnCollisionExit(Collision collision)
        {
            if (collision.rigidbody)
            {
                // This sets the project-wide default, not whatever value the body had before the
                // enter event.
                collision.rigidbody.sleepThreshold = Physics.sleepThreshold;
            }
            NotifyCollisionExit(collision);
        }
    }
}
