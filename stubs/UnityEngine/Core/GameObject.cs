// Stands in for Unity's UnityEngine.GameObject: components, activation (Awake/OnEnable/OnDisable as
// Unity sends them), hierarchy lookups, tags, layers, scenes and SendMessage.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;
        internal SceneData _scene;
        private string _tag = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, true)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        /// <summary>inScene false: an asset (a prefab), which is in no scene and never active in the hierarchy.</summary>
        internal GameObject(string name, bool inScene, bool rect = false)
        {
            this.name = name;
            Transform transform = rect ? new RectTransform() : new Transform();
            transform._gameObject = this;
            _components.Add(transform);
            if (inScene)
            {
                SceneManager.AddRoot(SceneManager.SceneForNewObjects, this);
            }
        }

        public Transform transform => (Transform)_components[0];

        public GameObject gameObject => this;

        public Scene scene => _scene != null ? new Scene(_scene.handle) : default;

        public string tag
        {
            get => _tag;
            // Any non-empty string is stored as the tag in this stub, whereas Unity reports an
            // error for a tag that is not defined in the project's tag list.
            set => _tag = string.IsNullOrEmpty(value) ? "Untagged" : value;
        }

        /// <summary>
        /// Any int is accepted as the layer here, unlike Unity, which reports an error for a layer
        /// outside 0 to 31.
        /// </summary>
        public int layer { get; set; }

        public bool isStatic { get; set; }

        public bool CompareTag(string tag) => _tag == tag;

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy
        {
            get
            {
                Transform parent = transform.parent;
                return _activeSelf && (parent != null ? parent.gameObject.activeInHierarchy : _scene != null);
            }
        }

        /// <summary>What GetComponent(s)InChildren count as active: in a scene, active in the hierarchy; in an asset (a prefab,
        /// in no scene), active by its own and its parents' flags, as Unity finds a prefab's components.</summary>
        internal bool activeForSearch => transform.root.gameObject._scene != null ? activeInHierarchy
            : _activeSelf && (transform.parent == null || transform.parent.gameObject.activeForSearch);

        [Obsolete("Use activeSelf or activeInHierarchy")]
        public bool active { get => activeInHierarchy; set => SetActive(value); }

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
            {
                return;
            }
            _activeSelf = value;
            Engine.RefreshHierarchy(this);
        }

        // ---- components

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent: '" + componentType + "' is not a non-abstract Component type.");
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(transform is RectTransform))
                {
                    return transform.ReplaceWithRectTransform();
                }
                return transform;
            }
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type required in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                {
                    if (required != null && GetComponent(required) == null)
                    {
                        AddComponent(required);
                    }
                }
            }
            // The [DisallowMultipleComponent] attribute is not checked, so this stub adds a second
            // component of such a type, where Unity refuses to add it.
            var component = (Component)Activator.CreateInstance(componentType, true);
            Attach(component);
            return component;
        }

        internal void Attach(Component component)
        {
            component._gameObject = this;
            _components.Add(component);
            Engine.ComponentAdded(component);
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (Component c in _components)
            {
                if (type.IsInstanceOfType(c) && !c._destroyed)
                {
                    return c;
                }
            }
            return null;
        }

        public Component GetComponent(string type)
        {
            return _components.FirstOrDefault(c => !c._destroyed && (c.GetType().Name == type || c.GetType().FullName == type));
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public bool TryGetComponent(Type type, out Component component)
        {
            component = GetComponent(type);
            return component != null;
        }

        public T[] GetComponents<T>() => Engine.Collect(this, typeof(T), false, false, true).Cast<T>().ToArray();

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponents<T>());
        }

        public Component[] GetComponents(Type type) => Engine.Collect(this, type, false, false, true).ToArray();

        public void GetComponents(Type type, List<Component> results)
        {
            results.Clear();
            results.AddRange(GetComponents(type));
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);

        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);

        public Component GetComponentInChildren(Type type, bool includeInactive) => Engine.Collect(this, type, true, includeInactive, false).FirstOrDefault();

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) => Engine.Collect(this, typeof(T), true, includeInactive, false).Cast<T>().ToArray();

        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponentsInChildren<T>(includeInactive));
        }

        public Component[] GetComponentsInChildren(Type type) => GetComponentsInChildren(type, false);

        public Component[] GetComponentsInChildren(Type type, bool includeInactive) => Engine.Collect(this, type, true, includeInactive, false).ToArray();

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive) => (T)(object)GetComponentInParent(typeof(T), includeInactive);

        public Component GetComponentInParent(Type type) => GetComponentInParent(type, false);

        public Component GetComponentInParent(Type type, bool includeInactive) => Engine.CollectInParents(this, type, includeInactive).FirstOrDefault();

        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);

        public T[] GetComponentsInParent<T>(bool includeInactive) => Engine.CollectInParents(this, typeof(T), includeInactive).Cast<T>().ToArray();

        public void GetComponentsInParent<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponentsInParent<T>(includeInactive));
        }

        public Component[] GetComponentsInParent(Type type) => GetComponentsInParent(type, false);

        public Component[] GetComponentsInParent(Type type, bool includeInactive) => Engine.CollectInParents(this, type, includeInactive).ToArray();

        // ---- messages

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);

        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);

        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = SendMessageHere(methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        public void BroadcastMessage(string methodName) => BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);

        public void BroadcastMessage(string methodName, object parameter) => BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);

        public void BroadcastMessage(string methodName, SendMessageOptions options) => BroadcastMessage(methodName, null, options);

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            bool received = false;
            foreach (GameObject go in Engine.Subtree(this).ToList())
            {
                received |= go.SendMessageHere(methodName, parameter);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
            }
        }

        private bool SendMessageHere(string methodName, object value)
        {
            if (!activeInHierarchy)
            {
                return false;
            }
            bool received = false;
            foreach (MonoBehaviour behaviour in _components.OfType<MonoBehaviour>().ToList())
            {
                MethodInfo method = FindMessage(behaviour.GetType(), methodName, value);
                if (method != null && !behaviour._destroyed)
                {
                    received = true;
                    Engine.Call(behaviour, method, method.GetParameters().Length == 1 ? new[] { value } : null);
                }
            }
            return received;
        }

        private static MethodInfo FindMessage(Type type, string methodName, object value)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            MethodInfo withoutArgument = null;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(flags))
                {
                    if (m.Name != methodName)
                    {
                        continue;
                    }
                    ParameterInfo[] parameters = m.GetParameters();
                    if (parameters.Length == 1 && (value == null ? !parameters[0].ParameterType.IsValueType : parameters[0].ParameterType.IsInstanceOfType(value)))
                    {
                        return m;
                    }
                    if (parameters.Length == 0 && withoutArgument == null)
                    {
                        withoutArgument = m;
                    }
                }
            }
            return withoutArgument;
        }

        // ---- finding

        public static GameObject Find(string name)
        {
            string[] path = name.Trim('/').Split('/');
            bool rootOnly = name.StartsWith("/");
            foreach (GameObject go in Engine.AllSceneObjects(false))
            {
                if (go.name != path[0] || (rootOnly && go.transform.parent != null))
                {
                    continue;
                }
                if (path.Length == 1)
                {
                    return go;
                }
                Transform found = go.transform.Find(string.Join("/", path.Skip(1)));
                if (found != null && found.gameObject.activeInHierarchy)
                {
                    return found.gameObject;
                }
            }
            return null;
        }

        /// <summary>
        /// A tag that is not defined just finds nothing in this stub, unlike Unity, which throws
        /// for an undefined tag.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => Engine.AllSceneObjects(false).FirstOrDefault(go => go.CompareTag(tag));

        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.AllSceneObjects(false).Where(go => go.CompareTag(tag)).ToArray();
    }
}
