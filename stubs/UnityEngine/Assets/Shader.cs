// Stand-in for UnityEngine.Shader, Material and MaterialPropertyBlock: properties held in dictionaries by stable property id; no GPU.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> s_PropertyIds = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        private static readonly HashSet<string> s_GlobalKeywords = new HashSet<string>();

        /// <summary>The same id for the same name for the whole run; ids are handed out in order of first use.</summary>
        public static int PropertyToID(string name)
        {
            if (!s_PropertyIds.TryGetValue(name, out int id))
            {
                id = s_PropertyIds.Count + 1;
                s_PropertyIds.Add(name, id);
            }
            return id;
        }

        /// <summary>Every shader name is found: the stand-in makes one Shader per name.</summary>
        public static Shader Find(string name)
        {
            if (name == null)
                return null;
            // Unity gives null for a name that no loaded shader has; this stub builds and caches a
            // new Shader for any non-null name instead.
            if (!s_Shaders.TryGetValue(name, out var shader) || shader == null)
            {
                shader = new Shader { name = name };
                s_Shaders[name] = shader;
            }
            return shader;
        }

        public int renderQueue { get; set; } = 2000;

        /// <summary>
        /// Global keywords are only recorded in this private set, which nothing in this class
        /// reads; Unity applies them to the shaders it renders with.
        /// </summary>
        public static void EnableKeyword(string keyword) { s_GlobalKeywords.Add(keyword); }
        public static void DisableKeyword(string keyword) { s_GlobalKeywords.Remove(keyword); }
    }

    /// <summary>
    /// Typed values by property id (the stand-in's own helper). Kept in a list, so that Object.Instantiate's copy of a
    /// material gets its own list rather than sharing one.
    /// </summary>
    internal sealed class PropertyStore
    {
        private readonly List<KeyValuePair<int, object>> _values;

        public PropertyStore() : this(new List<KeyValuePair<int, object>>()) { }

        public PropertyStore(List<KeyValuePair<int, object>> values)
        {
            _values = values;
        }

        public bool isEmpty => _values.Count == 0;
        public bool Has(int id) => _values.FindIndex(p => p.Key == id) >= 0;
        public void Clear() => _values.Clear();

        public void Set(int id, object value)
        {
            int index = _values.FindIndex(p => p.Key == id);
            if (index >= 0)
                _values[index] = new KeyValuePair<int, object>(id, value);
            else
                _values.Add(new KeyValuePair<int, object>(id, value));
        }

        public T Get<T>(int id)
        {
            int index = _values.FindIndex(p => p.Key == id);
            return index >= 0 && _values[index].Value is T typed ? typed : default;
        }

        public void CopyFrom(PropertyStore other)
        {
            foreach (var pair in other._values)
                Set(pair.Key, pair.Value);
        }
    }

    public class Material : Object
    {
        private const int FromShaderQueue = -1;

        // Lists, not dictionaries: Object.Instantiate gives a copy its own lists.
        private List<KeyValuePair<int, object>> _propertyValues = new List<KeyValuePair<int, object>>();
        private List<string> _keywords = new List<string>();
        private int _renderQueue = FromShaderQueue;

        private PropertyStore Properties => new PropertyStore(_propertyValues);

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        /// <summary>A copy of the source: shader, properties, keywords and queue.</summary>
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            Properties.CopyFrom(source.Properties);
            _keywords.AddRange(source._keywords);
            _renderQueue = source._renderQueue;
            enableInstancing = source.enableInstancing;
            globalIlluminationFlags = source.globalIlluminationFlags;
        }

        public Shader shader { get; set; }
        public bool enableInstancing { get; set; }
        public MaterialGlobalIlluminationFlags globalIlluminationFlags { get; set; } = MaterialGlobalIlluminationFlags.EmissiveIsBlack;

        /// <summary>The shader's queue until one is set; -1 resets to the shader's.</summary>
        public int renderQueue
        {
            get { return _renderQueue != FromShaderQueue ? _renderQueue : shader != null ? shader.renderQueue : 2000; }
            set { _renderQueue = value; }
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        public void EnableKeyword(string keyword)
        {
            if (!_keywords.Contains(keyword))
                _keywords.Add(keyword);
        }

        public void DisableKeyword(string keyword) { _keywords.Remove(keyword); }

        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => Properties.Set(nameID, value);
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => Properties.Get<float>(nameID);

        public void SetInt(string name, int value) => SetFloat(name, value);
        public void SetInt(int nameID, int value) => SetFloat(nameID, value);
        public int GetInt(string name) => (int)GetFloat(name);
        public int GetInt(int nameID) => (int)GetFloat(nameID);
        /// <summary>
        /// SetInteger and GetInteger store and read a float here, as SetInt does, while Unity keeps
        /// integer properties as true integers; so 16777217 reads back as 16777216 after the float
        /// rounding.
        /// </summary>
        public void SetInteger(string name, int value) => SetFloat(name, value);
        public void SetInteger(int nameID, int value) => SetFloat(nameID, value);
        public int GetInteger(string name) => (int)GetFloat(name);
        public int GetInteger(int nameID) => (int)GetFloat(nameID);

        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => Properties.Set(nameID, value);
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => Properties.Get<Color>(nameID);

        public void SetVector(string name, Vector4 value) => SetVector(Shader.PropertyToID(name), value);
        public void SetVector(int nameID, Vector4 value) => Properties.Set(nameID, value);

        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
        public void SetTexture(int nameID, Texture value) => Properties.Set(nameID, value);
    }

    [System.Flags]
    public enum MaterialGlobalIlluminationFlags
    {
        None = 0,
        RealtimeEmissive = 1,
        BakedEmissive = 2,
        EmissiveIsBlack = 4,
        AnyEmissive = 3
    }

    public sealed class MaterialPropertyBlock
    {
        private readonly PropertyStore _properties = new PropertyStore();

        public bool isEmpty => _properties.isEmpty;

        public void Clear() => _properties.Clear();

        internal void CopyFrom(MaterialPropertyBlock other) => _properties.CopyFrom(other._properties);

        public void SetFloat(string name, float value) => _properties.Set(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => _properties.Set(nameID, value);
        public float GetFloat(string name) => _properties.Get<float>(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => _properties.Get<float>(nameID);
        public void SetInt(string name, int value) => SetFloat(name, value);
        public void SetInt(int nameID, int value) => SetFloat(nameID, value);
        public int GetInt(string name) => (int)GetFloat(name);
        public void SetColor(string name, Color value) => _properties.Set(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => _properties.Set(nameID, value);
        public Color GetColor(string name) => _properties.Get<Color>(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => _properties.Get<Color>(nameID);
        public void SetVector(string name, Vector4 value) => _properties.Set(Shader.PropertyToID(name), value);
        public void SetVector(int nameID, Vector4 value) => _properties.Set(nameID, value);
        public void SetTexture(string name, Texture value) => _properties.Set(Shader.PropertyToID(name), value);
        public void SetTexture(int nameID, Texture value) => _properties.Set(nameID, value);
    }
}
