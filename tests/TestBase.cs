using System;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// For tests that touch the Unity stand-in: each starts from an empty scene. Objects are built
    /// under an inactive root with their serialized fields set, then activated, as a scene is loaded.
    /// </summary>
    [Collection("Unity")]
    public abstract class TestBase
    {
        protected TestBase()
        {
            UnityHost.Reset();
        }

        /// <summary>
        /// An inactive root; activate it with SetActive(true) once its tree is set up.
        /// </summary>
        protected static GameObject Root(string name)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            return go;
        }

        protected static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        /// <summary>
        /// Adds T and sets the given serialized fields ("name", value, "name", value, …).
        /// </summary>
        protected static T Add<T>(GameObject go, params object[] fields) where T : Component
        {
            T component = go.AddComponent<T>();
            for (int i = 0; i < fields.Length; i += 2)
            {
                Set(component, (string)fields[i], fields[i + 1]);
            }
            return component;
        }

        protected static void Set(object target, string field, object value)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (info != null)
                {
                    info.SetValue(target, value);
                    return;
                }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        protected static void Frames(int count = 1)
        {
            UnityHost.RunFrames(count);
        }
    }
}
