// Stand-in for UnityEngine.Timeline.SignalReceiver: a component mapping signal assets to the UnityEvents
// they raise, as its inspector lists would hold them.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Timeline
{
    public class SignalReceiver : MonoBehaviour
    {
        [SerializeField] List<SignalAsset> signals = new List<SignalAsset>();
        [SerializeField] List<UnityEvent> events = new List<UnityEvent>();

        /// <summary>The reaction to the signal, or null when the receiver has none.</summary>
        public UnityEvent GetReaction(SignalAsset key)
        {
            int index = signals.IndexOf(key);
            return index >= 0 ? events[index] : null;
        }
    }
}
