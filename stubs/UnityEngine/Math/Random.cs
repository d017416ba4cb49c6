// Stands in for Unity's UnityEngine.Random (seedable xorshift128 generator).
using System;

namespace UnityEngine
{
    public static class Random
    {
        [Serializable]
        public struct State
        {
            internal uint s0, s1, s2, s3;
        }

        /// <summary>
        /// Seeded once from Environment.TickCount. This stub has no InitState(int) like Unity's, so
        /// the only way to restart or repeat a sequence is to assign the state property.
        /// </summary>
        static State _state = Seeded(Environment.TickCount);

        static State Seeded(int seed)
        {
            var s = new State();
            s.s0 = (uint)seed;
            s.s1 = s.s0 * 1812433253U + 1U;
            s.s2 = s.s1 * 1812433253U + 1U;
            s.s3 = s.s2 * 1812433253U + 1U;
            return s;
        }

        static uint Next()
        {
            uint t = _state.s0 ^ (_state.s0 << 11);
            _state.s0 = _state.s1;
            _state.s1 = _state.s2;
            _state.s2 = _state.s3;
            _state.s3 = _state.s3 ^ (_state.s3 >> 19) ^ t ^ (t >> 8);
            return _state.s3;
        }

        public static State state
        {
            get => _state;
            set => _state = value;
        }

        // 0..1, both ends included.
        public static float value => (Next() & 0x7FFFFFU) / 8388607.0F;

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        // max is exclusive; when max < min the result lies in (max, min].
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive) return minInclusive;
            if (maxExclusive > minInclusive)
                return (int)(minInclusive + (long)(Next() % (uint)((long)maxExclusive - minInclusive)));
            return (int)(minInclusive - (long)(Next() % (uint)((long)minInclusive - maxExclusive)));
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = value * Mathf.PI * 2F;
                float r = Mathf.Sqrt(value);
                return new Vector2(Mathf.Cos(angle) * r, Mathf.Sin(angle) * r);
            }
        }

        public static Quaternion rotation => rotationUniform;

        public static Quaternion rotationUniform
        {
            get
            {
                // Shoemake's uniform random rotation.
                float u1 = value, u2 = value * Mathf.PI * 2F, u3 = value * Mathf.PI * 2F;
                float a = Mathf.Sqrt(1F - u1), b = Mathf.Sqrt(u1);
                return new Quaternion(a * Mathf.Sin(u2), a * Mathf.Cos(u2), b * Mathf.Sin(u3), b * Mathf.Cos(u3)).normalized;
            }
        }
    }
}
