/*
 * Builds an outlined duplicate of every MeshRenderer under rendererParent, or under this
 * transform, when enabled, and destroys the duplicates and their copied meshes when disabled. Each
 * duplicate is a child of its source renderer and gets its own instantiated mesh, the outline
 * material, and an Outline set from the serialized width, colour and mode. The gameObjects and
 * meshes lists let OnDisableEx remove everything, so each enable rebuilds the duplicates from
 * scratch.
 */
using System.Collections;
using System.Collections.Generic;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.Coroutines;
using UnityEngine;

namespace TelroDex
{
	public class HierarchyOutliner : InitializationBehaviour
	{
		[SerializeField]
		private Material outlineMaterial;
		[SerializeField]
		private Transform rendererParent;
		[SerializeField]
		private float outlineWidth = 3.0f;
		[SerializeField]
		private Color outlineColor = Color.white;
		[SerializeField]
		private OutlineMode outlineMode = OutlineMode.FarAway;

		private ZALVETIA.Essentials.Coroutines.CustomCoroutines.CoroutineEx addOutlines;

		private readonly List<GameObject> gameObjects = new List<GameObject>();
		private readonly List<Mesh> meshes = new List<Mesh>();

		protected override void OnEnableEx()
		{
			base.OnEnableEx();
			// The handle is kept so OnDisableEx can stop a coroutine that is still waiting for its
			// first frame.
			addOutlines = StartCoroutine(AddOutlines());
		}

		private IEnumerable AddOutlines()
		{
			yield return null; //Wait for descendant to awake so their meshfilters were already created

			var target = rendererParent == null ? transform : rendererParent;
			foreach (var meshRenderer in target.GetComponentsInChildren<MeshRenderer>(true))
			{
				var original = meshRenderer.gameObject;

				var go = new GameObject(original.name + "_Outline");
				go.transform.parent = meshRenderer.transform;
				go.transform.Reset();
				// Instantiating gives each outline its own mesh, so the source's shared mesh is
				// never modified.
				go.AddComponent<MeshFilter>().sharedMesh = Instantiate(original.GetComponent<MeshFilter>().sharedMesh);
				// Kept here, because Outline may swap the filter's mesh for a copy of its own.
				meshes.Add(go.GetComponent<MeshFilter>().sharedMesh);
				go.AddComponent<MeshRenderer>().material = outlineMaterial;

				Outline newOutline = go.AddComponent<Outline>();
				newOutline.OutlineWidth = outlineWidth;
				newOutline.OutlineColor = outlineColor;
				newOutline.OutlineMode = outlineMode;

				gameObjects.Add(go);
			}
		}

		protected override void OnDisableEx()
		{
			if (addOutlines != null)
			{
				addOutlines.Stop();
				addOutlines = null;
			}

			foreach (GameObject go in gameObjects)
			{
				if (go != null)
				{
					DestroyImmediate(go);
				}
			}
			gameObjects.Clear();
			// Instantiated meshes are assets and are not freed when their GameObjects are
			// destroyed, so they are destroyed here explicitly.
			foreach (Mesh mesh in meshes)
			{
				DestroyImmediate(mesh);
			}
			meshes.Clear();

			base.OnDisableEx();
		}
	}
}
