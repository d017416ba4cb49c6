// Stands in for Unity's UnityEngine.Color (linear RGBA floats).
using System;
using System.Globalization;

namespace UnityEngine
{
    [Serializable]
    [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.Fields)]
    public struct Color : IEquatable<Color>, IFormattable
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public Color(float r, float g, float b) { this.r = r; this.g = g; this.b = b; a = 1.0F; }

        public static Color red => new Color(1F, 0F, 0F, 1F);
        public static Color green => new Color(0F, 1F, 0F, 1F);
        public static Color blue => new Color(0F, 0F, 1F, 1F);
        public static Color white => new Color(1F, 1F, 1F, 1F);
        public static Color black => new Color(0F, 0F, 0F, 1F);
        public static Color yellow => new Color(1F, 235F / 255F, 4F / 255F, 1F);
        public static Color cyan => new Color(0F, 1F, 1F, 1F);
        public static Color magenta => new Color(1F, 0F, 1F, 1F);
        public static Color gray => new Color(.5F, .5F, .5F, 1F);
        public static Color grey => new Color(.5F, .5F, .5F, 1F);
        public static Color clear => new Color(0F, 0F, 0F, 0F);

        public float grayscale => 0.299F * r + 0.587F * g + 0.114F * b;
        public Color linear => new Color(Mathf.GammaToLinearSpace(r), Mathf.GammaToLinearSpace(g), Mathf.GammaToLinearSpace(b), a);
        public Color gamma => new Color(Mathf.LinearToGammaSpace(r), Mathf.LinearToGammaSpace(g), Mathf.LinearToGammaSpace(b), a);
        public float maxColorComponent => Mathf.Max(Mathf.Max(r, g), b);

        public float this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return r;
                    case 1: return g;
                    case 2: return b;
                    case 3: return a;
                    default: throw new IndexOutOfRangeException("Invalid Color index(" + index + ")!");
                }
            }
            set
            {
                switch (index)
                {
                    case 0: r = value; break;
                    case 1: g = value; break;
                    case 2: b = value; break;
                    case 3: a = value; break;
                    default: throw new IndexOutOfRangeException("Invalid Color index(" + index + ")!");
                }
            }
        }

        public static Color Lerp(Color a, Color b, float t)
        {
            t = Mathf.Clamp01(t);
            return LerpUnclamped(a, b, t);
        }
        public static Color LerpUnclamped(Color a, Color b, float t)
            => new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);

        public static void RGBToHSV(Color rgbColor, out float H, out float S, out float V)
        {
            float max = Mathf.Max(rgbColor.r, rgbColor.g, rgbColor.b);
            float min = Mathf.Min(rgbColor.r, rgbColor.g, rgbColor.b);
            float delta = max - min;
            V = max;
            S = max > 0F ? delta / max : 0F;
            if (delta <= 0F) { H = 0F; return; }
            float h;
            if (max == rgbColor.r) h = (rgbColor.g - rgbColor.b) / delta;
            else if (max == rgbColor.g) h = 2F + (rgbColor.b - rgbColor.r) / delta;
            else h = 4F + (rgbColor.r - rgbColor.g) / delta;
            h /= 6F;
            if (h < 0F) h += 1F;
            H = h;
        }

        public static Color HSVToRGB(float H, float S, float V) => HSVToRGB(H, S, V, true);
        public static Color HSVToRGB(float H, float S, float V, bool hdr)
        {
            Color retval = white;
            if (S == 0) { retval.r = V; retval.g = V; retval.b = V; return retval; }
            if (V == 0) { retval.r = 0; retval.g = 0; retval.b = 0; return retval; }
            float t_S = S, t_V = V;
            float h_to_floor = H * 6.0f;
            int temp = (int)Mathf.Floor(h_to_floor);
            float t = h_to_floor - temp;
            float var_1 = t_V * (1 - t_S);
            float var_2 = t_V * (1 - t_S * t);
            float var_3 = t_V * (1 - t_S * (1 - t));
            switch (temp)
            {
                case 0: retval.r = t_V; retval.g = var_3; retval.b = var_1; break;
                case 1: retval.r = var_2; retval.g = t_V; retval.b = var_1; break;
                case 2: retval.r = var_1; retval.g = t_V; retval.b = var_3; break;
                case 3: retval.r = var_1; retval.g = var_2; retval.b = t_V; break;
                case 4: retval.r = var_3; retval.g = var_1; retval.b = t_V; break;
                case 5: retval.r = t_V; retval.g = var_1; retval.b = var_2; break;
                case 6: retval.r = t_V; retval.g = var_3; retval.b = var_1; break;
                case -1: retval.r = t_V; retval.g = var_1; retval.b = var_2; break;
            }
            if (!hdr)
            {
                retval.r = Mathf.Clamp(retval.r, 0.0f, 1.0f);
                retval.g = Mathf.Clamp(retval.g, 0.0f, 1.0f);
                retval.b = Mathf.Clamp(retval.b, 0.0f, 1.0f);
            }
            return retval;
        }

        public static Color operator +(Color a, Color b) => new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a);
        public static Color operator -(Color a, Color b) => new Color(a.r - b.r, a.g - b.g, a.b - b.b, a.a - b.a);
        public static Color operator *(Color a, Color b) => new Color(a.r * b.r, a.g * b.g, a.b * b.b, a.a * b.a);
        public static Color operator *(Color a, float b) => new Color(a.r * b, a.g * b, a.b * b, a.a * b);
        public static Color operator *(float b, Color a) => new Color(a.r * b, a.g * b, a.b * b, a.a * b);
        public static Color operator /(Color a, float b) => new Color(a.r / b, a.g / b, a.b / b, a.a / b);

        // Approximate, through Vector4 ==.
        public static bool operator ==(Color lhs, Color rhs) => (Vector4)lhs == (Vector4)rhs;
        public static bool operator !=(Color lhs, Color rhs) => !(lhs == rhs);

        public static implicit operator Vector4(Color c) => new Vector4(c.r, c.g, c.b, c.a);
        public static implicit operator Color(Vector4 v) => new Color(v.x, v.y, v.z, v.w);

        public override bool Equals(object other) => other is Color c && Equals(c);
        public bool Equals(Color other) => r.Equals(other.r) && g.Equals(other.g) && b.Equals(other.b) && a.Equals(other.a);
        public override int GetHashCode() => ((Vector4)this).GetHashCode();

        public override string ToString() => ToString(null, null);
        public string ToString(string format) => ToString(format, null);
        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format)) format = "F3";
            if (formatProvider == null) formatProvider = CultureInfo.InvariantCulture.NumberFormat;
            return string.Format("RGBA({0}, {1}, {2}, {3})", r.ToString(format, formatProvider), g.ToString(format, formatProvider), b.ToString(format, formatProvider), a.ToString(format, formatProvider));
        }
    }
}
