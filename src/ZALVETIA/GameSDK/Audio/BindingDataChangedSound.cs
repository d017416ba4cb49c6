/*
 * Plays one configured audio event at this object's position each time the bound source reports a
 * data change. The audio service, optionally chosen by name, is looked up during initialization.
 * The change handler is subscribed on enable and removed on disable. The two ignore flags drop
 * changes that start from an unbound source or that leave the source unbound.
 */
using System.Collections;
using ZALVETIA.Essentials;
using UnityEngine;

namespace ZALVETIA.GameSDK.Audio
{
    /// <summary>
    /// Plays the specified event when a binding data changes.
    /// Optionally ignore the set from default and set to default events.
    /// </summary>
    public class BindingDataChangedSound : InitializationBehaviour<IBinding>
    {
        [Injected] private IAudioEventHandler audioEventHandler;
        [SerializeField] private string audioEventHandlerName = "";
        [SerializeField] private string audioId = "";

        [SerializeField] private bool ignoreSetFromDefault;
        [SerializeField] private bool ignoreSetToDefault;

        protected override IEnumerable AwakeEx()
        {
            yield return InitializationBehaviour.WaitAll(
                base.AwakeEx(),
                TryGetService(out audioEventHandler, name: audioEventHandlerName));
            
            // Without a matching service the component turns itself off, and Source_OnDataChanged
            // also guards its call with a null check.
            if(audioEventHandler == null) enabled = false;
        }
        
        protected override void OnEnableEx()
        {
            base.OnEnableEx();
            source.OnDataChanged += Source_OnDataChanged;
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();
            source.OnDataChanged -= Source_OnDataChanged;
        }

        private void Source_OnDataChanged(bool wasBoundBefore)
        {
            // wasBoundBefore false means the change gave a value to a previously unbound source,
            // and IsBound false afterwards means the change reset it; either case can be filtered
            // independently.
            if (!wasBoundBefore && ignoreSetFromDefault) return;
            if (!source.IsBound && ignoreSetToDefault) return;
            
            audioEventHandler?.Play(audioId, transform.position);
        }
    }
}
