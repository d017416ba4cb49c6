// Stands in for Unity's UnityEngine.ScriptableObject: a data object outside scenes; CreateInstance runs
// Awake and OnEnable, as Unity does.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        /// <summary>Instances alive in memory (Unity keeps them until destroyed); found by FindObjectsOfType.</summary>
        internal static readonly List<ScriptableObject> _live = new List<ScriptableObject>();

        public ScriptableObject()
        {
        }

        /// <summary>
        /// Does nothing in this stub; in the Unity Editor, SetDirty marks the object as changed so
        /// that the change gets saved.
        /// </summary>
        public void SetDirty()
        {
        }

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(string className)
        {
            foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (Type type in assembly.GetTypes())
                {
                    if (type.Name == className && typeof(ScriptableObject).IsAssignableFrom(type))
                    {
                        return CreateInstance(type);
                    }
                }
            }
            Debug.LogError("Instance of " + className + " couldn't be created because there is no script with that name.");
            return null;
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            Wake(instance);
            return instance;
        }

        internal static void Wake(ScriptableObject instance)
        {
            _live.Add(instance);
            Engine.Call(instance, Engine.MessagesOf(instance.GetType()).Awake);
            Engine.Call(instance, Engine.MessagesOf(instance.GetType()).OnEnable);
        }
    }
}
