/*
 * Resolves input ids such as a single key name or a " + "-joined combination into containers
 * holding a TextMeshPro sprite tag and a lazily built list of icon prefabs. GetElementMapping
 * first checks the runtime cache, then the configured mapping, and otherwise builds a container
 * dynamically, recursing once per part of a combination. The container's prefab function calls
 * GetInstancePrefabs, which reads the same runtime cache, so a container must be resolved through
 * GetElementMapping before its prefabs are asked for. Keys with no configured prefab get a pooled
 * instance of dynamicPrefab bound to the key name.
 */
using ZALVETIA.Essentials;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ZALVETIA.GameSDK.PlayerInput.Rewired
{
    public class ControllerMetaTable_DynamicKeyCode : ControllerMetaTable
    {
        [SerializeField] private GameObject dynamicPrefab = null;
        /// <summary>
        /// Ids found here are swapped for their value before any lookup, so the replaced id is the
        /// one cached and later passed to GetInstancePrefabs.
        /// </summary>
        [SerializeField] private GenericDictionary<string, string> mappingIdReplacement = new GenericDictionary<string, string>();
        /// <summary>
        /// The "{0}" placeholder is replaced with the single key id, so "A" gives a tag whose name
        /// is "PC_A".
        /// </summary>
        [SerializeField] private string dynamicTMPTagWildcardPattern = "<sprite=\"Buttons_PC\" name=\"PC_{0}\">";

        private const string TMPCONCATSTRING = " + ";

        /// <summary>
        /// Cache of resolved containers keyed by the id after replacement; GetInstancePrefabs reads
        /// and updates it.
        /// </summary>
        [NonSerialized] protected GenericDictionary<string, ControllerMetaElementContainer> runtimeMapping = new GenericDictionary<string, ControllerMetaElementContainer>();

        /// <summary>
        /// Any non-blank id counts as mapped because unknown ids are built dynamically in
        /// GetElementMapping.
        /// </summary>
        public override bool HasElementMapping(string id)
        {
            return !string.IsNullOrWhiteSpace(id);
        }
        public override bool GetElementMapping(string id, out ControllerMetaElementContainer container, ControllerMetaElementContainerDelegate populateContainerWithCustomDataCallback = null)
        {
            id = id.Replace("#", ""); // remove Formatting Hashtables, just in case
            if (string.IsNullOrWhiteSpace(id))
            {
                container = default;
                return false;
            }
            if (mappingIdReplacement.TryGetValue(id, out string replacement))
            {
                id = replacement;
            }

            // A cached entry is reused only when it already has prefabs or a way to produce them;
            // otherwise it is rebuilt below.
            if (runtimeMapping.TryGetValue(id, out container))
            {
                if (container.PrefabsEnumerator != null ||
                    container.prefabsEnumeratorRequestFunction != null)
                {
                    return true;
                }
            }

            if (mapping.TryGetValue(id, out container))
            {
                // Keeps the configured prefab and tag but routes prefab access through
                // GetInstancePrefabs so the result is cached per id.
                container = new ControllerMetaElementContainer(container.prefab, container.TMPTextSpriteTag, () => GetInstancePrefabs(id));
            }
            else
            {
                string[] split = id.Split(new string[] { TMPCONCATSTRING }, System.StringSplitOptions.None);

                // Applied to the still-empty container so GetKeyCode can read the key codes meant
                // for each part of the combination.
                if (populateContainerWithCustomDataCallback != null)
                {
                    populateContainerWithCustomDataCallback(ref container);
                }

                string spriteTag = "";

                if (split.Count() > 1)
                {
                    int i = 0;
                    // For "Ctrl + Shift + A", parts 0 and 1 take Modifier1 and Modifier2, and the
                    // last part "A" takes KeyCode1; reads the loop counter i.
                    UnityEngine.KeyCode GetKeyCode(ControllerMetaElementContainer pass)
                    {
                        if (i == split.Length - 1)
                        {
                            return pass.KeyCode1;
                        }
                        else
                        {
                            return i switch
                            {
                                0 => pass.Modifier1KeyCode,
                                1 => pass.Modifier2KeyCode,
                                2 => pass.Modifier3KeyCode,
                                _ => UnityEngine.KeyCode.None
                            };
                        }
                    }

                    for (; i < split.Length; i++)
                    {
                        string eachID = split[i];
                        // Each part is resolved and cached under its own id, so GetInstancePrefabs
                        // can later collect the parts' prefabs.
                        GetElementMapping(eachID, out ControllerMetaElementContainer partContainer,
                                ControllerMetaTable.PopulateContainerKeyCodes(GetKeyCode(container)));
                        spriteTag += partContainer.TMPTextSpriteTag;

                        if (i != split.Length - 1)
                        {
                            spriteTag += TMPCONCATSTRING;
                        }
                    }
                }
                else
                {
                    spriteTag = dynamicTMPTagWildcardPattern.Replace("{0}", id);
                }

                container = new ControllerMetaElementContainer(null, spriteTag, () => GetInstancePrefabs(id));
            }

            // Runs again because the container was replaced above and would otherwise lose the
            // caller's custom data.
            if (populateContainerWithCustomDataCallback != null)
            {
                populateContainerWithCustomDataCallback(ref container);
            }

            runtimeMapping[id] = container;
            return true;
        }

        /// <summary>
        /// Builds the prefab list once per id and stores it in the cached container; returns null
        /// with an error when the id was never resolved.
        /// </summary>
        private IEnumerable<GameObject> GetInstancePrefabs(string id)
        {
            if (!runtimeMapping.TryGetValue(id, out ControllerMetaElementContainer container))
            {
                CSDebug.LogError($"Container for id {id} not initialized.");
                return null;
            }

            if (container.PrefabsEnumerator != null)
            {
                return container._prefabsEnumerator;
            }

            try
            {
                if (container.prefab != null)
                {
                    // With a configured prefab the request function is cleared and the single
                    // prefab is used as the whole list.
                    container.prefabsEnumeratorRequestFunction = null;
                    container._prefabsEnumerator = container.prefab.Yield();
                    return container._prefabsEnumerator;
                }

                var split = id.Split(TMPCONCATSTRING);
                List<GameObject> prefabs = new List<GameObject>();

                if (split.Count() > 1)
                {
                    for (int i = 0; i < split.Length; i++)
                    {
                        string eachID = split[i];
                        if (!runtimeMapping.TryGetValue(eachID, out ControllerMetaElementContainer partContainer))
                        {
                            GetElementMapping(eachID, out partContainer);
                        }

                        // Each part contributes its last prefab, so a combination yields one icon
                        // per part in order.
                        prefabs.Add(partContainer.Prefabs.Last());
                    }
                }
                else
                {
                    if (container.prefab == null)
                    {
                        // Single keys without a configured prefab get a pooled dynamic icon,
                        // created once and kept on the container.
                        container.prefab = CreateAndPoolKeyCodePrefab(id);
                    }

                    prefabs.Add(container.prefab);
                }

                container._prefabsEnumerator = prefabs;
                return prefabs;
            }
            finally
            {
                // Writes the container back on every return inside the try, so the created prefab
                // and the list persist for later calls.
                runtimeMapping[id] = container;
            }
        }


        public static System.Reflection.FieldInfo DefaultValueField = ReflectionExtensions.GetField(typeof(DefaultValueRootBinding<string>), "defaultValue", false).field;
        /// <summary>
        /// Renames dynamicPrefab while the poolable object is made so it carries "KeyIcon_" plus
        /// the key, then restores the name.
        /// </summary>
        private GameObject CreateAndPoolKeyCodePrefab(string keyCode)
        {
            var originalPrefabName = dynamicPrefab.name;
            dynamicPrefab.name = "KeyIcon_" + keyCode;
            GameObject instance = ObjectPoolController.MakePoolable(dynamicPrefab);
            dynamicPrefab.name = originalPrefabName;

            var bind = instance.GetComponent<DefaultValueRootBinding<string>>();
            // Sets the binding's default value through reflection as well as its current value,
            // then preloads the pooled object.
            DefaultValueField.SetValue(bind, keyCode);
            bind.SetImmediate(keyCode);
            ObjectPoolController.Preload(instance);
            return instance;
        }
    }
}
