/*
 * CreateMaterials fills Materials with one copy per template, index for index, and
 * DestroyMaterials destroys those copies and resets Materials to an empty array. CreateMaterials
 * replaces the array without destroying earlier copies, so DestroyMaterials is what releases them.
 */
using UnityEngine;
using ZALVETIA.Essentials;

namespace TelroDex
{
    /// <summary>
    /// Makes one material instance per template: the template's sub-mesh type variant for the
    /// template's own keyword bits plus the additional ones. A template without such a variant is
    /// copied as it is.
    /// </summary>
    public class AdditionalShaderKeywordFloatMaterialCreator
    {
        readonly SingleBrickMeshAndColorSetters.ISubMeshTypeProvider subMeshTypeProvider;
        readonly Material[] templates;
        readonly Object errorContext;

        public Material[] Materials { get; private set; } = new Material[0];

        public AdditionalShaderKeywordFloatMaterialCreator(SingleBrickMeshAndColorSetters.ISubMeshTypeProvider subMeshTypeProvider, Material[] templates, Object errorContext)
        {
            this.subMeshTypeProvider = subMeshTypeProvider;
            this.templates = templates;
            this.errorContext = errorContext;
        }

        public void CreateMaterials(ShaderKeywordFloat additionalShaderKeywordFloat)
        {
            Materials = new Material[templates.Length];
            for (int i = 0; i < templates.Length; i++)
            {
                Material source = templates[i];
                if (subMeshTypeProvider.TryGetSubMeshType(source, out var subMeshType))
                {
                    var shaderKeywordFloat = subMeshType.GetShaderKeywordFloat(source) | additionalShaderKeywordFloat;
                    // TryGetVariant may swap source for the variant through ref; when it fails the
                    // error is only logged and the loop still copies source into this slot.
                    if (!subMeshType.TryGetVariant(shaderKeywordFloat, ref source))
                        CSDebug.LogError($"No material variant {shaderKeywordFloat} for {templates[i].name}!", errorContext);
                }

                // Copying keeps the template assets unchanged; HideAndDontSave keeps the copy out
                // of the hierarchy and out of saved scenes, so only DestroyMaterials frees it.
                Materials[i] = Object.Instantiate(source);
                Materials[i].hideFlags = HideFlags.HideAndDontSave;
            }
        }

        public void DestroyMaterials()
        {
            foreach (var material in Materials)
            {
                if (material != null)
                    Object.Destroy(material);
            }
            // Resetting to empty makes a second call do nothing and keeps destroyed materials out
            // of Materials.
            Materials = new Material[0];
        }
    }
}
