/*
 * Creates GameObject instances from prefabs, or empty ones, through ObjectPoolController and gives
 * their transform, name and active state set values. It also destroys or returns instances, looks
 * up components and parses numeric name endings. Every creation method sends its arguments to one
 * of two private UpdateInstance overloads. Each overload briefly deactivates the source object so
 * the copy starts inactive. It then sets up the copy while Initializer.Lock() is held and hands
 * activation to Initializer.ActivateOnUnlock. FixInstanceName and GetInstanceName share the same
 * prefix, so a name built from a prefab matches the name of an instance created with no explicit
 * name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace ZALVETIA.Essentials
{
    public static class GameObjectHelper
    {
        /// <summary>
        /// Marks instance names. FixInstanceName puts it in front of a name and GetInstanceName
        /// builds the same form from a prefab name.
        /// </summary>
        private const string InstanceNamePrefix = "°";
        /// <summary>
        /// Unity adds this text to the names of cloned objects. FixInstanceName strips it off.
        /// </summary>
        private const string UnityClonePostfix = "(Clone)";

        /// <summary>
        /// Instantiates the GameObject BUT instead of running all of its Awake() methods immediately, it postpones instantiation until every other Awake() method has been called
        /// (or to be exact, when all GameObject instantiations have been finished).
        /// This can be useful to prevent race-conditions where one GameObject checks for existence of another GameObject in their Awake().
        /// </summary>
        public static GameObject InstantiateLateLoaded(GameObject original,
                                                       Transform parent,
                                                       Vector3? localPosition = null,
                                                       Quaternion? localRotation = null,
                                                       Vector3? localScale = null,
                                                       string name = null,
                                                       ActivationType active = ActivationType.AlwaysActivate)
        {
            using var __ = CSProfiler.Auto(Config_Essentials.DetailedProfiling);

            // Unlike Instantiate, an empty name here becomes the prefab's own name.
            // FixInstanceName is then never reached, so the clone carries no instance prefix. For
            // example, a prefab named "Door" gives a clone named "Door", not "°Door".
            if (string.IsNullOrEmpty(name))
                name = original.name;

            // This takes the same creation path as Instantiate. In the code shown, the only
            // differences are the name default and that parent is required.
            return UpdateInstance(original, x => ObjectPoolController.Instantiate(x), parent, localPosition, localRotation, localScale, name, active);
        }

        /// <summary>
        /// Instantiates the GameObject.
        /// </summary>
        public static GameObject Instantiate(this GameObject original,
                                             Transform parent = null,
                                             Vector3? localPosition = null,
                                             Quaternion? localRotation = null,
                                             Vector3? localScale = null,
                                             string name = null,
                                             ActivationType active = ActivationType.AlwaysActivate)
        {
            using var __ = CSProfiler.Auto(Config_Essentials.DetailedProfiling);

            return UpdateInstance(original, x => ObjectPoolController.Instantiate(x), parent, localPosition, localRotation, localScale, name, active);
        }

        public static GameObject InstantiateWithRectTransform(this GameObject original,
                                                              Transform parent,
                                                              Vector2 pivot,
                                                              Vector2 anchorMin,
                                                              Vector2 anchorMax,
                                                              Vector2 anchoredPosition,
                                                              Vector2 sizeDelta,
                                                              Quaternion? rotation = null,
                                                              Vector3? localScale = null,
                                                              string name = null,
                                                              ActivationType active = ActivationType.AlwaysActivate)
        {
            using var __ = CSProfiler.Auto(Config_Essentials.DetailedProfiling);

            // This goes to the RectTransform overload of UpdateInstance, which always writes the
            // given pivot, anchors, position and size.
            return UpdateInstance(original, x => ObjectPoolController.Instantiate(x), parent, pivot, anchorMin, anchorMax, anchoredPosition, sizeDelta, rotation, localScale,
                                  name, active);
        }

        /// <summary>
        /// Instantiates the GameObject and calls its Awake() method. NOTE: This also "fixes" the instantiated GameObject's name to prevent it from conflicting with other instances.
        /// </summary>
        public static GameObject CreateEmpty(string name,
                                             Transform parent = null,
                                             Vector3? localPosition = null,
                                             Quaternion? localRotation = null,
                                             Vector3? localScale = null)
        {
            using var __ = CSProfiler.Auto(Config_Essentials.DetailedProfiling);

            // The identity function means no copy is made. The new GameObject is both the prefab
            // and the result, so the restore in UpdateInstance's finally block acts on the
            // returned object itself.
            return UpdateInstance(new GameObject(), x => x, parent, localPosition, localRotation, localScale, name, ActivationType.AlwaysActivate);
        }

        /// <summary>
        /// Shared setup for Instantiate, InstantiateLateLoaded and CreateEmpty. A null position,
        /// rotation or scale copies the prefab's own value. A null or empty name gives the
        /// instance-prefixed name from FixInstanceName.
        /// </summary>
        private static GameObject UpdateInstance(GameObject prefab,
                                                 Func<GameObject, GameObject> instantiate,
                                                 Transform parent,
                                                 Vector3? localPosition,
                                                 Quaternion? localRotation,
                                                 Vector3? localScale,
                                                 string name,
                                                 ActivationType active)
        {
            // The prefab's own active flag is read before it is changed. Both the activation
            // choice and the restore in finally depend on this value.
            var prefabIsActiveLocal = prefab.activeSelf;

            try
            {
                // Unity copies the active flag into a clone. Turning the prefab off first makes
                // the copy start inactive, so its Awake methods do not run at creation time.
                if (prefabIsActiveLocal)
                    prefab.SetActive(false);

                GameObject newObject;
                // Creating, parenting, placing and naming all happen inside this lock scope.
                // Activation is only requested after the scope has been disposed.
                using (Initializer.Lock())
                {
                    newObject = instantiate(prefab);
                    // Passing false keeps the local values instead of the world position. The code
                    // below then overwrites them either way.
                    if (parent != null)
                        newObject.transform.SetParent(parent, false);

                    var t = newObject.transform;
                    // For UI objects the position goes into anchoredPosition, so the z part of
                    // localPosition is dropped. A prefab that has a plain Transform gives its
                    // localPosition, also cut down to x and y.
                    if (newObject.transform is RectTransform rectTransform)
                    {
                        if (localPosition.HasValue)
                            rectTransform.anchoredPosition = localPosition.Value;
                        else
                            rectTransform.anchoredPosition = prefab.transform is RectTransform prefabRect ? prefabRect.anchoredPosition : (Vector2)prefab.transform.localPosition;
                    }
                    else
                    {
                        if (localPosition.HasValue)
                            t.localPosition = localPosition.Value;
                        else
                            t.localPosition = prefab.transform.localPosition;
                    }

                    if (localRotation.HasValue)
                        t.localRotation = localRotation.Value;
                    else
                        t.localRotation = prefab.transform.localRotation;

                    if (localScale.HasValue)
                        t.localScale = localScale.Value;
                    else
                        t.localScale = prefab.transform.localScale;

                    // A null or empty name turns, for example, "Door(Clone)" into "°Door". Any
                    // other name is used exactly as given, with no prefix.
                    if (string.IsNullOrEmpty(name))
                        FixInstanceName(newObject);
                    else
                        newObject.name = name;
                }

                // AlwaysActivate always queues the object. OnlyIfPrefabIsActive queues it only if
                // the prefab was active when the call began. In every other case the instance
                // stays inactive.
                if (active == ActivationType.AlwaysActivate || (active == ActivationType.OnlyIfPrefabIsActive & prefabIsActiveLocal))
                    Initializer.ActivateOnUnlock(newObject);

                return newObject;
            }
            finally
            {
                // This runs on both return and exception. It only reactivates the prefab if it was
                // active before and is still inactive now.
                if (prefabIsActiveLocal && !prefab.activeSelf)
                    prefab.SetActive(true);
            }
        }

        /// <summary>
        /// Same deactivate, lock and activate order as the overload above, but it writes
        /// RectTransform layout values instead of a position.
        /// </summary>
        private static GameObject UpdateInstance(GameObject prefab,
                                                 Func<GameObject, GameObject> instantiate,
                                                 Transform parent,
                                                 Vector2 pivot,
                                                 Vector2 anchorMin,
                                                 Vector2 anchorMax,
                                                 Vector2 anchoredPosition,
                                                 Vector2 sizeDelta,
                                                 Quaternion? localRotation,
                                                 Vector3? localScale,
                                                 string name,
                                                 ActivationType active)
        {
            var prefabIsActiveLocal = prefab.activeSelf;

            try
            {
                if (prefabIsActiveLocal)
                    prefab.SetActive(false);

                GameObject newUiElement;
                using (Initializer.Lock())
                {
                    newUiElement = instantiate(prefab);
                    if (parent != null)
                        newUiElement.transform.SetParent(parent, false);

                    var rectTransform = newUiElement.transform as RectTransform;
                    // A copy without a RectTransform gets one added, so the anchor and size values
                    // below can still be applied.
                    if (rectTransform == null)
                        rectTransform = newUiElement.AddComponent<RectTransform>();

                    // These five values are always set from the arguments. Unlike rotation and
                    // scale, they never fall back to the prefab.
                    rectTransform.pivot            = pivot;
                    rectTransform.anchorMin        = anchorMin;
                    rectTransform.anchorMax        = anchorMax;
                    rectTransform.anchoredPosition = anchoredPosition;
                    rectTransform.sizeDelta        = sizeDelta;

                    if (localRotation.HasValue)
                        rectTransform.localRotation = localRotation.Value;
                    else
                        rectTransform.localRotation = prefab.transform.localRotation;

                    if (localScale.HasValue)
                        rectTransform.localScale = localScale.Value;
                    else
                        rectTransform.localScale = prefab.transform.localScale;

                    if (string.IsNullOrEmpty(name))
                        FixInstanceName(newUiElement);
                    else
                        newUiElement.name = name;
                }

                if (active == ActivationType.AlwaysActivate || (active == ActivationType.OnlyIfPrefabIsActive & prefabIsActiveLocal))
                    Initializer.ActivateOnUnlock(newUiElement);

                return newUiElement;
            }
            finally
            {
                if (prefabIsActiveLocal && !prefab.activeSelf)
                    prefab.SetActive(true);
            }
        }

        /// <summary>
        /// Destroys or returns the instance back to the ObjectPool. NOTE: It may be necessary to call <see cref="ObjectPoolController.DiscardInstance"/> before calling destroy to avoid this instance from being re-used.
        /// </summary>
        /// <returns>True if the instance has bene destroyed and false if it has been returned to the ObjectPool.</returns>
        public static bool Destroy(GameObject instance)
        {
            return ObjectPoolController.Destroy(instance);
        }

        /// <summary>
        /// Destroys immediately (not at the end of the frame) or returns the instance back to the ObjectPool. NOTE: It may be necessary to call <see cref="ObjectPoolController.DiscardInstance"/> before calling destroy to avoid
        /// this instance from being re-used.
        /// </summary>
        public static void DestroyImmediate(this GameObject instance)
        {
            ObjectPoolController.DestroyImmediate(instance);
        }

        /// <summary>
        /// Removes Unity's "(Clone)" postfix (if it has one) and assigns a new "hidden" postfix (starts with °).
        /// This new postfix can be obtained when searched for by <see cref="SmartInitializationController.RequestInstance(string,RequestSearchMethod)"/> using <see cref="RequestSearchMethod.IncludePostfix"/>.
        /// </summary>
        public static void FixInstanceName(GameObject instance)
        {
            using var _ = CSProfiler.Auto(Config_Essentials.DetailedProfiling);

            // For example, "Door(Clone)" becomes "Door" and then "°Door". A name that already
            // starts with "°" gets no second prefix, so calling this again leaves "°Door" as it
            // is.
            var name = instance.name;
            if (name.EndsWith(UnityClonePostfix))
                name = name.Substring(0, instance.name.Length - UnityClonePostfix.Length);

            if (!name.StartsWithFast(InstanceNamePrefix))
                name = InstanceNamePrefix + name;

            instance.name = name;
        }

        /// <summary>
        /// Adds the prefix that's added by <see cref="FixInstanceName"/>.
        /// </summary>
        public static string GetInstanceName(this GameObject prefab)
        {
            // For example, a prefab named "Door" gives "°Door". This is the name FixInstanceName
            // gives to its clone.
            return GetInstanceName(prefab.name);
        }

        public static string GetInstanceName(string prefabName)
        {
            return InstanceNamePrefix + prefabName;
        }

        public static IEnumerable<T> FindComponents<T>(this GameObject gameObject)
        {
            // Filtering every Component with OfType lets T be an interface, not only a Component
            // type. The result is lazy and can be empty.
            return gameObject.GetComponents<Component>().OfType<T>();
        }

        public static IEnumerable<T> FindComponentsRecursive<T>(this GameObject gameObject,
                                                                bool            includeInactive = true)
        {
            // Unity's GetComponentsInChildren includes the object itself as well as its
            // descendants. Inactive ones are included by default.
            return gameObject.GetComponentsInChildren<Component>(includeInactive).OfType<T>();
        }

        public static T FindFirstComponent<T>(this GameObject gameObject)
        {
            return gameObject.GetComponents<Component>().OfType<T>().FirstOrDefault();
        }

        public static T FindFirstComponentRecursive<T>(this GameObject gameObject,
                                                       bool            includeInactive = true)
        {
            return FindComponentsRecursive<Component>(gameObject, includeInactive).OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// If found, returns the <see cref="GameObject"/> component with the matching criteria. Returns null otherwise (TComponent is a class).
        /// </summary>
        public static T FindFirstComponentRecursive<T>( this GameObject gameObject,
                                                       Predicate<T>    predicate,
                                                       bool            includeInactive = true )
        {
            // Returns default(T) when no component of type T passes the predicate, so a class type
            // gives null.
            return FindComponentsRecursive<Component>(gameObject, includeInactive).OfType<T>().FirstOrDefault(t => predicate(t));
        }

        public static int ParseIntPostfix(this GameObject gameObject)
        {
            // Matches the digits at the very end of the name, so "Slot12" gives 12. A name with no
            // trailing digits throws. A digit run too large for int makes int.Parse throw
            // OverflowException.
            var match = Regex.Match(gameObject.name, "([0-9]+)$", RegexOptions.IgnoreCase);
            if (match.Success)
                return int.Parse(match.Groups[1].Value);

            throw new InvalidOperationException("The GameObject does not carry an integer postfix in its name!");
        }

        public static string ParseNameWithoutPostfix(this GameObject gameObject)
        {
            // Captures the last run of non-digit characters that comes right before the trailing
            // digits. "Slot12" gives "Slot" and "A1B2" gives "B". A name made only of digits has
            // no match and throws.
            var match = Regex.Match(gameObject.name, "([^0-9]+)[0-9]*$", RegexOptions.IgnoreCase);
            if (match.Success)
                return match.Groups[1].Value;

            throw new InvalidOperationException("The GameObject does not carry a name!");
        }
    }
}
