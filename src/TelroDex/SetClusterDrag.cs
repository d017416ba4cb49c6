/*
 * Sets a rigidbody's linear and angular drag once at simulation start, scaled from its mass
 * relative to referenceMass and clamped to the configured bounds. It registers with the consistent
 * services stepper only for the initialize hook.
 */
using System;
using System.Collections;
using ZALVETIA.Essentials;
using ZALVETIA.GameSDK;
using UnityEngine;

namespace TelroDex
{
    [RequireComponent(typeof(Rigidbody))]
    public class SetClusterDrag : InitializationBehaviour, IConsistentService
    {
        public float referenceMass = 1f;
        public float dragForReferenceMass = 1f;
        public float angularDragForReferenceMass = 0.2f;
        public float minDrag = 0.2f;
        public float maxDrag = 1f;
        public float minAngularDrag = 0.05f;
        public float maxAngularDrag = 0.2f;
        public float massPower = -0.5f;

        private Rigidbody _rigidbody;

        public int Order => 31;
        public Action InitializeSimulation => InitSimulation;
        public Action BeforePhysics2D => null;
        public Action UpdateConsistent => null;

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

            _rigidbody = GetComponent<Rigidbody>();
        }

        private void InitSimulation()
        {
            // factor = (mass/referenceMass)^massPower; with the defaults, mass 4 gives 4^-0.5 =
            // 0.5, so drag 0.5 and angular drag 0.1, both inside their ranges. While massPower is
            // negative, heavier bodies get less drag.
            float factor = Mathf.Pow(_rigidbody.mass / referenceMass, massPower);
            // Clamping keeps extreme masses within [minDrag, maxDrag]; for example, mass 0.04
            // gives factor 5, and drag is clamped to 1.
            _rigidbody.drag = Mathf.Clamp(dragForReferenceMass * factor, minDrag, maxDrag);
            _rigidbody.angularDrag = Mathf.Clamp(angularDragForReferenceMass * factor, minAngularDrag, maxAngularDrag);
        }
    }
}
