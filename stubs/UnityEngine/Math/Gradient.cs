// Stands in for Unity's UnityEngine.Gradient, GradientColorKey, GradientAlphaKey and GradientMode.
using System;

namespace UnityEngine
{
    public enum GradientMode
    {
        Blend = 0,
        Fixed = 1,
        PerceptualBlend = 2,
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    // Colour and alpha keys are evaluated separately: Blend interpolates linearly between the keys around
    // the time, Fixed takes the first key at or after it; outside the keys the end key holds.
    [Serializable]
    public class Gradient : IEquatable<Gradient>
    {
        private GradientColorKey[] _colorKeys = { new GradientColorKey(Color.white, 0F), new GradientColorKey(Color.white, 1F) };
        private GradientAlphaKey[] _alphaKeys = { new GradientAlphaKey(1F, 0F), new GradientAlphaKey(1F, 1F) };

        public GradientMode mode { get; set; } = GradientMode.Blend;

        public GradientColorKey[] colorKeys
        {
            get => (GradientColorKey[])_colorKeys.Clone();
            set
            {
                _colorKeys = value == null ? new GradientColorKey[0] : (GradientColorKey[])value.Clone();
                Array.Sort(_colorKeys, (a, b) => a.time.CompareTo(b.time));
            }
        }

        public GradientAlphaKey[] alphaKeys
        {
            get => (GradientAlphaKey[])_alphaKeys.Clone();
            set
            {
                _alphaKeys = value == null ? new GradientAlphaKey[0] : (GradientAlphaKey[])value.Clone();
                Array.Sort(_alphaKeys, (a, b) => a.time.CompareTo(b.time));
            }
        }

        public Color Evaluate(float time)
        {
            Color c = Color.white;
            int n = _colorKeys.Length;
            if (n > 0)
            {
                int i = FindSegment(n, k => _colorKeys[k].time, time, out float t);
                c = i < 0 ? _colorKeys[~i].color : Color.LerpUnclamped(_colorKeys[i].color, _colorKeys[i + 1].color, t);
            }
            int m = _alphaKeys.Length;
            if (m > 0)
            {
                int i = FindSegment(m, k => _alphaKeys[k].time, time, out float t);
                c.a = i < 0 ? _alphaKeys[~i].alpha : Mathf.LerpUnclamped(_alphaKeys[i].alpha, _alphaKeys[i + 1].alpha, t);
            }
            else c.a = 1F;
            return c;
        }

        // Returns the left index of the segment holding time (t = fraction within it),
        // or ~index of the single key whose value holds.
        int FindSegment(int count, Func<int, float> timeOf, float time, out float t)
        {
            t = 0F;
            if (time <= timeOf(0)) return ~0;
            if (time >= timeOf(count - 1)) return ~(count - 1);
            int right = 1;
            while (timeOf(right) < time) right++;
            // Only Fixed is checked here, so PerceptualBlend blends linearly in RGB exactly like
            // Blend in this stub, while Unity blends that mode in a perceptual colour space.
            if (mode == GradientMode.Fixed) return ~right;
            float t0 = timeOf(right - 1), t1 = timeOf(right);
            t = t1 > t0 ? (time - t0) / (t1 - t0) : 1F;
            return right - 1;
        }

        public override bool Equals(object o) => o is Gradient g && Equals(g);
        public bool Equals(Gradient other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            if (mode != other.mode || _colorKeys.Length != other._colorKeys.Length || _alphaKeys.Length != other._alphaKeys.Length) return false;
            for (int i = 0; i < _colorKeys.Length; i++)
                if (!_colorKeys[i].Equals(other._colorKeys[i])) return false;
            for (int i = 0; i < _alphaKeys.Length; i++)
                if (!_alphaKeys[i].Equals(other._alphaKeys[i])) return false;
            return true;
        }
        public override int GetHashCode() => mode.GetHashCode() ^ _colorKeys.Length ^ (_alphaKeys.Length << 8);
    }
}
