// Stand-in for UnityEngine.Playables.PlayableDirector: plays a PlayableAsset (a TimelineAsset) by
// building its graph and evaluating it at the director's time: clips get OnBehaviourPlay/Pause and
// ProcessFrame with their track's binding, and markers that time passes are sent to the binding's
// INotificationReceivers. Time advances each frame in the game-time modes, else only when code sets
// it and calls Evaluate. Bindings and exposed references are held by key. Nothing is animated or heard.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Timeline;

namespace UnityEngine.Playables
{
    public enum DirectorUpdateMode
    {
        DSPClock = 0,
        GameTime = 1,
        UnscaledGameTime = 2,
        Manual = 3
    }

    public enum DirectorWrapMode
    {
        Hold = 0,
        Loop = 1,
        None = 2
    }

    public class PlayableDirector : Behaviour, IExposedPropertyTable
    {
        [SerializeField] private PlayableAsset m_PlayableAsset;
        private readonly Dictionary<Object, Object> _bindings = new Dictionary<Object, Object>();
        private readonly Dictionary<PropertyName, Object> _references = new Dictionary<PropertyName, Object>();
        private PlayableGraph _graph;
        private TimelinePlayback _timeline;
        private bool _playing;
        private double _lastTime = -1;

        public DirectorUpdateMode timeUpdateMode { get; set; } = DirectorUpdateMode.GameTime;
        public DirectorWrapMode extrapolationMode { get; set; } = DirectorWrapMode.Hold;
        public double time { get; set; }
        public double initialTime { get; set; }
        public bool playOnAwake { get; set; } = true;
        public double duration => m_PlayableAsset == null ? 0 : m_PlayableAsset.duration;
        public PlayState state => _playing && _graph.IsValid() ? PlayState.Playing : PlayState.Paused;
        public PlayableGraph playableGraph => _graph;

        /// <summary>Raised when a playing or paused graph is stopped (by Stop or by reaching the end with wrap mode None).</summary>
        public event System.Action<PlayableDirector> stopped;
        /// <summary>Raised when Play is called.</summary>
        public event System.Action<PlayableDirector> played;
        /// <summary>Raised when Pause is called.</summary>
        public event System.Action<PlayableDirector> paused;

        /// <summary>Setting another asset stops the current graph.</summary>
        public PlayableAsset playableAsset
        {
            get => m_PlayableAsset;
            set
            {
                if (m_PlayableAsset == value)
                    return;
                Stop();
                m_PlayableAsset = value;
            }
        }

        /// <summary>A director that plays on awake starts when it is enabled, as in Unity.</summary>
        internal override void OnEngineEnable()
        {
            if (playOnAwake && !_playing)
                Play();
        }

        public void Play()
        {
            if (!_graph.IsValid())
                RebuildGraph();
            _playing = true;
            played?.Invoke(this);
        }

        public void Play(PlayableAsset asset)
        {
            playableAsset = asset;
            Play();
        }

        /// <summary>Playing clips get OnBehaviourPause with their current weight.</summary>
        public void Pause()
        {
            _playing = false;
            _timeline?.PauseAll();
            paused?.Invoke(this);
        }

        public void Resume()
        {
            if (_graph.IsValid())
                _playing = true;
        }

        /// <summary>Playing clips are paused, then every behaviour gets OnGraphStop and OnPlayableDestroy; time goes back to initialTime.</summary>
        public void Stop()
        {
            _playing = false;
            if (!_graph.IsValid())
                return;
            _timeline?.PauseAll();
            foreach (PlayableNode node in _graph._graph.nodes)
                (node.behaviour as PlayableBehaviour)?.OnGraphStop(new Playable(node));
            foreach (PlayableNode node in _graph._graph.nodes)
                (node.behaviour as PlayableBehaviour)?.OnPlayableDestroy(new Playable(node));
            _graph.Destroy();
            _timeline = null;
            time = initialTime;
            stopped?.Invoke(this);
        }

        public void RebuildGraph()
        {
            Stop();
            _graph = PlayableGraph.Create();
            _graph._graph.director = this;
            _lastTime = -1;
            if (m_PlayableAsset is TimelineAsset timeline)
                _timeline = new TimelinePlayback(timeline, _graph, gameObject);
            else if (m_PlayableAsset != null)
                m_PlayableAsset.CreatePlayable(_graph, gameObject);
            foreach (PlayableNode node in _graph._graph.nodes.ToList())
                (node.behaviour as PlayableBehaviour)?.OnGraphStart(new Playable(node));
        }

        /// <summary>Evaluates at the current time, building the graph first if there is none.</summary>
        public void Evaluate()
        {
            if (!_graph.IsValid())
                RebuildGraph();
            EvaluateGraph();
        }

        internal void EvaluateGraph()
        {
            _timeline?.Evaluate(_lastTime, time, this);
            _lastTime = time;
        }

        /// <summary>
        /// The stand-in's frame step for the playing directors in the game-time modes (called in the Update phase). An
        /// exception in a director's update is logged and the others and the frame go on, as Unity does.
        /// </summary>
        internal static void UpdateAll()
        {
            foreach (PlayableDirector director in FindObjectsOfType<PlayableDirector>())
            {
                if (!director._playing || !director._graph.IsValid() || director.timeUpdateMode == DirectorUpdateMode.Manual || !director.isActiveAndEnabled)
                    continue;
                try
                {
                    director.time += director.timeUpdateMode == DirectorUpdateMode.UnscaledGameTime ? Time.unscaledDeltaTime : Time.deltaTime;
                    if (director.time >= director.duration)
                    {
                        if (director.extrapolationMode == DirectorWrapMode.None)
                        {
                            director.Stop();
                            continue;
                        }
                        director.time = director.extrapolationMode == DirectorWrapMode.Loop && director.duration > 0 ? director.time % director.duration : director.duration;
                    }
                    director.EvaluateGraph();
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e, director);
                }
            }
        }

        public Object GetGenericBinding(Object key) => key != null && _bindings.TryGetValue(key, out Object value) ? value : null;

        public void SetGenericBinding(Object key, Object value)
        {
            if (key != null)
                _bindings[key] = value;
        }

        public void SetReferenceValue(PropertyName id, Object value) => _references[id] = value;

        /// <summary>idValid tells whether the table holds an entry for id (which may be null).</summary>
        public Object GetReferenceValue(PropertyName id, out bool idValid)
        {
            idValid = _references.TryGetValue(id, out Object value);
            return value;
        }

        public void ClearReferenceValue(PropertyName id) => _references.Remove(id);
    }
}
