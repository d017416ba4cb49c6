/*
 * Caps the velocity of this object's rigidbody through PhysicsManager on each consistent
 * simulation step, but only while the body is not kinematic.
 */
using System;
using ZALVETIA.Essentials;
using ZALVETIA.GameSDK;
using System.Collections;
using UnityEngine;

namespace TelroDex
{
    [RequireComponent(typeof(Rigidbody))]
    public class LimitVelocity : InitializationBehaviour, IConsistentService
    {
        private Rigidbody _rigidbody;

        /// <summary>
        /// Order value reported to the consistent services stepper.
        /// </summary>
        public int Order => 35;
        public Action InitializeSimulation => null;
        public Action BeforePhysics2D => null;
        /// <summary>
        /// Only the per-step hook is used; the other hooks are null.
        /// </summary>
        public Action UpdateConsistent => UpdateLimits;
        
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

            // The rigidbody is cached after base initialization; RequireComponent keeps one on the
            // object.
            _rigidbody = GetComponent<Rigidbody>();
        }
        private void UpdateLimits()
        {
            // Kinematic bodies are left untouched.
            if (_rigidbody.isKinematic)
                return;

            PhysicsManager.LimitVelocity(_rigidbody);
        }
    }
}
