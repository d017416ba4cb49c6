/*
 * Base for input delegators bound to the first Rewired player. Register and UnRegister call the
 * subclass hooks only when the state actually changes, so repeated calls do nothing. Disabling the
 * component always unregisters it.
 */
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.CheatGui;
using Rewired;
using UnityEngine;

namespace ZALVETIA.GameSDK.PlayerInput.Rewired
{
    public abstract class AInputDelegator_Rewired : InitializationBehaviour, IInputDelegator
    {
        public bool IsRegistered { get; protected set; }

        protected virtual void _Register() { }
        protected virtual void _UnRegister() { }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();
            // Player is assigned only here, so it is null until the component has been enabled
            // once.
            Player = ReInput.players.GetPlayer(0);
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();

            UnRegister();
        }

        public void Register()
        {
            if (IsRegistered) { return; }

            _Register();
            IsRegistered = true;
        }

        public void UnRegister()
        {
            if (!IsRegistered) { return; }

            _UnRegister();
            IsRegistered = false;
        }

        public Player Player { get; private set; }
    };
}
