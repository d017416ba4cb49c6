// Stands in for Unity's UnityEngine.AnimationCurve, Keyframe, WeightedMode and WrapMode (cubic Hermite curve).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode
    {
        Once = 1,
        Loop = 2,
        PingPong = 4,
        Default = 0,
        ClampForever = 8,
        Clamp = 1,
    }

    public enum WeightedMode
    {
        None = 0,
        In = 1,
        Out = 2,
        Both = In | Out,
    }

    [Serializable]
    public struct Keyframe
    {
        private float m_Time;
        private float m_Value;
        private float m_InTangent;
        private float m_OutTangent;
        /// <summary>
        /// Set by the constructors, but this stub has no weightedMode property to read or change
        /// it, unlike Unity's Keyframe, which has one.
        /// </summary>
        private int m_WeightedMode;
        private float m_InWeight;
        private float m_OutWeight;

        public Keyframe(float time, float value)
            : this(time, value, 0F, 0F)
        {
        }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            m_Time = time;
            m_Value = value;
            m_InTangent = inTangent;
            m_OutTangent = outTangent;
            m_WeightedMode = 0;
            m_InWeight = 0F;
            m_OutWeight = 0F;
        }
        public Keyframe(float time, float value, float inTangent, float outTangent, float inWeight, float outWeight)
            : this(time, value, inTangent, outTangent)
        {
            m_WeightedMode = (int)WeightedMode.Both;
            m_InWeight = inWeight;
            m_OutWeight = outWeight;
        }

        public float time { get => m_Time; set => m_Time = value; }
        public float value { get => m_Value; set => m_Value = value; }
        public float inTangent { get => m_InTangent; set => m_InTangent = value; }
        public float outTangent { get => m_OutTangent; set => m_OutTangent = value; }
        public float inWeight { get => m_InWeight; set => m_InWeight = value; }
        public float outWeight { get => m_OutWeight; set => m_OutWeight = value; }
    }

    // Keys are kept sorted by time. Between two keys the curve is a cubic Hermite spline built from
    // the left key's outTangent and the right key's inTangent; an infinite tangent makes it a step.
    // Key weights are stored but not used (the curve is evaluated as unweighted).
    [Serializable]
    public class AnimationCurve : IEquatable<AnimationCurve>
    {
        private List<Keyframe> _keys = new List<Keyframe>();

        public AnimationCurve(params Keyframe[] keys)
        {
            if (keys != null) this.keys = keys;
        }
        public AnimationCurve()
        {
        }

        public Keyframe[] keys
        {
            get => _keys.ToArray();
            set
            {
                _keys = new List<Keyframe>(value ?? new Keyframe[0]);
                _keys.Sort((a, b) => a.time.CompareTo(b.time));
            }
        }

        public int length => _keys.Count;

        public WrapMode preWrapMode { get; set; } = WrapMode.ClampForever;
        public WrapMode postWrapMode { get; set; } = WrapMode.ClampForever;

        public float Evaluate(float time)
        {
            int count = _keys.Count;
            if (count == 0) return 0F;
            if (count == 1) return _keys[0].value;

            float start = _keys[0].time, end = _keys[count - 1].time;
            float range = end - start;
            if (time < start) time = Wrap(time, start, range, preWrapMode);
            else if (time > end) time = Wrap(time, start, range, postWrapMode);

            if (time <= start) return _keys[0].value;
            if (time >= end) return _keys[count - 1].value;

            int right = 1;
            while (right < count - 1 && _keys[right].time < time) right++;
            Keyframe k0 = _keys[right - 1], k1 = _keys[right];
            return HermiteInterpolate(time, k0, k1);
        }

        static float Wrap(float time, float start, float range, WrapMode mode)
        {
            if (range <= 0F) return start;
            switch (mode)
            {
                case WrapMode.Loop: return start + Mathf.Repeat(time - start, range);
                case WrapMode.PingPong: return start + Mathf.PingPong(time - start, range);
                default: return time;
            }
        }

        static float HermiteInterpolate(float time, Keyframe k0, Keyframe k1)
        {
            float dt = k1.time - k0.time;
            if (dt <= 0F) return k0.value;
            float m0 = k0.outTangent, m1 = k1.inTangent;
            if (float.IsInfinity(m0) || float.IsInfinity(m1)) return k0.value;
            float t = (time - k0.time) / dt;
            float t2 = t * t, t3 = t2 * t;
            float h00 = 2F * t3 - 3F * t2 + 1F;
            float h10 = t3 - 2F * t2 + t;
            float h01 = -2F * t3 + 3F * t2;
            float h11 = t3 - t2;
            return h00 * k0.value + h10 * dt * m0 + h01 * k1.value + h11 * dt * m1;
        }

        public static AnimationCurve Constant(float timeStart, float timeEnd, float value)
            => Linear(timeStart, value, timeEnd, value);

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0.0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0.0f));
        }

        public override bool Equals(object o) => o is AnimationCurve c && Equals(c);
        public bool Equals(AnimationCurve other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            if (_keys.Count != other._keys.Count || preWrapMode != other.preWrapMode || postWrapMode != other.postWrapMode) return false;
            for (int i = 0; i < _keys.Count; i++)
                if (!_keys[i].Equals(other._keys[i])) return false;
            return true;
        }
        public override int GetHashCode() => _keys.Count.GetHashCode() ^ preWrapMode.GetHashCode();
    }
}
