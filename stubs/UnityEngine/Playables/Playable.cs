// Stand-in for UnityEngine.Playables (Unity's Playables API): graphs of playables that hold their
// behaviours, inputs, weights, time and play state. Nothing is animated or heard; a PlayableDirector
// evaluates the graph (see PlayableDirector.cs).
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public enum PlayState
    {
        Paused = 0,
        Playing = 1
    }

    public interface IPlayableBehaviour
    {
    }

    public interface IPlayableAsset
    {
        Playable CreatePlayable(PlayableGraph graph, GameObject owner);
        double duration { get; }
        IEnumerable<PlayableBinding> outputs { get; }
    }

    public interface INotification
    {
    }

    public interface INotificationReceiver
    {
        void OnNotify(Playable origin, INotification notification, object context);
    }

    /// <summary>The stand-in's node behind Playable and ScriptPlayable&lt;T&gt;.</summary>
    internal sealed class PlayableNode
    {
        public PlayableGraph.Graph graph;
        public IPlayableBehaviour behaviour;
        public readonly List<PlayableNode> inputs = new List<PlayableNode>();
        public readonly List<float> weights = new List<float>();
        public double time;
        public PlayState state = PlayState.Playing;
        /// <summary>True between the OnBehaviourPlay and OnBehaviourPause the director sent.</summary>
        public bool behaviourPlaying;
    }

    public struct PlayableGraph
    {
        /// <summary>The stand-in's graph: its playables and the director that evaluates it.</summary>
        internal sealed class Graph
        {
            public readonly List<PlayableNode> nodes = new List<PlayableNode>();
            public PlayableDirector director;
            public bool destroyed;
        }

        internal Graph _graph;

        public static PlayableGraph Create() => new PlayableGraph { _graph = new Graph() };

        public bool IsValid() => _graph != null && !_graph.destroyed;

        /// <summary>Evaluates the graph at its director's current time.</summary>
        public void Evaluate() => _graph?.director?.EvaluateGraph();

        /// <summary>
        /// Only flags the graph as destroyed and calls no behaviour. Unity's Destroy destroys every
        /// playable of the graph, and each PlayableBehaviour gets OnPlayableDestroy. Here the
        /// director's Stop sends those callbacks before it calls Destroy.
        /// </summary>
        public void Destroy()
        {
            if (_graph != null)
                _graph.destroyed = true;
        }
    }

    public struct FrameData
    {
        public float weight { get; internal set; }
        public float deltaTime { get; internal set; }
    }

    public struct Playable : IEquatable<Playable>
    {
        internal PlayableNode _node;

        internal Playable(PlayableNode node)
        {
            _node = node;
        }

        public static Playable Null => default(Playable);

        public static Playable Create(PlayableGraph graph, int inputCount = 0) => new Playable(PlayableNodes.Make(graph, null, inputCount));

        public bool IsNull() => _node == null;
        public bool IsValid() => _node != null && !_node.graph.destroyed;
        public PlayableGraph GetGraph() => new PlayableGraph { _graph = _node?.graph };
        public int GetInputCount() => _node.inputs.Count;
        public Playable GetInput(int inputPort) => new Playable(_node.inputs[inputPort]);
        public float GetInputWeight(int inputIndex) => _node.weights[inputIndex];
        public void SetInputWeight(int inputIndex, float weight) => _node.weights[inputIndex] = weight;
        public void SetTime(double value) => _node.time = value;
        public void Play() => _node.state = PlayState.Playing;
        public void Pause() => _node.state = PlayState.Paused;

        public bool Equals(Playable other) => _node == other._node;
        public override bool Equals(object obj) => obj is Playable other && Equals(other);
        public override int GetHashCode() => _node == null ? 0 : _node.GetHashCode();
    }

    internal static class PlayableNodes
    {
        public static PlayableNode Make(PlayableGraph graph, IPlayableBehaviour behaviour, int inputCount)
        {
            var node = new PlayableNode { graph = graph._graph, behaviour = behaviour };
            for (int i = 0; i < inputCount; i++)
            {
                node.inputs.Add(null);
                node.weights.Add(0f);
            }
            graph._graph?.nodes.Add(node);
            return node;
        }

        /// <summary>Connects input to the given port of destination (as PlayableGraph.Connect does).</summary>
        public static void Connect(Playable input, Playable destination, int port, float weight)
        {
            while (destination._node.inputs.Count <= port)
            {
                destination._node.inputs.Add(null);
                destination._node.weights.Add(0f);
            }
            destination._node.inputs[port] = input._node;
            destination._node.weights[port] = weight;
        }
    }

    public struct ScriptPlayable<T> : IEquatable<ScriptPlayable<T>> where T : class, IPlayableBehaviour, new()
    {
        private PlayableNode _node;

        public static ScriptPlayable<T> Create(PlayableGraph graph, int inputCount = 0)
        {
            var playable = new ScriptPlayable<T> { _node = PlayableNodes.Make(graph, new T(), inputCount) };
            (playable._node.behaviour as PlayableBehaviour)?.OnPlayableCreate(playable);
            return playable;
        }

        public T GetBehaviour() => _node?.behaviour as T;

        public static implicit operator Playable(ScriptPlayable<T> playable) => new Playable(playable._node);

        /// <summary>Throws InvalidCastException when the playable holds another behaviour type, as Unity does.</summary>
        public static explicit operator ScriptPlayable<T>(Playable playable)
        {
            if (playable._node != null && !(playable._node.behaviour is T))
                throw new InvalidCastException("Incompatible handle: Cannot cast a Playable to ScriptPlayable<" + typeof(T).Name + ">.");
            return new ScriptPlayable<T> { _node = playable._node };
        }

        public bool Equals(ScriptPlayable<T> other) => _node == other._node;
    }

    /// <summary>Unity's base behaviour: every callback is empty until overridden.</summary>
    public abstract class PlayableBehaviour : IPlayableBehaviour
    {
        public virtual void OnGraphStart(Playable playable) { }
        public virtual void OnGraphStop(Playable playable) { }
        public virtual void OnPlayableCreate(Playable playable) { }
        public virtual void OnPlayableDestroy(Playable playable) { }
        public virtual void OnBehaviourPlay(Playable playable, FrameData info) { }
        public virtual void OnBehaviourPause(Playable playable, FrameData info) { }
        public virtual void PrepareFrame(Playable playable, FrameData info) { }
        public virtual void ProcessFrame(Playable playable, FrameData info, object playerData) { }
    }

    public abstract class PlayableAsset : ScriptableObject, IPlayableAsset
    {
        public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);

        /// <summary>Unity's default: no set length.</summary>
        public virtual double duration => double.PositiveInfinity;

        public virtual IEnumerable<PlayableBinding> outputs => new PlayableBinding[0];
    }

    /// <summary>One output of a playable asset: the key object to bind, its name and the type it takes.</summary>
    public struct PlayableBinding
    {
        public string streamName { get; }
        public Object sourceObject { get; }
        public Type outputTargetType { get; }

        internal PlayableBinding(string streamName, Object sourceObject, Type outputTargetType)
        {
            this.streamName = streamName;
            this.sourceObject = sourceObject;
            this.outputTargetType = outputTargetType;
        }
    }
}
