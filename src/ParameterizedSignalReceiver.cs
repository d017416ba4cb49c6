/*
 * Timeline notification receiver that sends parameterized signal emitters to methods configured
 * per SignalAsset. OnNotify finds the emitter's generic ParameterizedEmitter base and uses its
 * type arguments as the required parameter list. Then, for every event pair whose asset equals the
 * emitter's asset, it calls each configured method whose parameter types match exactly, passing
 * the emitter's values by index.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using ZALVETIA.Essentials;

public class ParameterizedSignalReceiver : MonoBehaviour, INotificationReceiver
{
    [Serializable]
    public class SignalAssetEventPair
    {
        [Serializable]
        public class ParameterizedEvent
        {
            /// <summary>
            /// Resolved on first access from receiver and methodName and then kept; Unity does not
            /// serialize this private field, so it is looked up again after a reload.
            /// </summary>
            private MethodInfo methodInfo;
            [SerializeField]
            private UnityEngine.Object receiver;
            [SerializeField]
            private string methodName;
            [SerializeField]
            private bool runtimeOnly = true;

            public MethodInfo MethodInfo
            {
                get
                {
                    if (methodInfo == null)
                        methodInfo = ReflectionExtensions.GetMethod(receiver.GetType(), methodName, true).method;
                    return methodInfo;
                }
            }
            public UnityEngine.Object Receiver => receiver;
            public string MethodName => methodName;
            public bool RuntimeOnly => runtimeOnly;

            public void Invoke(object[] parameter)
            {
                MethodInfo?.Invoke(receiver, parameter);
            }
        }

        [SerializeField]
        private SignalAsset signalAsset;
        public SignalAsset SignalAsset => signalAsset;
        [SerializeField]
        private List<ParameterizedEvent> events = new List<ParameterizedEvent>();
        public List<ParameterizedEvent> Events => events;
    }

    [SerializeField]
    private List<SignalAssetEventPair> events = new List<SignalAssetEventPair>();

    /// <summary>
    /// Walks up the base types to the first generic type that implements IParameterizedEmitter and
    /// leaves toCheck set to it, so a subclass of ParameterizedEmitter&lt;int, string&gt; yields
    /// that two-argument base.
    /// </summary>
    private static bool AsGenericIParameterizedEmitter(ref Type toCheck)
    {
        while (toCheck != null && toCheck != typeof(object))
        {
            if (toCheck.IsGenericType && typeof(IParameterizedEmitter).IsAssignableFrom(toCheck))
            {
                return true;
            }
            toCheck = toCheck.BaseType;
        }
        return false;
    }

    public void OnNotify(Playable origin, INotification notification, object context)
    {
        // DETECT

        if (!(notification is IParameterizedEmitter basicEmitter))
            return;

        Type basicEmitterType = basicEmitter.GetType();
        if (!AsGenericIParameterizedEmitter(ref basicEmitterType))
            return;

        // These type arguments, in order, form the signature a target method must have.
        Type[] requiredPars = basicEmitterType.GetGenericArguments();
        var triggerAsset = (notification as SignalEmitter).asset;

        // PERFORM

        for (int assetIdx = 0; assetIdx < events.Count; assetIdx++)
        {
            var signalEvent = events[assetIdx];
            if (signalEvent.SignalAsset != triggerAsset)
                continue;

            for (int methodIdx = 0; methodIdx < signalEvent.Events.Count; methodIdx++)
            {
                var pEvent = signalEvent.Events[methodIdx];
                // Events marked runtimeOnly are skipped in edit mode.
                if (pEvent.RuntimeOnly && !Application.isPlaying)
                    continue;
                MethodInfo method = pEvent.MethodInfo;
                if (method == null)
                    continue;

                ParameterInfo[] methodPars = method.GetParameters();

                // Types must match exactly and in the same order; a method taking object or a base
                // type of an argument is not called.
                if (methodPars.Length != requiredPars.Length)
                    continue;

                bool shouldInvoke = true;
                for (int parIdx = 0; parIdx < methodPars.Length; parIdx++)
                {
                    if (methodPars[parIdx].ParameterType != requiredPars[parIdx])
                    {
                        shouldInvoke = false;
                        break;
                    }
                }

                if (!shouldInvoke)
                    continue;

                // Argument i comes from GetParamValue(i), in the same order as the generic
                // arguments.
                object[] args = new object[methodPars.Length];
                for (int i = 0; i < methodPars.Length; i++)
                {
                    args[i] = basicEmitter.GetParamValue(i);
                }

                pEvent.Invoke(args);
            }
        }
    }
}
