// Stands in for Unity's UnityEngine.SceneManagement.Scene: a handle to a scene the host registered
// (or one made with CreateScene); its content is the root objects that live in it.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    /// <summary>The stand-in's record of a scene (internal).</summary>
    internal sealed class SceneData
    {
        public int handle;
        public string name;
        public string path;
        public int buildIndex = -1;
        public bool isLoaded;
        public bool valid = true;
        /// <summary>Made with LocalPhysicsMode.Physics3D: its colliders are in a physics scene of their own.</summary>
        public bool localPhysics;
        public readonly List<GameObject> roots = new List<GameObject>();
    }

    [Serializable]
    public struct Scene : IEquatable<Scene>
    {
        [SerializeField]
        private int m_Handle;

        internal Scene(int handle)
        {
            m_Handle = handle;
        }

        internal SceneData Data => SceneManager.Lookup(m_Handle);

        public int handle => m_Handle;

        public bool IsValid() => Data != null && Data.valid;

        public string name
        {
            get => Data?.name;
            set
            {
                if (Data != null)
                {
                    Data.name = value;
                }
            }
        }

        public string path => Data?.path;

        public int buildIndex => Data?.buildIndex ?? -1;

        public bool isLoaded => Data != null && Data.isLoaded;

        /// <summary>
        /// Fixed at false in this stub, whereas Unity's isDirty reports whether the scene has been
        /// modified.
        /// </summary>
        public bool isDirty => false;

        public int rootCount => Data?.roots.Count ?? 0;

        public GameObject[] GetRootGameObjects()
        {
            var roots = new List<GameObject>();
            GetRootGameObjects(roots);
            return roots.ToArray();
        }

        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            SceneData data = Data;
            if (data == null || !data.valid)
            {
                throw new ArgumentException("The scene is invalid.");
            }
            if (!data.isLoaded)
            {
                throw new ArgumentException("The scene is not loaded.");
            }
            rootGameObjects.Clear();
            rootGameObjects.AddRange(data.roots);
        }

        public static bool operator ==(Scene lhs, Scene rhs) => lhs.m_Handle == rhs.m_Handle;

        public static bool operator !=(Scene lhs, Scene rhs) => lhs.m_Handle != rhs.m_Handle;

        public bool Equals(Scene other) => m_Handle == other.m_Handle;

        public override bool Equals(object other) => other is Scene scene && Equals(scene);

        public override int GetHashCode() => m_Handle;
    }
}
