/*
 * Makes one tinted material per color id by cloning a template supplied by the sub-mesh type
 * cacher, and reuses it on later requests. All created materials are destroyed along with this
 * component.
 */
using ZALVETIA.Essentials;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TelroDex
{
    public class BrickColorMaterialCacher : InitializationBehaviour
    {
        [Injected] BrickSubMeshTypeCacher brickSubMeshTypeCacher;
        /// <summary>
        /// Keyed by LegoId, so colors with equal ids share one material.
        /// </summary>
        [SerializeField] Dictionary<int, Material> materialCache = new Dictionary<int, Material>();

        protected override IEnumerable AwakeEx()
        {
            return WaitAll(base.AwakeEx(),
                this.GetService(out brickSubMeshTypeCacher, null, false, true, false)
            );
        }

        protected override void OnDestroyEx()
        {
            base.OnDestroyEx();
            DestroyMaterials(materialCache);
        }

        public Material GetOrCreateMaterial(BrickColorConfiguration brickColorConfiguration)
        {
            // A null configuration yields a null material and writes no log.
            if (brickColorConfiguration == null)
            {
                return null;
            }

            // When no template exists for the id, an error is logged and null is returned. Nothing
            // is cached, so the lookup is tried again on the next call.
            if (!brickSubMeshTypeCacher.TryGetMaterial(brickColorConfiguration.LegoId, ShaderKeywordFloat.TopAndSide__Default_AND__LowPrio, out Material template))
            {
                CSDebug.LogError($"Could not find brick sub mesh type material for LEGO color ID {brickColorConfiguration.LegoId}!", brickColorConfiguration);
                return null;
            }

            return GetOrCreate(brickColorConfiguration, materialCache, template);
        }

        static Material GetOrCreate(BrickColorConfiguration brickColorConfiguration, Dictionary<int, Material> cache, Material template)
        {
            var key = brickColorConfiguration.LegoId;

            if (!cache.TryGetValue(key, out Material result))
            {
                result = Instantiate(template);
                // HideAndDontSave keeps the clone out of saved scenes and the hierarchy. It must
                // be destroyed by hand, which DestroyMaterials does.
                result.hideFlags = HideFlags.HideAndDontSave;
                // Example: template "BrickMat" with key 21 gives "BrickMat_21".
                result.name = $"{template.name}_{key}";
                MaterialPropertySetter.SetTintColor(result, brickColorConfiguration.Color);
                cache[key] = result;
            }

            return result;
        }

        static void DestroyMaterials(Dictionary<int, Material> cache)
        {
            foreach (var material in cache.Values)
                Destroy(material);
            // Cleared after destruction so the dictionary keeps no destroyed references.
            cache.Clear();
        }
    }
}
