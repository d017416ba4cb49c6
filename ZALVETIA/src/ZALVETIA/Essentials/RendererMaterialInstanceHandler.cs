/*
 * Gives a Renderer's materials per-object copies on demand and later puts the shared ones back.
 * Initialize runs after the base AwakeEx or on the first material request. It caches the renderer
 * and two snapshots of its sharedMaterials. GetMaterial clones the original at an index the first
 * time it is asked and writes the clone into the renderer. Enumeration walks each index through
 * that same path. DisposeMaterialInstances runs on destroy or edit-mode teardown; it destroys the
 * clones and restores originals.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZALVETIA.Essentials
{
	public class RendererMaterialInstanceHandler : InitializationBehaviour, IMaterialProvider, IEnumerable<Material>, IEditorCallbackReceiver
	{
		private Renderer renderer;
		private Material[] instances;
		private Material[] sharedMaterials;
		private Material[] originalSharedMaterials;
		private bool initialized;

		public IEnumerator<Material> GetEnumerator()
		{
			if(MaterialCount == 0)
			{
				yield break;
			}
			for(int i = 0; i < MaterialCount; i++)
			{
				yield return ((IMaterialProvider)this).GetMaterial(i);
			}
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public int MaterialCount
		{
			get
			{
				return renderer != null ? renderer.sharedMaterials.Length : 0;
			}
		}

		protected override System.Collections.IEnumerable AwakeEx()
		{
			yield return base.AwakeEx();
			Initialize();
		}

		protected override void OnDestroyEx()
		{
			base.OnDestroyEx();
			DisposeMaterialInstances();
		}

		private void Initialize()
		{
			if(initialized)
			{
				return;
			}
			initialized = true;
			renderer = GetComponent<Renderer>();
			if(renderer == null)
			{
				CSDebug.LogWarning("There is no renderer attached to gameobject " + gameObject.name);
				return;
			}
			// Unity returns a fresh array from each sharedMaterials read, so later writes into the
			// sharedMaterials field leave originalSharedMaterials holding the untouched originals.
			sharedMaterials = renderer.sharedMaterials;
			originalSharedMaterials = renderer.sharedMaterials;
		}

		private void DisposeMaterialInstances()
		{
			if(renderer == null)
			{
				return;
			}
			if(instances != null)
			{
				foreach(Material instance in instances)
				{
					if(instance != null)
					{
						if(Application.isPlaying)
						{
							Destroy(instance);
						}
						else
						{
							DestroyImmediate(instance);
						}
					}
				}
			}

			Material[] currentMaterials = renderer.sharedMaterials;

			for(int i = 0; i < currentMaterials.Length; i++)
			{
				// A slot is restored if it is empty, lies past the tracked array, or still holds
				// what this component last assigned. The null test also catches clones that
				// DestroyImmediate just destroyed, since Unity's == treats those as null.
				if(currentMaterials[i] == null ||
					i >= sharedMaterials.Length ||
					currentMaterials[i] == sharedMaterials[i])
				{
					if(i < originalSharedMaterials.Length)
					{
						currentMaterials[i] = originalSharedMaterials[i];
					}
				}
			}
			renderer.sharedMaterials = currentMaterials;
			originalSharedMaterials = renderer.sharedMaterials;
		}

		Material IMaterialProvider.GetMaterial(int idx)
		{
			Initialize();
			if(renderer == null)
			{
				return null;
			}
			if(idx >= sharedMaterials.Length)
			{
				return null;
			}
			if(instances == null || instances.Length == 0)
			{
				instances = new Material[sharedMaterials.Length];
			}
			if(instances.Length == 0)
			{
				return null;
			}
			Material material = instances[idx];
			// With two materials, the first request for index 1 finds instances[1] null while
			// sharedMaterials[1] is the original, so it clones originalSharedMaterials[1]. A later
			// request finds the two equal and returns the same clone.
			if(material != sharedMaterials[idx])
			{
				if(material != null)
				{
					Destroy(material);
				}
				material = Instantiate(originalSharedMaterials[idx]);
				// currentMaterials is the same array as sharedMaterials, so one assignment updates
				// the cached array and instances before the renderer is handed the result.
				Material[] currentMaterials = sharedMaterials;
				currentMaterials[idx] = instances[idx] = material;
				renderer.sharedMaterials = sharedMaterials;
				return material;
			}
			return material;
		}


		public void InitializeEditMode()
		{
			Initialize();
		}

		public void DeInitializeEditMode()
		{
			this.initialized = false;
			this.DisposeMaterialInstances();
		}
	}
}
