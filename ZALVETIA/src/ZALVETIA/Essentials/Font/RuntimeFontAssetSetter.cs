/*
 * Once base initialization has finished, replaces the font of the bound TextMeshPro component with
 * the asset the registry returns for the serialized name.
 */
using System.Collections;
using TMPro;
using UnityEngine;

namespace ZALVETIA.Essentials.Font
{
    public class RuntimeFontAssetSetter : InitializationBehaviour<TextMeshProUGUI>
    {
        [SerializeField, HideInInspector] private string fontAssetName = "";

        protected override IEnumerable AwakeEx()
        {
            yield return base.AwakeEx();
            
            source.font = FontAssetRegistry.GetFontAsset(fontAssetName);
        }
    }
}
