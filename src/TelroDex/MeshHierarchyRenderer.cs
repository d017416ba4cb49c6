/*
 * Draws each MeshRenderer under parent again with the serialized materials array. OnEnableEx
 * creates one MultipleSubMeshRenderer per child, OnDisableEx discards them, and LateUpdate calls
 * Render on each every frame. The set of children is fixed when the component is enabled.
 */
using System.Collections.Generic;
using ZALVETIA.Essentials;
using UnityEngine;

namespace TelroDex {
    public class MeshHierarchyRenderer : InitializationBehaviour
    {
        [SerializeField]
        private Transform parent;
        [SerializeField]
        private Material[] materials;

        private readonly List<MultipleSubMeshRenderer> multipleSubMeshRenderers = new List<MultipleSubMeshRenderer>();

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
            MeshRenderer[] meshRenderers = parent.GetComponentsInChildren<MeshRenderer>();
            foreach (MeshRenderer meshRenderer in meshRenderers)
            {
                // Each child is expected to carry a MeshFilter, and its shared mesh asset is
                // drawn.
                var mesh = meshRenderer.GetComponent<MeshFilter>().sharedMesh;
                var multipleSubMeshRenderer = new MultipleSubMeshRenderer(mesh, meshRenderer.transform,
                    meshRenderer.gameObject.layer, meshRenderer.renderingLayerMask, materials);
                multipleSubMeshRenderers.Add(multipleSubMeshRenderer);
            }
        }

        private void CancelRendering()
        {
            // Clearing the list is what stops drawing; the next enable gathers the children again.
            multipleSubMeshRenderers.Clear();
        }

        private void LateUpdate()
        {
            foreach (MultipleSubMeshRenderer multipleSubMeshRenderer in multipleSubMeshRenderers)
            {
                multipleSubMeshRenderer.Render();
            }
        }
    }
}
