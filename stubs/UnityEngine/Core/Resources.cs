// Stands in for Unity's UnityEngine.Resources: a registry of assets by path that the host (or a test)
// fills with UnityHost.RegisterResource; a path nobody registered loads null, as a missing asset does.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class ResourceRequest : AsyncOperation
    {
        internal Object _asset;

        public Object asset => _asset;
    }

    public static class Resources
    {
        private static readonly List<KeyValuePair<string, Object>> _registry = new List<KeyValuePair<string, Object>>();

        private static string Normalize(string path) => (path ?? "").Replace('\\', '/').Trim('/');

        internal static void Register(string path, Object asset) => _registry.Add(new KeyValuePair<string, Object>(Normalize(path), asset));

        internal static void Reset() => _registry.Clear();

        private static IEnumerable<Object> At(string path, Type type, bool folder)
        {
            string p = Normalize(path);
            return _registry
                .Where(e => string.Equals(e.Key, p, StringComparison.OrdinalIgnoreCase)
                    || (folder && (p.Length == 0 || e.Key.StartsWith(p + "/", StringComparison.OrdinalIgnoreCase))))
                .Select(e => e.Value)
                .Where(o => o != null && type.IsInstanceOfType(o));
        }

        public static Object Load(string path) => Load(path, typeof(Object));

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type systemTypeInstance) => At(path, systemTypeInstance, false).FirstOrDefault();

        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));

        public static Object[] LoadAll(string path, Type systemTypeInstance) => At(path, systemTypeInstance, true).ToArray();

        public static T[] LoadAll<T>(string path) where T : Object => At(path, typeof(T), true).Cast<T>().ToArray();

        public static ResourceRequest LoadAsync(string path) => LoadAsync(path, typeof(Object));

        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));

        public static ResourceRequest LoadAsync(string path, Type type)
        {
            // The asset is looked up and the request completed before it is returned, so it is
            // done at once; in Unity the request finishes over later frames.
            var request = new ResourceRequest { _asset = Load(path, type) };
            request.Complete();
            return request;
        }

        /// <summary>
        /// Built-in resources come from the same registry here, so only a path given to Register
        /// loads, where Unity looks among its own built-in assets.
        /// </summary>
        public static T GetBuiltinResource<T>(string path) where T : Object => Load<T>(path);

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Completes at once and unloads nothing, where Unity unloads the assets that are no
            // longer referenced.
            var operation = new AsyncOperation();
            operation.Complete();
            return operation;
        }

        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            return Engine.FindObjects(type, true).Concat(_registry.Select(e => e.Value).Where(o => o != null && type.IsInstanceOfType(o))).Distinct().ToArray();
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object => FindObjectsOfTypeAll(typeof(T)).Cast<T>().ToArray();
    }
}
