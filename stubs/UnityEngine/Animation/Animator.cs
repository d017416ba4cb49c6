// Stand-in for UnityEngine animation as data: Animator (parameters, layers, current state, its states' behaviours called), RuntimeAnimatorController, AnimatorStateInfo, StateMachineBehaviour, AnimationClip, AnimationEvent, Animation; no curves are evaluated, only a clip's time runs and fires its events.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType
    {
        Float = 1,
        Int = 3,
        Bool = 4,
        Trigger = 9
    }

    public enum AnimatorUpdateMode
    {
        Normal = 0,
        AnimatePhysics = 1,
        UnscaledTime = 2
    }

    public class AnimatorControllerParameter
    {
        public string name { get; set; } = "";
        public int nameHash => Animator.StringToHash(name);
        public AnimatorControllerParameterType type { get; set; }
        public float defaultFloat { get; set; }
        public int defaultInt { get; set; }
        public bool defaultBool { get; set; }
    }

    public class AnimationClip : Object
    {
        public float length { get; set; }
        public float frameRate { get; set; } = 60f;
        public bool legacy { get; set; }
        public WrapMode wrapMode { get; set; }
        /// <summary>The clip's animation events, called by name on the animator's GameObject when the clip's time passes theirs.</summary>
        public AnimationEvent[] events { get; set; } = new AnimationEvent[0];
    }

    public class AnimationEvent
    {
        public string functionName { get; set; } = "";
        public float time { get; set; }
    }

    /// <summary>
    /// A controller's content. Unity builds it in the editor; in the stand-in the parameters, layers and states
    /// are set in code (these setters are the stand-in's own).
    /// </summary>
    public class RuntimeAnimatorController : Object
    {
        public AnimatorControllerParameter[] parameters { get; set; } = new AnimatorControllerParameter[0];
        public string[] layerNames { get; set; } = { "Base Layer" };
        /// <summary>State names per layer index.</summary>
        public Dictionary<int, string[]> states { get; set; } = new Dictionary<int, string[]>();
        /// <summary>Base-layer transitions: the state a trigger leads to, from any state.</summary>
        public Dictionary<string, string> triggerTransitions { get; set; } = new Dictionary<string, string>();
        /// <summary>The clip each base-layer state plays.</summary>
        public Dictionary<string, AnimationClip> stateClips { get; set; } = new Dictionary<string, AnimationClip>();
        /// <summary>The state machine behaviours on each state (by name), called as an animator enters, stays in and leaves it.</summary>
        public Dictionary<string, StateMachineBehaviour[]> stateBehaviours { get; set; } = new Dictionary<string, StateMachineBehaviour[]>();
    }

    public struct AnimatorStateInfo
    {
        internal int _fullPathHash;
        internal int _shortNameHash;
        internal float _normalizedTime;
        internal float _length;

        /// <summary>
        /// normalizedTime stays at the value Play set and length stays 0, as Update never advances
        /// them; in Unity both follow the playing state.
        /// </summary>
        public int nameHash => _fullPathHash;
        public float normalizedTime => _normalizedTime;
        public float length => _length;
        /// <summary>
        /// Fixed values here; Unity reports the state's speed and whether its motion loops.
        /// </summary>
        public float speed => 1f;
        public bool loop => false;
    }

    public class Animator : Behaviour
    {
        private RuntimeAnimatorController _controller;
        private readonly Dictionary<int, float> _floats = new Dictionary<int, float>();
        private readonly Dictionary<int, int> _ints = new Dictionary<int, int>();
        private readonly Dictionary<int, bool> _bools = new Dictionary<int, bool>();
        private readonly Dictionary<int, AnimatorStateInfo> _currentStates = new Dictionary<int, AnimatorStateInfo>();
        /// <summary>Per layer: the state played, and the state whose behaviours were entered (with its info).</summary>
        private readonly Dictionary<int, string> _stateNames = new Dictionary<int, string>();
        private readonly Dictionary<int, (string name, AnimatorStateInfo info)> _enteredStates = new Dictionary<int, (string, AnimatorStateInfo)>();
        private AnimationClip _clip;
        private float _clipTime;
        private bool _clipEntered;

        public float speed { get; set; } = 1f;
        public AnimatorUpdateMode updateMode { get; set; }
        public bool keepAnimatorStateOnDisable { get; set; }
        public bool fireEvents { get; set; } = true;
        public bool isInitialized => _controller != null;

        /// <summary>Assigning a controller resets the parameters to its defaults.</summary>
        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return _controller; }
            set
            {
                _controller = value;
                _floats.Clear();
                _ints.Clear();
                _bools.Clear();
                _currentStates.Clear();
                _stateNames.Clear();
                _enteredStates.Clear();
                _clip = null;
                if (value == null)
                    return;
                foreach (var parameter in value.parameters)
                {
                    switch (parameter.type)
                    {
                        case AnimatorControllerParameterType.Float: _floats[parameter.nameHash] = parameter.defaultFloat; break;
                        case AnimatorControllerParameterType.Int: _ints[parameter.nameHash] = parameter.defaultInt; break;
                        default: _bools[parameter.nameHash] = parameter.defaultBool; break;
                    }
                }
            }
        }

        public AnimatorControllerParameter[] parameters => _controller != null ? (AnimatorControllerParameter[])_controller.parameters.Clone() : new AnimatorControllerParameter[0];
        public int parameterCount => _controller != null ? _controller.parameters.Length : 0;
        public AnimatorControllerParameter GetParameter(int index) => _controller.parameters[index];

        public int layerCount => _controller != null ? _controller.layerNames.Length : 0;
        public string GetLayerName(int layerIndex) => _controller.layerNames[layerIndex];

        /// <summary>A stable 32-bit hash of the name (CRC-32 of its UTF-8 bytes).</summary>
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return (int)~crc;
        }

        public void SetFloat(string name, float value) => _floats[StringToHash(name)] = value;
        public void SetFloat(int id, float value) => _floats[id] = value;
        /// <summary>
        /// dampTime and deltaTime are ignored and the value is set at once; Unity eases toward it
        /// over dampTime.
        /// </summary>
        public void SetFloat(string name, float value, float dampTime, float deltaTime) => SetFloat(name, value);
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => _floats.TryGetValue(id, out float value) ? value : 0f;

        public void SetInteger(string name, int value) => _ints[StringToHash(name)] = value;
        public void SetInteger(int id, int value) => _ints[id] = value;
        public int GetInteger(string name) => GetInteger(StringToHash(name));
        public int GetInteger(int id) => _ints.TryGetValue(id, out int value) ? value : 0;

        public void SetBool(string name, bool value) => _bools[StringToHash(name)] = value;
        public void SetBool(int id, bool value) => _bools[id] = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => _bools.TryGetValue(id, out bool value) && value;

        /// <summary>A trigger stays set until reset or until a controller's transition on it is taken.</summary>
        public void SetTrigger(string name) => _bools[StringToHash(name)] = true;
        public void SetTrigger(int id) => _bools[id] = true;
        public void ResetTrigger(string name) => _bools[StringToHash(name)] = false;
        public void ResetTrigger(int id) => _bools[id] = false;

        public bool HasState(int layerIndex, int stateID)
        {
            if (_controller == null || !_controller.states.TryGetValue(layerIndex, out var names))
                return false;
            string layerName = layerIndex < _controller.layerNames.Length ? _controller.layerNames[layerIndex] : "";
            foreach (var stateName in names)
            {
                if (StringToHash(stateName) == stateID || StringToHash(layerName + "." + stateName) == stateID)
                    return true;
            }
            return false;
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => Play(StringToHash(stateName), layer, normalizedTime, stateName);
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) => Play(stateNameHash, layer, normalizedTime, null);
        /// <summary>
        /// fixedTime is dropped, so the state starts at normalized time 0.
        /// </summary>
        public void PlayInFixedTime(string stateName, int layer = -1, float fixedTime = float.NegativeInfinity) => Play(stateName, layer);
        public void PlayInFixedTime(int stateNameHash, int layer = -1, float fixedTime = float.NegativeInfinity) => Play(stateNameHash, layer);
        /// <summary>
        /// No blend: the state switches at once, with the duration and offset ignored; Unity
        /// cross-fades over the given time.
        /// </summary>
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f) => Play(stateName, layer);
        public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f) => Play(stateHashName, layer);

        private void Play(int hash, int layer, float normalizedTime, string stateName)
        {
            int layerIndex = layer < 0 ? 0 : layer;
            string layerName = _controller != null && layerIndex < _controller.layerNames.Length ? _controller.layerNames[layerIndex] : "Base Layer";
            int fullPath = hash;
            _stateNames[layerIndex] = ShortName(stateName, hash);
            if (stateName != null && !stateName.Contains("."))
                fullPath = StringToHash(layerName + "." + stateName);
            else if (stateName == null && _controller != null && _controller.states.TryGetValue(layerIndex, out var names))
            {
                foreach (var name in names)
                {
                    if (StringToHash(name) == hash)
                    {
                        fullPath = StringToHash(layerName + "." + name);
                        _stateNames[layerIndex] = name;
                    }
                }
            }
            _currentStates[layerIndex] = new AnimatorStateInfo
            {
                _fullPathHash = fullPath,
                _shortNameHash = stateName != null && !stateName.Contains(".") ? hash : StringToHash(ShortName(stateName, hash)),
                _normalizedTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime
            };
        }

        private string ShortName(string stateName, int hash)
        {
            if (stateName == null)
                return null;
            int dot = stateName.LastIndexOf('.');
            return dot >= 0 ? stateName.Substring(dot + 1) : stateName;
        }

        /// <summary>
        /// Takes a transition whose trigger is set (consuming it) into its state, calls the state machine behaviours of each
        /// layer's state (OnStateExit of the state left and OnStateEnter of the state entered, else OnStateUpdate), then runs
        /// the base-layer state's clip by deltaTime: the events it passes are called, and the clip stops at its end. No
        /// curves are evaluated.
        /// </summary>
        public void Update(float deltaTime)
        {
            if (_controller == null)
                return;
            foreach (var transition in _controller.triggerTransitions)
            {
                if (!GetBool(transition.Key))
                    continue;
                ResetTrigger(transition.Key);
                Play(transition.Value, 0);
                _controller.stateClips.TryGetValue(transition.Value, out _clip);
                _clipTime = 0f;
                _clipEntered = true;
                break;
            }
            foreach (var state in new List<KeyValuePair<int, string>>(_stateNames))
                CallBehaviours(state.Key, state.Value);
            if (_clip == null)
                return;
            AnimationClip clip = _clip;
            float from = _clipTime;
            _clipTime = Mathf.Min(_clipTime + deltaTime * speed, clip.length);
            bool entered = _clipEntered;
            _clipEntered = false;
            // The clip stops at its end whatever its wrapMode; Unity loops a looping state's clip.
            if (_clipTime >= clip.length)
                _clip = null;
            if (!fireEvents)
                return;
            foreach (AnimationEvent animationEvent in clip.events)
            {
                if ((animationEvent.time > from || entered && animationEvent.time >= from) && animationEvent.time <= _clipTime)
                    gameObject.SendMessage(animationEvent.functionName, SendMessageOptions.RequireReceiver);
            }
        }

        private void CallBehaviours(int layer, string state)
        {
            AnimatorStateInfo info = _currentStates[layer];
            bool had = _enteredStates.TryGetValue(layer, out var entered);
            bool enters = !had || entered.name != state;
            if (had && enters && _controller.stateBehaviours.TryGetValue(entered.name ?? "", out var exited))
                foreach (StateMachineBehaviour behaviour in exited)
                    behaviour.OnStateExit(this, entered.info, layer);
            _enteredStates[layer] = (state, info);
            if (_controller.stateBehaviours.TryGetValue(state ?? "", out var behaviours))
                foreach (StateMachineBehaviour behaviour in behaviours)
                {
                    if (enters)
                        behaviour.OnStateEnter(this, info, layer);
                    else
                        behaviour.OnStateUpdate(this, info, layer);
                }
        }

        /// <summary>The stand-in's frame step for the active animators (called after the Update phase); an exception in one
        /// (a state machine behaviour's, say) is logged and the others and the frame go on, as Unity does.</summary>
        internal static void UpdateAll()
        {
            foreach (Animator animator in FindObjectsOfType<Animator>())
            {
                try
                {
                    if (animator._controller != null && animator.isActiveAndEnabled)
                        animator.Update(animator.updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime);
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e, animator);
                }
            }
        }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    /// <summary>Legacy animation component: which clip plays is held, nothing moves.</summary>
    public sealed class Animation : Behaviour
    {
        private readonly Dictionary<string, AnimationClip> _clips = new Dictionary<string, AnimationClip>();
        private string _playing;

        public AnimationClip clip { get; set; }
        public WrapMode wrapMode { get; set; }
        /// <summary>
        /// Nothing ever ends a clip here, so this stays true until Stop; Unity's clips end by
        /// themselves.
        /// </summary>
        public bool isPlaying => _playing != null;

        public bool Play()
        {
            if (clip == null)
                return false;
            _playing = clip.name;
            return true;
        }

        /// <summary>
        /// The clip dictionary is never filled, so this always returns false; Unity's plays a clip
        /// added to the component.
        /// </summary>
        public bool Play(string animation)
        {
            if (!_clips.ContainsKey(animation))
                return false;
            _playing = animation;
            return true;
        }

        public void Stop() { _playing = null; }

        public void Stop(string name)
        {
            if (_playing == name)
                _playing = null;
        }
    }
}
