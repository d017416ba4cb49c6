// Stands in for Unity's UnityEngine.JsonUtility, handing on to Newtonsoft.Json with Unity's rules:
// only fields are written, public or [SerializeField], not [NonSerialized]; enums as numbers;
// a reference to a UnityEngine.Object is written as {"instanceID": n}.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private sealed class UnityFieldsResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = new List<MemberInfo>();
                var stack = new Stack<Type>();
                for (Type t = objectType; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                {
                    stack.Push(t);
                }
                foreach (Type t in stack)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        // Fields whose custom class type lacks [Serializable] are still written by
                        // this stub, whereas Unity skips them.
                        if (!f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false) || f.IsDefined(typeof(SerializeReference), false))
                            && !typeof(Delegate).IsAssignableFrom(f.FieldType) && !typeof(System.Collections.IDictionary).IsAssignableFrom(f.FieldType))
                        {
                            members.Add(f);
                        }
                    }
                }
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Readable = true;
                property.Writable = true;
                return property;
            }
        }

        private sealed class ObjectReferenceConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);

            public override bool CanRead => true;

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteStartObject();
                writer.WritePropertyName("instanceID");
                writer.WriteValue(value is Object o && o != null ? o.GetInstanceID() : 0);
                writer.WriteEndObject();
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                Newtonsoft.Json.Linq.JToken.Load(reader);
                return existingValue;
            }
        }

        private static JsonSerializerSettings Settings(bool pretty) => new JsonSerializerSettings
        {
            ContractResolver = new UnityFieldsResolver(),
            Formatting = pretty ? Formatting.Indented : Formatting.None,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            NullValueHandling = NullValueHandling.Include,
            Converters = { new ObjectReferenceConverter() }
        };

        /// <summary>Writes an object's own fields; its UnityEngine.Object references inside are written as instance IDs.</summary>
        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
            {
                return "";
            }
            JsonSerializerSettings settings = Settings(prettyPrint);
            var serializer = JsonSerializer.Create(settings);
            if (!(serializer.ContractResolver.ResolveContract(obj.GetType()) is JsonObjectContract contract))
            {
                return "{}";
            }
            var root = new Newtonsoft.Json.Linq.JObject();
            foreach (JsonProperty property in contract.Properties)
            {
                object value = property.ValueProvider.GetValue(obj);
                root[property.PropertyName] = value == null ? Newtonsoft.Json.Linq.JValue.CreateNull() : Newtonsoft.Json.Linq.JToken.FromObject(value, serializer);
            }
            return root.ToString(settings.Formatting);
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            }
            return JsonConvert.DeserializeObject(json, type, Settings(false));
        }
    }
}
