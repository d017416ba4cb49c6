/*
 * Draws an outline around child meshes by rendering each one again with a mask material and a fill
 * material every frame. On awake it loads six shared template materials once and clones one
 * mask/fill pair, chosen by useSecondMaterial and animate. It then makes sure every outlined mesh
 * has smoothed normals in the outline UV channel and writes the first shader values through
 * OutlineMaterialPropertyUpdater. Enabling builds one MultipleSubMeshRenderer per child mesh,
 * disabling drops them, and LateUpdate renders them. The property setters only raise a dirty flag,
 * which Update consumes to push the values to the materials once per frame.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Essentials;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;

namespace TelroDex
{
    public class Outline : InitializationBehaviour
    {
        /// <summary>
        /// Templates shared by every Outline instance; they are only ever cloned in
        /// CreateMaterials, so instances can change their own copies independently.
        /// </summary>
        private static Material maskMaterial1;

        private static Material fillMaterial1;

        private static Material animatedFillMaterial1;

        private static Material maskMaterial2;

        private static Material fillMaterial2;

        private static Material animatedFillMaterial2;

        [SerializeField] private OutlineMode outlineMode;
        [SerializeField] private Color outlineColor = Color.white;
        [SerializeField] private Transform outlineRendererParentOverride;
        /// <summary>
        /// Both flags are read only by CreateMaterials during AwakeEx, so changing them later does
        /// not swap the materials already cloned.
        /// </summary>
        [SerializeField] private bool useSecondMaterial;
        [SerializeField] private bool animate;

        /// <summary>
        /// Not serialized: every instance starts at 1.5 and changes only through the OutlineWidth
        /// setter.
        /// </summary>
        private float outlineWidth = 1.5f;

        /// <summary>
        /// Each setter only marks needsUpdate; the new value reaches the materials in the next
        /// Update, not immediately.
        /// </summary>
        public OutlineMode OutlineMode
        {
            get => outlineMode;
            set
            {
                outlineMode = value;
                needsUpdate = true;
            }
        }

        public Color OutlineColor
        {
            get => outlineColor;
            set
            {
                outlineColor = value;
                needsUpdate = true;
            }
        }

        public float OutlineWidth
        {
            get => outlineWidth;
            set
            {
                outlineWidth = value;
                needsUpdate = true;
            }
        }

        /// <summary>
        /// Per-instance clones of the templates, owned by this component and destroyed in
        /// OnDestroyEx.
        /// </summary>
        private Material outlineMaskMaterial;
        private Material outlineFillMaterial;
        /// <summary>
        /// One entry per outlined mesh, rebuilt by ScheduleRendering on enable and emptied on
        /// disable, so a disabled outline draws nothing.
        /// </summary>
        private readonly List<MultipleSubMeshRenderer> multipleSubMeshRenderers = new List<MultipleSubMeshRenderer>();
        private readonly OutlineNormalExistsGuarantee outlineNormalsInsurance = new OutlineNormalExistsGuarantee();
        
        /// <summary>
        /// Mask first, then fill; the same array instance is handed to every
        /// MultipleSubMeshRenderer, so they all draw with this pair.
        /// </summary>
        private Material[] materials;
        private bool needsUpdate;

        protected override IEnumerable AwakeEx()
        {
            yield return base.AwakeEx();
            LoadTemplateMaterials();
            CreateMaterials();

            // Subscribing before EnsureThatNormalExists matters, because that call raises
            // FallbackMeshCreated itself when any mesh lacked the channel.
            outlineNormalsInsurance.FallbackMeshCreated += OnFallbackMeshCreated;
            outlineNormalsInsurance.EnsureThatNormalExists(GetOutlinedMeshFiltersInChildren());
            // needsUpdate starts false, so without this explicit push the cloned materials would
            // keep their template values until a setter ran.
            OutlineMaterialPropertyUpdater.UpdateMaterialProperties(OutlineMode, outlineMaskMaterial, outlineFillMaterial, OutlineWidth, OutlineColor);
        }

        /// <summary>
        /// Releases the cloned materials and the fallback meshes that EnsureThatNormalExists
        /// created for this outline.
        /// </summary>
        protected override void OnDestroyEx()
        {
            base.OnDestroyEx();
            Destroy(outlineMaskMaterial);
            Destroy(outlineFillMaterial);
            outlineNormalsInsurance.Clear();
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

        /// <summary>
        /// Warns about the missing channel; OutlineNormalsUvChannel keys the warning on the object
        /// name, so it appears at most once per name.
        /// </summary>
        private void OnFallbackMeshCreated()
        {
            OutlineNormalsUvChannel.LogMeshUVChannelWarning(gameObject.name, gameObject);
        }

        
        /// <summary>
        /// Only maskMaterial1 is checked: once it is loaded, all six are assumed loaded; if it came
        /// back null, all six loads run again on the next call.
        /// </summary>
        private static void LoadTemplateMaterials()
        {
            if (maskMaterial1 != null)
                return;
            
            maskMaterial1 = Resources.Load<Material>("Materials/OutlineMask1");
            fillMaterial1 = Resources.Load<Material>("Materials/OutlineFill1");
            animatedFillMaterial1 = Resources.Load<Material>("Materials/OutlineFill1_Animated");
            
            maskMaterial2 = Resources.Load<Material>("Materials/OutlineMask2");
            fillMaterial2 = Resources.Load<Material>("Materials/OutlineFill2");
            animatedFillMaterial2 = Resources.Load<Material>("Materials/OutlineFill2_Animated");
        }

        /// <summary>
        /// For example, useSecondMaterial true and animate false clones OutlineMask2 and
        /// OutlineFill2; animate true would clone OutlineFill2_Animated as the fill instead.
        /// </summary>
        private void CreateMaterials()
        {
            if (useSecondMaterial)
            {
                outlineMaskMaterial = Instantiate(maskMaterial2);
                outlineFillMaterial = Instantiate(animate ? animatedFillMaterial2 : fillMaterial2);
            }
            else
            {
                outlineMaskMaterial = Instantiate(maskMaterial1);
                outlineFillMaterial = Instantiate(animate ? animatedFillMaterial1 : fillMaterial1);
            }

            materials = new[]
            {
                outlineMaskMaterial, outlineFillMaterial
            };
        }


        /// <summary>
        /// Filters without a shared mesh are skipped; because EnsureThatNormalExists assigned
        /// fallback clones to filter.mesh, sharedMesh returns those clones here.
        /// </summary>
        private void ScheduleRendering()
        {
            foreach (var meshFilter in GetOutlinedMeshFiltersInChildren())
            {
                var mesh = meshFilter.sharedMesh;
                if (mesh == null)
                    continue;
                
                ScheduleManualRendering(meshFilter.GetComponent<MeshRenderer>(), mesh);
            }
        }


        private void CancelRendering()
        {
            // Only drops the renderer objects; OnEnable builds fresh ones from the current child
            // meshes.
            multipleSubMeshRenderers.Clear();
        }
        
        
        private void ScheduleManualRendering(MeshRenderer meshRenderer, Mesh mesh)
        {
            var subUpdater = new MultipleSubMeshRenderer(
                mesh, 
                meshRenderer.transform,
                meshRenderer.gameObject.layer, 
                meshRenderer.renderingLayerMask, 
                materials);

            multipleSubMeshRenderers.Add(subUpdater);
        }

        
        /// <summary>
        /// Searches the override root if one is set, otherwise this transform, including the root
        /// itself; objects tagged NoOutline are excluded, and inactive children are not returned.
        /// </summary>
        public IEnumerable<MeshFilter> GetOutlinedMeshFiltersInChildren() =>
            (outlineRendererParentOverride == null ? transform : outlineRendererParentOverride)
                .GetComponentsInChildren<MeshFilter>().Where(c => !c.gameObject.CompareTag("NoOutline"));
        
        
        /// <summary>
        /// Several setter calls in one frame collapse into a single material update here.
        /// </summary>
        private void Update()
        {
            if (!needsUpdate)
                return;
            needsUpdate = false;
            OutlineMaterialPropertyUpdater.UpdateMaterialProperties(OutlineMode, outlineMaskMaterial, outlineFillMaterial, OutlineWidth, OutlineColor);
        }
        
        
        /// <summary>
        /// Runs after Update, so property changes from this frame are already in the materials when
        /// the meshes are drawn.
        /// </summary>
        private void LateUpdate()
        {
            foreach (var subUpdater in multipleSubMeshRenderers)
                subUpdater.Render();
        }
    }
    
    
    public static class OutlineMaterialPropertyUpdater
    {
        /// <summary>
        /// Maps the mode to depth tests: OutlineVisible gives mask Always and fill LessEqual,
        /// OutlineHidden gives fill Greater. FarAway equals OutlineAll, so it takes the first case.
        /// SilhouetteOnly is the only mode that writes width 0, whatever outlineWidth holds.
        /// </summary>
        public static void UpdateMaterialProperties(OutlineMode outlineMode, 
                                                    Material outlineMaskMaterial, 
                                                    Material outlineFillMaterial, 
                                                    float outlineWidth, Color outlineColor)
        {
            // The colour is written before the switch, so it is applied even for a mode value that
            // matches no case.
            outlineFillMaterial.SetColor("_OutlineColor", outlineColor);
            switch (outlineMode)
            {
                case OutlineMode.OutlineAll:
                    outlineMaskMaterial.SetFloat("_ZTest", (float)CompareFunction.Always);
                    outlineFillMaterial.SetFloat("_ZTest", (float)CompareFunction.Always);
                    outlineFillMaterial.SetFloat("_OutlineWidth", outlineWidth);
                    break;
                case OutlineMode.OutlineVisible:
                    outlineMaskMaterial.SetFloat("_ZTest", (float)CompareFunction.Always);
                    outlineFillMaterial.SetFloat("_ZTest", (float)CompareFunction.LessEqual);
                    outlineFillMaterial.SetFloat("_OutlineWidth", outlineWidth);
                    break;
                case OutlineMode.OutlineHidden:
                    outlineMaskMaterial.SetFloat("_ZTest", (float)CompareFunction.Always);
                    outlineFillMaterial.SetFloat("_ZTest", (float)CompareFunction.Greater);
                    outlineFillMaterial.SetFloat("_OutlineWidth", outlineWidth);
                    break;
                case OutlineMode.OutlineAndSilhouette:
                    outlineMaskMaterial.SetFloat("_ZTest", (float)CompareFunction.LessEqual);
                    outlineFillMaterial.SetFloat("_ZTest", (float)CompareFunction.Always);
                    outlineFillMaterial.SetFloat("_OutlineWidth", outlineWidth);
                    break;
                case OutlineMode.SilhouetteOnly:
                    outlineMaskMaterial.SetFloat("_ZTest", (float)CompareFunction.LessEqual);
                    outlineFillMaterial.SetFloat("_ZTest", (float)CompareFunction.Greater);
                    outlineFillMaterial.SetFloat("_OutlineWidth", 0);
                    break;
            }
        }
    }
}
