/*
 * Base component for anything a reward can unlock: it exposes an inspector-set id and reward
 * requirement, and keeps itself registered with the injected UnlockHandler while enabled. Awake
 * waits for both the base setup and the UnlockHandler lookup. Each enable registers and each
 * disable unregisters, so registration tracks the component's active state. Unlock reports success
 * by default, and subclasses may override it.
 */
using ZALVETIA.Essentials;
using UnityEngine;

namespace TelroDex.Unlockables
{
    public abstract class AUnlockable : InitializationBehaviour, IUnlockable
    {
        #region Fields::InspectorAssigned
        [SerializeField, Tooltip("The id of this Component. This is stored within the rewardRequirement reward as consumer to prevent the same reward being consumed by the same IUnlockable twice")] string _id;
        [SerializeField] string _rewardRequirement;
        [Injected] UnlockHandler unlockHandler;
        #endregion

        #region IUnlockable implementation
        public string Id => _id;
        public string RewardRequirement => _rewardRequirement;
        #endregion

        #region Overrides of InitializationBehaviour

        public virtual void Unlock(Response response) => response.Result = CallResult.Success;
        
        protected override System.Collections.IEnumerable AwakeEx()
        {
            yield return WaitAll(
                base.AwakeEx(),
                GetService(out unlockHandler));
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();
            unlockHandler.Register(this);
        }
        protected override void OnDisableEx()
        {
            base.OnDisableEx();
            unlockHandler.UnRegister(this);
        }
        #endregion
    }
}
