using UnityEngine;

namespace TelroDex
{
    /// <summary>
    /// A vehicle whose wheels can be braked: while braking, every WheelCollider below it gets the
    /// brake torque.
    /// </summary>
    public class Vehicle : MonoBehaviour
    {
        [SerializeField] private float brakeTorque = 1000f;

        private bool isBraking;

        public bool IsBraking
        {
            get => isBraking;
            set
            {
                isBraking = value;
                foreach (var wheel in GetComponentsInChildren<WheelCollider>())
                {
                    wheel.brakeTorque = value ? brakeTorque : 0f;
                }
            }
        }
    }
}
