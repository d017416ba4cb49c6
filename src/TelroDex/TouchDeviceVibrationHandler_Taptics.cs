/*
 * Listens to external-device vibration events from a vibration impulse listener, gated by the
 * Active property. The listener is resolved in AwakeEx, OnEnableEx subscribes only while Active is
 * true, and OnDisableEx always unsubscribes. The event handler returns at once outside the editor.
 */
using ZALVETIA.GameSDK.PlayerInput.Rewired.Vibration;
using UnityEngine;
using ZALVETIA.Essentials;

namespace TelroDex {
    namespace Unlockables {
        public class TouchDeviceVibrationHandler_Taptics : InitializationBehaviour {
            [SerializeField]
            private bool activeOnIOs;

            [SerializeField]
            private bool activeOnAndroid = true;

            [Injected]
            private VibrationImpulseListener vibrationImpulseListener;
            
            private int _value;

            /// <summary>
            /// Fixed to false, so OnEnableEx never attaches the handler.
            /// </summary>
            private bool Active => false;

            /// <summary>
            /// Stores the new level and ignores duration; a zero request while the stored level is
            /// already zero returns early.
            /// </summary>
            private void SetNewVibrationValue(int value, float duration) {
                if(_value == 0 && value == 0) {
                    return;
                }
                
                _value = value;
            }

            protected override System.Collections.IEnumerable AwakeEx() {
                yield return WaitAll(
                    base.AwakeEx(),
                    GetService(out vibrationImpulseListener)
                );
            }

            protected override void OnEnableEx() {
                base.OnEnableEx();
                if(Active) {
                    vibrationImpulseListener.OnExternalDeviceVibration += VibrationImpulseListener_OnTouchDeviceVibration;
                }
            }

            protected override void OnDisableEx() {
                base.OnDisableEx();
                vibrationImpulseListener.OnExternalDeviceVibration -= VibrationImpulseListener_OnTouchDeviceVibration;
            }

            private void VibrationImpulseListener_OnTouchDeviceVibration(float leftVibration, float rightVibration, float duration) {
                if(!Application.isEditor) {
                    return;
                }
            }
        }
    }
}
