// Stand-in for UnityEngine.Audio.AudioMixer: exposed parameters held by name; no audio output.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> _parameters = new Dictionary<string, float>();

        /// <summary>The stand-in's own, for the host: exposes a parameter as the mixer asset does (Unity's are made in the editor).</summary>
        public void ExposeParameter(string name, float value)
        {
            _parameters[name] = value;
        }

        /// <summary>False for a parameter that is not exposed, as in Unity.</summary>
        public bool SetFloat(string name, float value)
        {
            if (!_parameters.ContainsKey(name))
                return false;
            _parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            return _parameters.TryGetValue(name, out value);
        }
    }
}
