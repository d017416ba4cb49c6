using System.Collections.Generic;
using UnityEngine;

namespace TelroDex
{
    [CreateAssetMenu(menuName = "TelroDex/BrickSubMeshTypeContainer")]
    public class BrickSubMeshTypeContainer : ScriptableObject
    {
        [SerializeField] List<BrickSubMeshType> subMeshTypes = new List<BrickSubMeshType>();

        /// <summary>
        /// Fills the maps from LEGO colour id and from each variant material's instance id to its
        /// sub-mesh type.
        /// </summary>
        public void GetMappings(Dictionary<int, BrickSubMeshType> byLegoColorId, Dictionary<int, BrickSubMeshType> byVariantMaterialInstanceId)
        {
            foreach (var subMeshType in subMeshTypes)
            {
                byLegoColorId[subMeshType.legoColorId] = subMeshType;
                foreach (var variant in subMeshType.variants)
                {
                    if (variant.material != null)
                        byVariantMaterialInstanceId[variant.material.GetInstanceID()] = subMeshType;
                }
            }
        }
    }
}
