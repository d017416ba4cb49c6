/*
 * Each LateUpdate, while vibration is enabled in config for the last pointer type, it asks
 * VibrationImpulseModule for the summed left and right impulse at this object's position and picks
 * a hardware profile for the active device, falling back to the serialized profile. The raw
 * impulse is mapped through the profile's curves and gain, smoothed with SmoothDamp and zeroed
 * below the profile's activation threshold. It is then sent to the Rewired joystick for
 * controllers or raised through OnExternalDeviceVibration for touch devices. AwakeEx must inject
 * the PointerTypeManager and fetch player 0 before OnEnableEx subscribes to its change event, and
 * any device switch stops all vibration.
 */
using ZALVETIA.Essentials;
using Rewired;
using System.Collections;
using UnityEngine;

namespace ZALVETIA.GameSDK.PlayerInput.Rewired.Vibration
{
    /// <summary>
    /// The very late execution order makes this LateUpdate run after default-ordered scripts, so
    /// impulses they schedule in their own LateUpdate are already summed in the same frame.
    /// </summary>
    [DefaultExecutionOrder(32000)]
    public class VibrationImpulseListener : InitializationBehaviour
    {
        /// <summary>
        /// Receives the smoothed strengths, each clamped to 0..1 before smoothing, and the longest
        /// remaining impulse time, which is -1 when any impulse is open-ended; StopVibration raises
        /// it with all zeros.
        /// </summary>
        public delegate void ExternalDeviceVibration(float l, float r, float maxDuration);

        public event ExternalDeviceVibration OnExternalDeviceVibration;

        [SerializeField]
        private bool debugLog = false;
        /// <summary>
        /// True only when the serialized flag is set and Config_Essentials reports a debug build.
        /// </summary>
        public bool DebugLog { get { return debugLog && Config_Essentials.DebugBuild; } }

        [SerializeField]VibrationImpulseHardwareProfile fallbackSettings;
        /// <summary>
        /// Only controller and touch pointer types can be enabled, each by its own config switch;
        /// every other pointer type reads as inactive.
        /// </summary>
        bool Active
        {
            get
            {
                switch (pointerTypeManager.LastPointerType)
                {
                    case PointerTypeManager.PointerType.CONTROLLER: return Config_GameSDK.ControllerVibration;
                    case PointerTypeManager.PointerType.TOUCH: return Config_GameSDK.MobileVibration;
                }
                return false;
            }
        }

        /// <summary>
        /// Desired values are the per-frame targets; the current values are the smoothed output
        /// that ResetVibrationSettings zeroes whenever output is inactive or absent.
        /// </summary>
        float desiredVibrationLeft = 1;
        float desiredVibrationRight = 1;
        float currentVibrationLeft = 1;
        float currentVibrationRight = 1;

        Player player;

        /// <summary>
        /// SmoothDamp velocities that must persist between frames for the smoothing to be
        /// continuous.
        /// </summary>
        float impulseVelLeft;
        float impulseVelRight;

        /// <summary>
        /// Waits for both the base initialization and the service lookup before fetching Rewired
        /// player 0.
        /// </summary>
        protected override IEnumerable AwakeEx()
        {
            //Inject pointerTypeManager before yield, otherwise injection of listeners will fail!
            yield return InitializationBehaviour.WaitAll(base.AwakeEx(), GetService(out pointerTypeManager));
            player = ReInput.players.GetPlayer(0);
        }
        [Injected]
        PointerTypeManager pointerTypeManager;
        /// <summary>
        /// Relies on AwakeEx having injected pointerTypeManager, otherwise the subscription throws.
        /// </summary>
        protected override void OnEnableEx()
        {
            base.OnEnableEx();
            pointerTypeManager.OnInputTypeChanged += PointerTypeManager_OnInputTypeChanged;
        }
        /// <summary>
        /// Unsubscribes and stops any output so no device keeps vibrating while this component is
        /// disabled.
        /// </summary>
        protected override void OnDisableEx()
        {
            base.OnDisableEx();
            pointerTypeManager.OnInputTypeChanged -= PointerTypeManager_OnInputTypeChanged;
            StopVibration();
        }

        private void PointerTypeManager_OnInputTypeChanged()
        {
            //Stop vibration on changed active device
            StopVibration();
        }

