/*
 * Turns the Rewired skill action into a one-frame bool on a named root binding. Registering adds
 * an Update-loop delegate for the action's ButtonPressed event, and that delegate records the
 * frame. LateUpdate then writes true to the binding only on that same frame and false otherwise.
 * Touch input skips the delegate, and a change of input type re-registers so that choice is made
 * again; unregistering clears the binding.
 */
using UnityEngine;
using ZALVETIA.Essentials;
using ZALVETIA.GameSDK.PlayerInput;
using ZALVETIA.GameSDK.PlayerInput.Rewired;
using Rewired;

namespace TelroDex {
    namespace Skills {
        public class Skill_InputDelegator_Rewired : AInputDelegator_Rewired {
            [SerializeField]
            private string skillAction = "Skill";

            [Injected]
            private RootBinding<bool> skillInputRootBinding;

            [SerializeField]
            private string skillInputRootBindingName;
            
            /// <summary>
            /// Frame of the last recorded press; -1 never equals Time.frameCount, so it stands for
            /// no press.
            /// </summary>
            private int lastInputDownFrameCnt = -1;

            private PointerTypeManager pointerTypeManager;
            
            protected override System.Collections.IEnumerable AwakeEx() {
                yield return WaitAll(
                    base.AwakeEx(),
                    GetService(out skillInputRootBinding, skillInputRootBindingName)
                );

                pointerTypeManager = PointerTypeManager.instance;
            }

            protected override void OnEnableEx() {
                base.OnEnableEx();
                Register();
                pointerTypeManager.OnInputTypeChanged += PointerTypeManager_OnInputTypeChanged;
            }

            protected override void OnDisableEx() {
                base.OnDisableEx();
                // Detaches the handler only if the singleton still exists.
                if(PointerTypeManager.DoesSingletonInstanceExist(false)) {
                    pointerTypeManager.OnInputTypeChanged -= PointerTypeManager_OnInputTypeChanged;
                }
            }

            private void PointerTypeManager_OnInputTypeChanged() {
                // Only a registered delegator re-registers, and the cycle re-runs the touch check
                // in _Register.
                if(!IsRegistered) {
                    return;
                }
                UnRegister();
                Register();
            }

            protected override void _Register() {
                base._Register();
                // Resets the press so one recorded before this registration can't count.
                lastInputDownFrameCnt = -1;
                if(pointerTypeManager.LastPointerType == PointerTypeManager.PointerType.Touch) {
                    return;
                }

                Player.AddInputEventDelegate(
                    SkillInputDown,
                    UpdateLoopType.Update,
                    InputActionEventType.ButtonPressed,
                    skillAction
                );
            }

            protected override void _UnRegister() {
                // Clears the binding first so it can't stay true after the delegate is removed.
                skillInputRootBinding.SetImmediate(false);
                lastInputDownFrameCnt = -1;
                base._UnRegister();
                Player.RemoveInputEventDelegate(
                    SkillInputDown,
                    UpdateLoopType.Update,
                    InputActionEventType.ButtonPressed,
                    skillAction
                );
            }

            private void SkillInputDown(InputActionEventData obj) {
                lastInputDownFrameCnt = Time.frameCount;
            }

            /// <summary>
            /// LateUpdate runs after Update, where the delegate was registered to be called, so a
            /// press recorded this frame is seen in the same frame.
            /// </summary>
            private void LateUpdate() {
                // With touch input the binding is left as it is.
                if(pointerTypeManager.LastPointerType == PointerTypeManager.PointerType.Touch) {
                    return;
                }
                skillInputRootBinding.SetImmediate(IsRegistered && lastInputDownFrameCnt == Time.frameCount);
            }
        }
    }
}
