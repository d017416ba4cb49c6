/*
 * Plays a named chroma animation on a layer each time the component is enabled, with an optional
 * loop. It stops that animation on disable only when stopOnDisable is set.
 */
using System.Collections;
using ZALVETIA.Essentials;
using UnityEngine;

namespace ZALVETIA.RazerChroma
{
    public class RazerChroma_PlayAnimationOnEnable : InitializationBehaviour
    {
        [SerializeField] string layer;
        [SerializeField] string chromaName;
        [SerializeField] bool loop;
        [SerializeField] bool stopOnDisable;

        [Injected] RazerChromaEffectsManager effectManager;

        protected override IEnumerable AwakeEx()
        {
            yield return WaitAll(base.AwakeEx(),
                GetService(out effectManager, null, false, true, true));
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();
            // This runs on every enable, so re-enabling the component starts the animation again.
            effectManager.PlayChroma(layer, chromaName, loop);
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();
            // With stopOnDisable false, the animation keeps playing after the component is
            // disabled.
            if (stopOnDisable)
            {
                effectManager.StopChroma(layer, chromaName);
            }
        }
    }
}
