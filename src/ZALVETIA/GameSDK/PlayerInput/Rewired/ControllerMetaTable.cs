/*
 * ScriptableObject mapping element ids to ControllerMetaElementContainer values and supplying a
 * default controls prefab, with virtual members that subclasses can override to restrict
 * controllers or change lookups. A container is a struct holding a serialized prefab, a lazily
 * obtained and cached prefab sequence, a sprite tag and key codes; default containers are invalid.
 * GetElementMapping strips '#' from ids and, for entries that only have a serialized prefab,
 * builds the sequence and writes the struct back, because TryGetValue hands out a copy.
 * PopulateContainerKeyCodes returns a delegate that fills in the key codes of a container passed
 * by ref.
 */
using ZALVETIA.Essentials;
using Rewired;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ZALVETIA.GameSDK.PlayerInput.Rewired
{
	public class ControllerMetaTable : ScriptableObject
	{
		/// <summary>
		/// The container is passed by ref, so a callback changes the caller's struct rather than a
		/// copy.
		/// </summary>
		public delegate void ControllerMetaElementContainerDelegate(ref ControllerMetaElementContainer container);

		[Serializable]
		public struct ControllerMetaElementContainer : ISerializationCallbackReceiver
		{
			/// <summary>
			/// The empty, invalid container.
			/// </summary>
			public static ControllerMetaElementContainer Default => default;

			/// <summary>
			/// Set to true only by OnAfterDeserialize and the constructor, so Default stays
			/// invalid.
			/// </summary>
			public bool Valid
			{
				get;
				private set;
			}
			[SerializeField]
			internal GameObject prefab;
			internal IEnumerable<GameObject> _prefabsEnumerator;
			internal Func<IEnumerable<GameObject>> prefabsEnumeratorRequestFunction;

			/// <summary>
			/// Reading this enumerates the whole cached sequence; if any element has been
			/// destroyed, the cache is dropped and null is returned, so Prefabs requests a fresh
			/// sequence.
			/// </summary>
			internal IEnumerable<GameObject> PrefabsEnumerator
			{
				get
				{
					if (_prefabsEnumerator != null)
					{
						//check if any entry is destroyed, i.e. stale
						if (_prefabsEnumerator.Any(x => x.IsNull<GameObject>()))
						{
							_prefabsEnumerator = null;
						}
					}
					return _prefabsEnumerator ;
				}
				set
				{
					_prefabsEnumerator = value;
				}
			}
			/// <summary>
			/// Returns the cached sequence, or invokes the request function and caches its result,
			/// or null when neither exists. The cache is written into the struct value this was
			/// read from.
			/// </summary>
			public IEnumerable<GameObject> Prefabs
			{
				get
				{
					return PrefabsEnumerator ?? (PrefabsEnumerator = prefabsEnumeratorRequestFunction?.Invoke());
				}
			}
			[SerializeField]
			private string tMPTextSpriteTag;
			public string TMPTextSpriteTag
			{
				get
				{
					return tMPTextSpriteTag;
				}
			}
			public KeyCode Modifier1KeyCode
			{
				get;
				internal set;
			}
			public KeyCode Modifier2KeyCode
			{
				get;
				internal set;
			}
			public KeyCode Modifier3KeyCode
			{
				get;
				internal set;
			}
			public KeyCode KeyCode1
			{
				get;
				internal set;
			}

			public void OnBeforeSerialize()
			{
			}

			/// <summary>
			/// Every container deserialized into the mapping becomes valid. The key code properties
			/// have no serialized fields, so they read as KeyCode.None until a populate delegate
			/// sets them.
			/// </summary>
			public void OnAfterDeserialize()
			{
				Valid = true;
			}

			internal ControllerMetaElementContainer(GameObject prefab, string tMPTextSpriteTag, Func<IEnumerable<GameObject>> prefabRequestFunction = null)
			{
				this.prefab = prefab;
				this.prefabsEnumeratorRequestFunction = prefabRequestFunction;
				this.tMPTextSpriteTag = tMPTextSpriteTag;
				Valid = true;
				Modifier1KeyCode = KeyCode.None;
				Modifier2KeyCode = KeyCode.None;
				Modifier3KeyCode = KeyCode.None;
				KeyCode1 = KeyCode.None;
				_prefabsEnumerator = null;
			}

			/// <summary>
			/// Equality looks only at Valid, the prefab reference and the sprite tag; key codes and
			/// prefab sequences are ignored.
			/// </summary>
			public override bool Equals(object obj)
			{
				if (obj is ControllerMetaElementContainer other)
				{
					return this.Valid == other.Valid && ReferenceEquals(this.prefab, other.prefab) && this.tMPTextSpriteTag == other.TMPTextSpriteTag;
				}
				return false;
			}

			public override int GetHashCode()
			{
				//https://docs.microsoft.com/de-de/dotnet/api/system.object.gethashcode?redirectedfrom=MSDN&view=net-5.0#System_Object_GetHashCode

				int hash = 17;
				unchecked
				{
					// Uses the same three fields as Equals, and unchecked lets overflow wrap.
					// Example: Valid true (hash 1), null tag and null prefab give 17*23+1 = 392,
					// then 392*23 = 9016, then 9016*23 = 207368.
					hash = hash * 23 + Valid.GetHashCode();
					hash = hash * 23 + (tMPTextSpriteTag?.GetHashCode() ?? 0);
					hash = hash * 23 + (prefab == null ? 0 : prefab.GetHashCode());
				}
				return hash;
			}
		}

		internal static ControllerMetaElementContainerDelegate PopulateContainerKeyCodes(KeyCode keyCode, KeyCode modifier1KeyCode = KeyCode.None, KeyCode modifier2KeyCode = KeyCode.None, KeyCode modifier3KeyCode = KeyCode.None)
		{
			return (ref ControllerMetaElementContainer container) =>
			{
				container.KeyCode1 = keyCode;
				container.Modifier1KeyCode = modifier1KeyCode;
				container.Modifier2KeyCode = modifier2KeyCode;
				container.Modifier3KeyCode = modifier3KeyCode;
			};
		}

		[SerializeField]
		[Tooltip("Default Controls-Prefab reference to be used in the game. Can be overwritten for specific joysticks")]
		protected GameObject defaultControlsPrefab = null;
		[SerializeField]
		[Tooltip("Controller Element mappings. i.e. Keys on KB or Buttons on joystick")]
		protected GenericDictionary<string, ControllerMetaElementContainer> mapping = new GenericDictionary<string, ControllerMetaElementContainer>();

		/// <summary>
		/// The base table is not a named one and accepts every controller.
		/// </summary>
		public virtual bool IsNamedController
		{
			get { return false; }
		}

		public virtual bool IsValidForController(string controllerMeta)
		{
			return true;
		}

		public virtual bool HasElementMapping(string id)
		{
			// '#' is removed before lookup, so "#A" and "A" hit the same key.
			return mapping.ContainsKey(id.Replace("#",""));
		}

		public virtual bool GetElementMapping(string id, out ControllerMetaElementContainer container, ControllerMetaElementContainerDelegate populateContainerWithCustomDateCallback = null)
		{
			string _id = id.Replace("#", "");
			// On a miss, container is left as default, which is invalid.
			if(mapping.TryGetValue(_id, out container))//premade in a dictionary
			{
				if(container.PrefabsEnumerator == null && container.prefab != null)//but was manually prefabbed, so only single is present
				{
					// The struct obtained from TryGetValue is a copy, so the filled sequence has
					// to be written back into the dictionary to persist.
					container._prefabsEnumerator = container.prefab.Yield();
					mapping[_id] = container;
				}
				return true;
			}
			// Returns false when no mapping was found for the id.
			return false;
		}

		/// <summary>
		/// The base version ignores controllerMeta and always returns the default prefab.
		/// </summary>
		public virtual GameObject GetControlsPrefab(string controllerMeta = null)
		{
			return defaultControlsPrefab;
		}
	}
}
