// Stand-in for the Timeline package (UnityEngine.Timeline): a TimelineAsset holds tracks, a track holds
// clips (each with its PlayableAsset) and markers; attributes are kept for reflection. Tracks, clips
// and markers are made in code (CreateTrack/CreateClip/CreateMarker) where Unity's editor would.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class TrackClipTypeAttribute : Attribute
    {
        public readonly Type inspectedType;

        public TrackClipTypeAttribute(Type clipClass)
        {
            inspectedType = clipClass;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TrackBindingTypeAttribute : Attribute
    {
        public readonly Type type;

        public TrackBindingTypeAttribute(Type type)
        {
            this.type = type;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TrackColorAttribute : Attribute
    {
        public Color color { get; }

        public TrackColorAttribute(float r, float g, float b)
        {
            color = new Color(r, g, b);
        }
    }

    public interface IMarker
    {
        double time { get; set; }
        TrackAsset parent { get; }
    }

    public abstract class Marker : ScriptableObject, IMarker
    {
        [SerializeField] private double m_Time;

        public double time { get => m_Time; set => m_Time = value; }
        public TrackAsset parent { get; internal set; }
    }

    public class SignalAsset : ScriptableObject
    {
    }

    /// <summary>A marker that, when the playhead passes it, sends itself to the track binding's receivers.</summary>
    public class SignalEmitter : Marker, INotification
    {
        [SerializeField] private SignalAsset m_Asset;

        public SignalAsset asset { get => m_Asset; set => m_Asset = value; }
    }

    public class TimelineClip
    {
        /// <summary>Unity's length for a clip whose asset has none.</summary>
        public const double kDefaultClipDurationInSeconds = 5;

        public Object asset { get; set; }
        public double start { get; set; }
        public double duration { get; set; }
        public double end => start + duration;
        public string displayName { get; set; }
        public TrackAsset parentTrack { get; internal set; }
    }

    public abstract class TrackAsset : PlayableAsset
    {
        private readonly List<TimelineClip> _clips = new List<TimelineClip>();
        private readonly List<IMarker> _markers = new List<IMarker>();

        public IEnumerable<TimelineClip> GetClips() => _clips;

        public IEnumerable<IMarker> GetMarkers() => _markers;

        /// <summary>Adds a clip after the last one, as long as its asset (or 5 s if it has no length).</summary>
        public TimelineClip CreateClip<T>() where T : ScriptableObject, IPlayableAsset
        {
            T asset = ScriptableObject.CreateInstance<T>();
            double length = asset.duration;
            var clip = new TimelineClip
            {
                asset = asset,
                start = _clips.Count == 0 ? 0 : _clips.Max(c => c.end),
                duration = double.IsInfinity(length) || length <= 0 ? TimelineClip.kDefaultClipDurationInSeconds : length,
                displayName = typeof(T).Name,
                parentTrack = this
            };
            _clips.Add(clip);
            return clip;
        }

        public T CreateMarker<T>(double time) where T : ScriptableObject, IMarker
        {
            T marker = ScriptableObject.CreateInstance<T>();
            marker.time = time;
            if (marker is Marker m)
                m.parent = this;
            _markers.Add(marker);
            return marker;
        }

        /// <summary>The default mixer: a playable with one input a clip.</summary>
        public virtual Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount) => Playable.Create(graph, inputCount);

        /// <summary>A track is played through its mixer, which the director builds.</summary>
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) => Playable.Null;

        public override double duration => Math.Max(_clips.Count == 0 ? 0 : _clips.Max(c => c.end), _markers.Count == 0 ? 0 : _markers.Max(m => m.time));

        /// <summary>One output named as the track, taking the type of its TrackBindingType attribute.</summary>
        public override IEnumerable<PlayableBinding> outputs
        {
            get
            {
                var attribute = (TrackBindingTypeAttribute)Attribute.GetCustomAttribute(GetType(), typeof(TrackBindingTypeAttribute));
                yield return new PlayableBinding(name, this, attribute?.type);
            }
        }
    }

    public class MarkerTrack : TrackAsset
    {
    }

    public class TimelineAsset : PlayableAsset
    {
        private readonly List<TrackAsset> _tracks = new List<TrackAsset>();

        public T CreateTrack<T>(string name) where T : TrackAsset, new()
        {
            T track = ScriptableObject.CreateInstance<T>();
            track.name = name;
            _tracks.Add(track);
            return track;
        }

        public IEnumerable<TrackAsset> GetOutputTracks() => _tracks;

        /// <summary>Every track of the stand-in is a root track (tracks are not grouped).</summary>
        public IEnumerable<TrackAsset> GetRootTracks() => _tracks;

        public override IEnumerable<PlayableBinding> outputs => _tracks.SelectMany(t => t.outputs);

        public override double duration => _tracks.Count == 0 ? 0 : _tracks.Max(t => t.duration);

        /// <summary>Playing a timeline goes through its director.</summary>
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) => Playable.Create(graph);
    }

    /// <summary>
    /// The stand-in's playback of one TimelineAsset in a director's graph: a mixer per track (from the
    /// track's CreateTrackMixer) with the clips' playables as its inputs.
    /// </summary>
    internal sealed class TimelinePlayback
    {
        private readonly List<KeyValuePair<TrackAsset, Playable>> _mixers = new List<KeyValuePair<TrackAsset, Playable>>();

        public TimelinePlayback(TimelineAsset timeline, PlayableGraph graph, GameObject owner)
        {
            foreach (TrackAsset track in timeline.GetOutputTracks())
            {
                List<TimelineClip> clips = track.GetClips().ToList();
                Playable mixer = track.CreateTrackMixer(graph, owner, clips.Count);
                for (int i = 0; i < clips.Count; i++)
                {
                    if (clips[i].asset is IPlayableAsset asset && !mixer.IsNull())
                        PlayableNodes.Connect(asset.CreatePlayable(graph, owner), mixer, i, 0f);
                }
                _mixers.Add(new KeyValuePair<TrackAsset, Playable>(track, mixer));
            }
        }

        /// <summary>
        /// A clip weighs 1 while start &lt;= time &lt; end, else 0; entering gives OnBehaviourPlay, leaving
        /// OnBehaviourPause (weight 0). Markers in (from, to] are sent on; a jump back sends those in [0, to].
        /// </summary>
        public void Evaluate(double from, double to, PlayableDirector director)
        {
            if (to < from)
                from = -1;
            foreach (KeyValuePair<TrackAsset, Playable> entry in _mixers)
            {
                Object binding = director.GetGenericBinding(entry.Key);
                Playable mixer = entry.Value;
                List<TimelineClip> clips = entry.Key.GetClips().ToList();
                for (int i = 0; mixer._node != null && i < clips.Count && i < mixer.GetInputCount(); i++)
                {
                    PlayableNode node = mixer._node.inputs[i];
                    bool inside = to >= clips[i].start && to < clips[i].end;
                    mixer.SetInputWeight(i, inside ? 1f : 0f);
                    if (node == null)
                        continue;
                    var input = new Playable(node);
                    var behaviour = node.behaviour as PlayableBehaviour;
                    if (inside && !node.behaviourPlaying)
                    {
                        node.behaviourPlaying = true;
                        behaviour?.OnBehaviourPlay(input, new FrameData { weight = 1f });
                    }
                    else if (!inside && node.behaviourPlaying)
                    {
                        node.behaviourPlaying = false;
                        behaviour?.OnBehaviourPause(input, new FrameData { weight = 0f });
                    }
                    if (inside)
                    {
                        node.time = to - clips[i].start;
                        behaviour?.PrepareFrame(input, new FrameData { weight = 1f });
                        behaviour?.ProcessFrame(input, new FrameData { weight = 1f }, binding);
                    }
                }
                if (mixer._node != null)
                {
                    (mixer._node.behaviour as PlayableBehaviour)?.PrepareFrame(mixer, new FrameData { weight = 1f });
                    (mixer._node.behaviour as PlayableBehaviour)?.ProcessFrame(mixer, new FrameData { weight = 1f }, binding);
                }
                foreach (IMarker marker in entry.Key.GetMarkers())
                {
                    if (marker is INotification notification && marker.time > from && marker.time <= to)
                        Notify(binding, mixer, notification);
                }
            }
        }

        /// <summary>Graph pause: playing clips get OnBehaviourPause with their current weight.</summary>
        public void PauseAll()
        {
            foreach (KeyValuePair<TrackAsset, Playable> entry in _mixers)
            {
                PlayableNode mixer = entry.Value._node;
                for (int i = 0; mixer != null && i < mixer.inputs.Count; i++)
                {
                    PlayableNode node = mixer.inputs[i];
                    if (node == null || !node.behaviourPlaying)
                        continue;
                    node.behaviourPlaying = false;
                    (node.behaviour as PlayableBehaviour)?.OnBehaviourPause(new Playable(node), new FrameData { weight = mixer.weights[i] });
                }
            }
        }

        private static void Notify(Object binding, Playable origin, INotification notification)
        {
            GameObject target = binding as GameObject ?? (binding as Component)?.gameObject;
            if (target == null)
                return;
            foreach (INotificationReceiver receiver in target.GetComponents<Component>().OfType<INotificationReceiver>())
                receiver.OnNotify(origin, notification, null);
        }
    }
}