        /// <summary>
        /// When inactive, only smoothing state is cleared and no stop is sent to the devices.
        /// </summary>
        void LateUpdate()
        {
            if (!Active)
            {
                ResetVibrationSettings();
                return;
            }

            //Try to get vibration profile -- as this is more performance intense perform it in steps to see which step is slacking off!
            using (TordeRelProfiling.Profile("GetImpulseAt"))
            {
                // Returns false when no impulse is scheduled, which falls through to the reset and
                // stop at the end.
                if (VibrationImpulseModule.GetImpulseAt(this.transform.position, out var l, out var r, out var maxDuration))
                {
                    VibrationImpulseHardwareProfile profile = null;
                    Joystick joystick = null;

                    switch (pointerTypeManager.LastPointerType)
                    {
                        case PointerTypeManager.PointerType.CONTROLLER:
                            // Prefers the last active joystick and otherwise takes the first
                            // joystick with the template; if neither exists or it cannot vibrate,
                            // smoothing is reset and the method returns without calling
                            // StopVibration.
                            joystick = player.controllers.GetLastActiveController<Joystick>();
                            //Device might have no vibration support, so special treatment
                            if (joystick == null && pointerTypeManager.LastPointerType == PointerTypeManager.PointerType.CONTROLLER)
                                joystick = player.controllers.GetFirstControllerWithTemplate<Joystick>();
                            if (joystick == null || !joystick.supportsVibration)
                            {
                                ResetVibrationSettings();
                                return;
                            }
                            // May yield null, in which case the serialized fallback profile is
                            // used.
                            profile = RewiredControllerMetaHandler.GetJoystickVibrationProfile(joystick);
                            break;

                        case PointerTypeManager.PointerType.TOUCH:
                            using (TordeRelProfiling.Profile("GetTouchDeviceVibrationProfile"))
                                profile = RewiredControllerMetaHandler.GetTouchDeviceVibrationProfile();
                            break;

                        case PointerTypeManager.PointerType.XR:
                            using (TordeRelProfiling.Profile("GetXRDeviceVibrationProfile"))
                                profile = RewiredControllerMetaHandler.GetXRDeviceVibrationProfile();
                            break;

                        case PointerTypeManager.PointerType.MOUSE:
                        default:
                            // Mouse input leaves all state untouched and sends nothing.
                            return;
                    }

                    if(profile == null)
                        profile = fallbackSettings;

                    // Without even a fallback profile, smoothing is reset and nothing is sent.
                    if (profile == null)
                    {
                        using (TordeRelProfiling.Profile("ResetVibrationSettings"))
                            ResetVibrationSettings();
                        return;
                    }

                    using (TordeRelProfiling.Profile("update"))
                    {
                        //Get final impact for left and right controller
                        desiredVibrationLeft = Mathf.Clamp01(profile.ImpulseCurve_Left.Evaluate(l) * profile.Gain.x);
                        // Example: l = 0.5, the left curve evaluates to 0.8, Gain.x = 1.5, giving
                        // 1.2, which clamps to 1.
                        desiredVibrationRight = Mathf.Clamp01(profile.ImpulseCurve_Right.Evaluate(r) * profile.Gain.y);
                    }

                    using (TordeRelProfiling.Profile("SmoothDamp"))
                    {
                        //A little smoothness
                        currentVibrationLeft = Mathf.SmoothDamp(currentVibrationLeft, desiredVibrationLeft, ref impulseVelLeft, (desiredVibrationLeft > currentVibrationLeft) ? profile.SmoothTimeUp.x : profile.SmoothTimeDown.x);
                        // Rising targets use SmoothTimeUp and falling targets SmoothTimeDown, so
                        // onset and decay can have different speeds per side.
                        currentVibrationRight = Mathf.SmoothDamp(currentVibrationRight, desiredVibrationRight, ref impulseVelRight, (desiredVibrationRight > currentVibrationRight) ? profile.SmoothTimeUp.y : profile.SmoothTimeDown.y);

                        //Simply disable the vibration if it is below the threshold
                        if (currentVibrationLeft < profile.MinVibrationForActivation.x)
                            currentVibrationLeft = 0;
                        // Example: MinVibrationForActivation.y = 0.05 and a smoothed value of 0.03
                        // becomes 0, so weak tails never reach the motor.
                        if (currentVibrationRight < profile.MinVibrationForActivation.y)
                            currentVibrationRight = 0;

                        if (DebugLog)
                            CSDebug.Log($"Setting vibration: {currentVibrationLeft:0.0000} -- {currentVibrationRight:0.0000}");
                    }

                    //Apply vibration
                    switch (pointerTypeManager.LastPointerType)
                    {
                        case PointerTypeManager.PointerType.CONTROLLER:
                            // joystick is only set in the controller branch above, so this check
                            // guards the apply step.
                            if (joystick != null)
                                joystick.SetVibration(currentVibrationLeft, currentVibrationRight);
                            break;

                        case PointerTypeManager.PointerType.TOUCH:
                            using (TordeRelProfiling.Profile("OnTouchDeviceVibration"))
                                OnExternalDeviceVibration?.Invoke(currentVibrationLeft, currentVibrationRight, maxDuration);
                            break;

                        case PointerTypeManager.PointerType.XR:
                            using (TordeRelProfiling.Profile("OnXRDeviceVibration"))
                                OnExternalDeviceVibration?.Invoke(currentVibrationLeft, currentVibrationRight, maxDuration);
                            break;

                        case PointerTypeManager.PointerType.MOUSE:
                        default:
                            break;
                    }
                    // Returning here skips the reset and stop below, which run only when no
                    // impulse was found.
                    return; //We vibrated because we found an impulse -- otherwise run through to disable this.
                }
            }

            //NO IMPULSE
            ResetVibrationSettings();
            // Both calls are needed: the reset clears smoothing so the next impulse ramps from
            // zero, and the stop silences devices.
            StopVibration();
        }


        /// <summary>
        /// Clears only the smoothing state; the hardware keeps its last setting until StopVibration
        /// or a new SetVibration.
        /// </summary>
        void ResetVibrationSettings()
        {
            impulseVelLeft = 0;
            impulseVelRight = 0;
            currentVibrationLeft = 0;
            currentVibrationRight = 0;
        }

        /// <summary>
        /// The zero event is raised before the Rewired check so external listeners stop even when
        /// Rewired is not ready.
        /// </summary>
        void StopVibration()
        {
            using (TordeRelProfiling.Profile("StopVibration"))
            {
                OnExternalDeviceVibration?.Invoke(0, 0, 0);

                // Without Rewired ready, the player's joysticks are not touched.
                if (!ReInput.isReady)
                    return;

                //Must stop vibration for all potential joysticks
                foreach (var js in player.controllers.Joysticks)
                    if (js.supportsVibration)
                        js.StopVibration();
            }
        }
    }
}
