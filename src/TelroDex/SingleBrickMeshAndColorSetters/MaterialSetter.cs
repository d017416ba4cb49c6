/*
 * Builds and updates the effect materials of one brick renderer. UpdateInstanceAndProperties
 * compares the instance values with their last snapshot. On a change it fetches a template
 * material for the color id, replaces the earlier generated materials with new ones carrying the
 * extra keyword bits, assigns them to the renderer and runs every property setter. A separate
 * comparison of the property values reruns the setters without rebuilding. DestroyMaterials frees
 * the generated materials when the owner is destroyed.
 */
using TelroDex.SingleBrickMaterialSetters;
using UnityEngine;

namespace TelroDex.SingleBrickMeshAndColorSetters
{
    public class MaterialSetter
    {
        private readonly MaterialHistory instanceHistory;
        private readonly MaterialHistory propertyHistory;

        private readonly MeshRendererMaterialSetter meshRendererMaterialSetter;

        private readonly ISubMeshTypeProvider subMeshTypeProvider;

        /// <summary>
        /// A one-element array, reused to pass the template to each new material creator.
        /// </summary>
        private readonly Material[] templateMaterials = new Material[1];

        /// <summary>
        /// Null until the first successful build. On each rebuild it is replaced after its
        /// materials are destroyed.
        /// </summary>
        private AdditionalShaderKeywordFloatMaterialCreator materialCreator;

        private readonly IPropertySetter[] propertySetters;

        private readonly IShaderKeywordFloatProvider additionalKeywordProvider;

        private readonly GameObject errorContext;

        public MaterialSetter(IPropertySetter[] propertySetters, BrickSubMeshTypeCacher brickSubMeshTypeCacher,
            GameObject gameObject, IShaderKeywordFloatProvider additionalKeywordProvider,
            MaterialHistory instanceHistory, MaterialHistory propertyHistory)
        {
            this.propertySetters = propertySetters;
            this.additionalKeywordProvider = additionalKeywordProvider;
            this.instanceHistory = instanceHistory;
            this.propertyHistory = propertyHistory;

            meshRendererMaterialSetter = new MeshRendererMaterialSetter(gameObject);
            subMeshTypeProvider = ModeSubMeshTypeProviderProvider.GetSubMeshTypeProvider(brickSubMeshTypeCacher);
            errorContext = gameObject;
        }

        public void DestroyMaterials()
        {
            if (materialCreator != null)
                materialCreator.DestroyMaterials();
        }

        public void UpdateInstanceAndProperties(float[] instanceValues, float[] propertyValues,
            BrickColorConfiguration brickColorConfiguration)
        {
            ShaderKeywordFloat additionalShaderKeywordFloat = additionalKeywordProvider.Get();

            // The snapshot is taken even if the build below fails, so the same values are not
            // retried until one of them changes.
            if (instanceHistory.Update(instanceValues))
            {
                if (!CreateEffectObjectMaterial(brickColorConfiguration.LegoId, additionalShaderKeywordFloat))
                    return;

                meshRendererMaterialSetter.Set(materialCreator.Materials);

                // New materials get every setter applied right after they are assigned to the
                // renderer.
                UpdateProperties();
            }

            // Property changes alone only rerun the setters on the existing materials.
            if (propertyHistory.Update(propertyValues))
            {
                UpdateProperties();
            }
        }

        private bool CreateEffectObjectMaterial(int legoColorId, ShaderKeywordFloat additionalShaderKeywordFloat)
        {
            Material templateMaterial;

            if (!TryGetTemplateMaterial(legoColorId, out templateMaterial)) return false;

            // Destroys the previous materials before the creator is replaced, so only the latest
            // set stays alive.
            if (materialCreator != null)
                materialCreator.DestroyMaterials();

            templateMaterials[0] = templateMaterial;
            materialCreator = new AdditionalShaderKeywordFloatMaterialCreator(subMeshTypeProvider, templateMaterials,
                errorContext);
            materialCreator.CreateMaterials(additionalShaderKeywordFloat);

            return true;
        }

        private bool TryGetTemplateMaterial(int legoColorId, out Material templateMaterial)
        {
            // Templates are always looked up with the effect-object bit alone. The additional
            // keyword bits go to CreateMaterials instead.
            ShaderKeywordFloat defaultShaderKeywordFloat = ShaderKeywordFloat._EFFECT_OBJECT_BIT;

            if (!subMeshTypeProvider.TryGetMaterial(legoColorId, defaultShaderKeywordFloat, out templateMaterial))
            {
                // The error names the color id and keyword bits and uses the brick's game object
                // as context.
                CSDebug.LogError(
                    $"Could not get material for LEGO color ID {legoColorId} and ShaderKeywordFloat {defaultShaderKeywordFloat}!",
                    errorContext);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs every setter on every generated material, in setter order. It needs materialCreator
        /// to have been built.
        /// </summary>
        private void UpdateProperties()
        {
            foreach (Material material in materialCreator.Materials)
            {
                foreach (IPropertySetter propertySetter in propertySetters)
                {
                    propertySetter.Set(material);
                }
            }
        }
    }
}
