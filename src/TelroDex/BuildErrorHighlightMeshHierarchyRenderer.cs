/*
 * Draws every MeshRenderer under parent again with one per-instance copy of the serialized
 * material. OnEnableEx builds one MultipleSubMeshRenderer per child mesh renderer and OnDisableEx
 * drops them. Each LateUpdate copies the _Alpha value from this object's own renderer property
 * block onto the material copy, then renders every entry. The copy is created in AwakeEx and
 * destroyed in OnDestroyEx.
 */
using System.Collections.Generic;
using ZALVETIA.Essentials;
using UnityEngine;

namespace TelroDex
{
    public class BuildErrorHighlightMeshHierarchyRenderer : InitializationBehaviour
    {
        [SerializeField]
        private Transform  parent;
        [SerializeField]
        private Material   material;

        private Material                      materialInstance;
        private Material[]                    materials;
        private Renderer                      localRenderer;
        private MaterialPropertyBlock         materialPropertyBlock;
        private readonly List<MultipleSubMeshRenderer> multipleSubMeshRenderers = new List<MultipleSubMeshRenderer>();

        protected override System.Collections.IEnumerable AwakeEx()
        {
	        materialPropertyBlock = new MaterialPropertyBlock();

	        // Per-instance copy, so writing _Alpha each frame leaves the serialized material asset
	        // untouched.
	        materialInstance = Instantiate(material);
            // Every MultipleSubMeshRenderer receives this same array, so a single alpha write
            // reaches all of them.
            materials = new Material[] { materialInstance };

            localRenderer = GetComponent<Renderer>();

            return base.AwakeEx();
        }

        protected override void OnDestroyEx()
        {
           if(materialInstance != null)
           {
              DestroyImmediate(materialInstance);
              materialInstance = null;
           }
           base.OnDestroyEx();
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx(); 
             ScheduleRendering();
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx(); 
            CancelRendering();
        }

        private void ScheduleRendering()
        {
            // Children are collected only at enable time; renderers added under parent later are
            // not drawn until the component is enabled again.
            MeshRenderer[] meshRenderers = parent.GetComponentsInChildren<MeshRenderer>();
            foreach (MeshRenderer meshRenderer in meshRenderers)
            {
                var mesh = meshRenderer.GetComponent<MeshFilter>().sharedMesh;
                var multipleSubMeshRenderer = new MultipleSubMeshRenderer(mesh, meshRenderer.transform,
                    meshRenderer.gameObject.layer, meshRenderer.renderingLayerMask, materials);
                multipleSubMeshRenderers.Add(multipleSubMeshRenderer);
            }
        }

        private void CancelRendering()
        {
            multipleSubMeshRenderers.Clear();
        }

        private void LateUpdate()
        {
            // The property block is read only when there is something to draw.
            if (multipleSubMeshRenderers.Count != 0)
            {
                localRenderer.GetPropertyBlock(materialPropertyBlock);
                // Example: a block _Alpha of 0.5 sets 0.5 on the shared copy, and every child mesh
                // is then drawn with it.
                float alpha = materialPropertyBlock.GetFloat("_Alpha");
                materialInstance.SetFloat("_Alpha", alpha);
            }

            foreach (MultipleSubMeshRenderer multipleSubMeshRenderer in multipleSubMeshRenderers)
            {
                multipleSubMeshRenderer.Render();
            }
        }
    }
}
