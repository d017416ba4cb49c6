/*
 * Maps the selected element to the input delegator named by its InputDelegatorType and moves
 * registration along with it: when the bound data changes, the old delegator is unregistered and
 * the new one registered. Delegators are cached per type in a static dictionary shared by all
 * binders. The cache is filled either by searching this object's children or by external
 * registration.
 */
using ZALVETIA.Essentials.CheatGui;
using System.Collections.Generic;
using UnityEngine;
using ZALVETIA.Essentials;
using System;

namespace ZALVETIA.GameSDK.PlayerInput
{
    public class SelectedElementInputDelegatorBinder : BindingToBinding<ISelectableElement, IInputDelegator>
    {
        private static Dictionary<Type, IInputDelegator> inputDelegatorMapping = new Dictionary<Type, IInputDelegator>();

        protected override IInputDelegator GetData(ISelectableElement source)
        {
            if (source == null) { return null; }
            
            IInputDelegator ret;
            // The children are searched again when the type is missing from the cache or the
            // cached value is not a live Component. A failed search stores null, which is retried
            // on the next call.
            if (!inputDelegatorMapping.TryGetValue(source.InputDelegatorType, out ret) || ret as Component == null)
            {
                ret = GetComponentInChildren(source.InputDelegatorType) as IInputDelegator;
                if(ret == null) { Debug.LogError($"No inputDelegator for type {source.InputDelegatorType} found."); }
                inputDelegatorMapping[source.InputDelegatorType] = ret;
            }

            return ret;
        }

        protected override void DataChanges(IInputDelegator before, IInputDelegator after)
        {
            before?.UnRegister();
            base.DataChanges(before, after);
            after?.Register();
        }

        public static void RegisterExternalInputDelegator(IInputDelegator inputDelegator)
        {
            // The first delegator registered for a type is kept; later ones of the same type are
            // ignored.
            if (!inputDelegatorMapping.ContainsKey(inputDelegator.GetType()))
            {
                inputDelegatorMapping.Add(inputDelegator.GetType(), inputDelegator);
            }
        }

        public static void UnRegisterExternalInputDelegator(IInputDelegator inputDelegator)
        {
            // Removes the entry for the type even when it holds a different instance.
            inputDelegatorMapping.Remove(inputDelegator.GetType());
        }
    }
}
