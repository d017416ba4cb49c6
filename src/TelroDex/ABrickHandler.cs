/*
 * Base for singleton brick handlers that follow a shared BrickHandlerMeta root binding. AwakeEx
 * finds the binding by its serialized name. OnEnableEx subscribes the subclass's MetaChanged to
 * DataChanged, and OnDisableEx resets the data and unsubscribes, so subclasses hear meta changes
 * only while enabled.
 */
using System.Collections;
using ZALVETIA.Essentials;
using UnityEngine;

namespace TelroDex
{
    public abstract class ABrickHandler<T> : SingletonInitializationBehaviour<T> where T : InitializationBehaviour
    {
        [Injected] protected RootBinding<BrickHandlerMeta> metaRootBinding;
        [SerializeField] private string metaRootBindingName;

        /// <summary>
        /// The bound check comes first, so Data is read only when a binding is present.
        /// </summary>
        public bool HasValidMeta => metaRootBinding.IsBound && metaRootBinding.Data.Valid; 

        protected override IEnumerable AwakeEx()
        {
            yield return WaitAll(
                base.AwakeEx(),
                GetService(out metaRootBinding, metaRootBindingName));
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();
            metaRootBinding.DataChanged += MetaChanged;
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();
            // The data is reset while the handler is still subscribed, so if the reset raises
            // DataChanged, MetaChanged sees the change to default.
            metaRootBinding.SetImmediate(default);
            metaRootBinding.DataChanged -= MetaChanged;
        }

        protected abstract void MetaChanged(BrickHandlerMeta before, BrickHandlerMeta after);
    }    
}
