/*
 * Runs queued actions through a lazily created, scene-persistent runner that drains the queue in
 * both Update and LateUpdate. Add stamps each item with the priority of the item currently running
 * plus an offset, so work added from inside an action is placed relative to it; between runs that
 * base is 0. The queue merges new items on each Dequeue, so a drain also runs items added during
 * it. Actions on Unity objects can get a cached profiling name built once per method and object
 * type.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace ZALVETIA.Essentials.Dependency
{
    public struct ProfileSampleKey
    {
        public MethodInfo   Method;
        public Type         Type;
    }

    public class CachedProfileSampleKey_EqualityComparer : EqualityComparer<ProfileSampleKey>
    {
        public override bool Equals(ProfileSampleKey x, ProfileSampleKey y)
        {
            return (x.Method == y.Method) && (x.Type == y.Type);
        }

        public override int GetHashCode(ProfileSampleKey obj)
        {
            // Hashing reads both members, so keys must have a non-null Method and Type.
            return obj.Method.GetHashCode() ^ obj.Type.GetHashCode();
        }
    }



    public class DependencySynchronizer : InitializationBehaviour
    {
        /// <summary>
        /// Example: while an item of priority 5 runs, Add with offset 2 stores priority 7; outside
        /// RunQueue the base is 0.
        /// </summary>
        private static int                                              currentPriority = 0;
        private static bool                                             hasInstance = false;
        private static bool                                             appClosing = false;
        private static SimplePriorityQueue<DependencyItem>              _queue = new SimplePriorityQueue<DependencyItem>();
        private static readonly Dictionary<ProfileSampleKey, string>    _cachedProfileSample = new Dictionary<ProfileSampleKey, string>(new CachedProfileSampleKey_EqualityComparer());

        /// <summary>
        /// Returns the queue handle to pass to Remove, or null when not playing or while the
        /// application is quitting.
        /// </summary>
        public static object Add(DependencyAction action, int priorityOffset = 0, int hierarchyDepth = 0, int dependencyDepth = 0)
        {
            if (!Application.isPlaying)
            {
                return null;
            }

            if (appClosing)
            {
                return null;
            }

            // The first Add after startup, or after the runner was destroyed, creates the runner
            // object.
            if (!hasInstance)
            {
                CreateInstance();
            }

            return _queue.Add(new DependencyItem { Priority = currentPriority + priorityOffset, HierarchyDepth = hierarchyDepth, DependencyDepth = dependencyDepth, action = action });
        }

        public static void Remove(object handle)
        {
            _queue.Remove(handle);
        }

        private static void CreateInstance()
        {
            var type = typeof(DependencySynchronizer);

            // The GameObject is created with this component attached and survives scene loads.
            DontDestroyOnLoad(new GameObject(GameObjectHelper.GetInstanceName(type.Name), type));

            Application.quitting += Application_quitting;
            hasInstance = true;
        }

        private static void Application_quitting()
        {
            appClosing = true;
        }

        protected override void OnDestroyEx()
        {
            base.OnDestroyEx();

            // Clearing the flag makes the next Add create a new runner.
            hasInstance = false;
        }

        private void Update()
        {
            RunQueue();
        }

        private void LateUpdate()
        {
            RunQueue();
        }

        /// <summary>
        /// Public and static, so callers can drain the queue immediately instead of waiting for the
        /// next Update or LateUpdate.
        /// </summary>
        public static void RunQueue()
        {
            try
            {
                while (true)
                {
                    if (_queue.IsEmpty)
                    {
                        return;
                    }

                    var item = _queue.Dequeue();                
                    // Set before the action runs, so Add calls made by the action use this item's
                    // priority as their base.
                    currentPriority = item.Priority;

                    // Target is null for static methods and the cast yields null for non-Unity
                    // targets, which skips the profiling name.
                    var unityObj = (item.action.Target as UnityEngine.Object);

                    try
                    {
                        
                        string name = "";
                        if (Config_Essentials.DetailedProfiling && unityObj != null)
                        {
                            var key = new ProfileSampleKey { Method = item.action.Method, Type = unityObj.GetType() };    
                            // The name string is built once per method and object type, so later
                            // runs reuse the cached string.
                            if (!_cachedProfileSample.TryGetValue(key, out name))
                            {
                                name = key.Type.Name + "." + key.Method.Name + "()";
                                _cachedProfileSample[key] = name;
                            }
                        }
                        
                        item.action();
                    }
                    catch (Exception e)
                    {
                        // An exception from one action is logged and the loop continues with the
                        // next item.
                        Debug.LogException(e, item.action.Target as UnityEngine.Object);
                    }
                }
            }
            finally
            {
                // Resets the base priority so Add calls made outside a drain start from 0.
                currentPriority = 0;
            }
        }
    }
}
