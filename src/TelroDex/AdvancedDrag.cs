/*
 * Drag is only applied while the component is enabled and registered with
 * ConsistentServicesStepper, which then runs UpdateDrag through UpdateConsistent at order 35.
 * AwakeEx caches the Rigidbody that every step reads and writes. Each step skips kinematic bodies,
 * clamps linear and angular speed, and then either pushes against the motion or stops it outright.
 */
using System;
using System.Collections;
using ZALVETIA.Essentials;
using ZALVETIA.GameSDK;
using UnityEngine;

namespace TelroDex
{
    /// <summary>
    /// Clamps speed and applies quadratic drag on the consistent physics step, registered with
    /// ConsistentServicesStepper while enabled.
    /// </summary>
    [RequireComponent(typeof(Rigidbody))]
    public class AdvancedDrag : InitializationBehaviour, IConsistentService
    {
        [SerializeField] private float maxVelocity;
        [SerializeField] private float maxAngularVelocity;
        [SerializeField] private float quadraticDrag;
        [SerializeField] private float quadraticAngularDrag;
        [SerializeField] private bool multiplyWithMass = true;
        private Rigidbody _rigidbody;

        public int Order => 35;
        /// <summary>
        /// Only the UpdateConsistent hook supplies a method; the other two return null.
        /// </summary>
        public Action InitializeSimulation => null;
        public Action BeforePhysics2D => null;
        public Action UpdateConsistent => UpdateDrag;

        protected override void OnEnableEx()
        {
            base.OnEnableEx();
            ConsistentServicesStepper.RegisterConsistentService(this);
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();
            ConsistentServicesStepper.UnRegisterConsistentService(this);
        }

        protected override IEnumerable AwakeEx()
        {
            yield return WaitAll(
                base.AwakeEx()
            );

            // Cached once here and reused by every UpdateDrag call.
            _rigidbody = GetComponent<Rigidbody>();
        }

        private void UpdateDrag()
        {
            if (_rigidbody.isKinematic)
                return;

            PhysicsManager.LimitVelocity(_rigidbody, maxVelocity, maxAngularVelocity);

            // Read after LimitVelocity, so drag is computed from the already clamped speeds.
            Vector3 velo = _rigidbody.velocity;
            Vector3 angularVelo = _rigidbody.angularVelocity;

            // from projectile motion
            Vector3 drag = -velo * velo.magnitude * quadraticDrag;
            // Magnitude grows with the square of speed: velocity (3,4,0) has speed 5, and with
            // quadraticDrag 0.1 the drag is (-1.5,-2,0), magnitude 2.5 = 0.1 × 5².
            Vector3 angularDrag = -angularVelo * angularVelo.magnitude * quadraticAngularDrag;

            if (multiplyWithMass)
            {
                drag *= _rigidbody.mass;
                angularDrag *= _rigidbody.mass;
            }

            // If one step of drag would overshoot zero and reverse the motion, the velocity is
            // zeroed instead. A mass of 0 would divide by zero.
            if (drag.magnitude / _rigidbody.mass * Time.fixedDeltaTime > velo.magnitude)
            {
                _rigidbody.velocity = Vector3.zero;
            }
            else
            {
                _rigidbody.AddForce(drag);
            }

            // The angular check also divides by the linear mass, not by the body's inertia tensor.
            if (angularDrag.magnitude / _rigidbody.mass * Time.fixedDeltaTime > angularVelo.magnitude)
            {
                _rigidbody.angularVelocity = Vector3.zero;
            }
            else
            {
                _rigidbody.AddTorque(angularDrag);
            }
        }
    }
}
