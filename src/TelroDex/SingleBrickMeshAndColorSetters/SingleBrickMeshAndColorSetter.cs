/*
 * Keeps one brick's mesh filter and effect materials in step with a serialized mesh and color
 * configuration. Awake waits for the sub-mesh type cacher, then builds a MaterialSetter with only
 * the tint setter and the flip keyword provider, and applies the brick once. LateUpdate repeats
 * that update on every frame, building the setter first if Awake has not. Materials are rebuilt
 * only when the color id or the keyword bits change.
 */
using System.Collections;
using TelroDex.SingleBrickMaterialSetters;
using ZALVETIA.Essentials;
using UnityEngine;

namespace TelroDex.SingleBrickMeshAndColorSetters
{
    [ExecuteAlways]
    public class SingleBrickMeshAndColorSetter : InitializationBehaviour, ISingleBrickMeshAndColorSetterTag
    {
        [SerializeField]
        private Mesh mesh = default;

        [SerializeField]
        private BrickColorConfiguration brickColorConfiguration = default;

        [Injected]
        private BrickSubMeshTypeCacher brickSubMeshTypeCacher = default;

        private readonly TintColorSetter tintColorSetter = new TintColorSetter();

        private readonly float[] instanceValues = new float[2];

        /// <summary>
        /// Empty, so its history never reports a change and the tint is written only when the
        /// materials are rebuilt.
        /// </summary>
        private readonly float[] propertyValues = new float[0];

        private MeshHistory meshHistory = null;
        private MeshFilterMeshSetter meshFilterMeshSetter = null;
        private MaterialSetter materialSetter = null;
        private IShaderKeywordFloatProvider shaderKeywordFloatProvider = null;


        protected override IEnumerable AwakeEx()
        {
            yield return WaitAll(
                base.AwakeEx(),

                GetService(out brickSubMeshTypeCacher)
            );

            TryCreateMaterialSetter();
            UpdateBrickProperties();
        }

        protected override void OnDestroyEx()
        {
            base.OnDestroyEx();
            materialSetter.DestroyMaterials();
        }

        /// <summary>
        /// Depends on no injected service, so it always returns true and the LateUpdate guard only
        /// checks for a missing setter.
        /// </summary>
        private bool TryCreateMaterialSetter()
        {
            meshHistory = new MeshHistory();
            meshFilterMeshSetter = new MeshFilterMeshSetter(gameObject);

            shaderKeywordFloatProvider = new FlippedShaderKeywordFloatProvider(transform);

            materialSetter = new MaterialSetter(new IPropertySetter[]
                {
                    tintColorSetter
                },
                brickSubMeshTypeCacher,
                gameObject,
                shaderKeywordFloatProvider,
                new MaterialHistory(instanceValues.Length),
                new MaterialHistory(propertyValues.Length));

            return true;
        }

        private void UpdateBrickProperties()
        {
            // Without a mesh or a color configuration nothing is pushed, and the renderer keeps
            // its last state.
            if (mesh == null || brickColorConfiguration == null)
            {
                return;
            }

            if (meshHistory.Update(mesh))
            {
                meshFilterMeshSetter.Set(mesh);
            }

            tintColorSetter.color = brickColorConfiguration.Color;
            instanceValues[0] = brickColorConfiguration.LegoId;
            // The flip state is part of the instance values, so setting the x scale to -1 triggers
            // a material rebuild.
            instanceValues[1] = (int) shaderKeywordFloatProvider.Get();

            materialSetter.UpdateInstanceAndProperties(instanceValues, propertyValues, brickColorConfiguration);
        }

        private void LateUpdate()
        {
            // Covers frames before Awake has built the setter.
            if (materialSetter == null && !TryCreateMaterialSetter()) return;

            UpdateBrickProperties();
        }
    }
}
