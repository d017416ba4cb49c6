/*
 * Asset holding vibration tuning values: a response curve for each of the left and right sides,
 * plus two-component gain, activation threshold and up and down smoothing times. Each is
 * serialized for editing and exposed through a read-only getter.
 */
using UnityEngine;
using Rewired;
using ZALVETIA.Essentials;

namespace ZALVETIA.GameSDK.PlayerInput.Rewired.Vibration
{
    public class VibrationImpulseHardwareProfile : ScriptableObject
    {
        /// <summary>
        /// Keys at (0,0) and (1,1), each with tangent 1 on the side facing the other key, make the
        /// default a straight line, so an input of 0.4 evaluates to 0.4.
        /// </summary>
        [SerializeField]
        private AnimationCurve impulseCurve_Left = new AnimationCurve(new Keyframe(0.0f, 0.0f, -1.0f, 1.0f), new Keyframe(1, 1, 1, -1));
        [SerializeField]
        private AnimationCurve impulseCurve_Right = new AnimationCurve(new Keyframe(0.0f, 0.0f, -1.0f, 1.0f), new Keyframe(1, 1, 1, -1));
        [SerializeField]
        private Vector2 gain = Vector2.one;
        [SerializeField]
        private Vector2 minVibrationForActivation = new Vector2(0.005f, 0.005f);
        [SerializeField]
        private Vector2 smoothTimeUp = Vector2.one;
        [SerializeField]
        private Vector2 smoothTimeDown = Vector2.one * 0.3f;

        public AnimationCurve ImpulseCurve_Left
        {
            get { return impulseCurve_Left; }
        }
        
        public AnimationCurve ImpulseCurve_Right
        {
            get { return impulseCurve_Right; }
        }
        
        public Vector2 Gain
        {
            get { return gain; }
        }
        
        public Vector2 MinVibrationForActivation
        {
            get { return minVibrationForActivation; }
        }
        
        public Vector2 SmoothTimeUp
        {
            get { return smoothTimeUp; }
        }
        
        public Vector2 SmoothTimeDown
        {
            get { return smoothTimeDown; }
        }        
    }


}
