/*
 * Looks up a serialized TMP font asset by name through the singleton instance, logging an error
 * and returning null when no instance exists.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using TMPro;

namespace ZALVETIA.Essentials.Font {
  public class FontAssetRegistry : SingletonInitializationBehaviour<FontAssetRegistry> {
    [SerializeField] private List<TMP_FontAsset> fontAssets;

    public static TMP_FontAsset GetFontAsset(string fontAssetName) {
      if (!DoesSingletonInstanceExist(false) ) {
        Debug.LogError($"[FontAssetRegistry] No SingletonInstance exists!");
        return null;
      }

      var fontAsset = instance.fontAssets.FirstOrDefault(x => x.name == fontAssetName);
      // An unknown name falls back to the list's first entry, and an empty list makes that
      // fallback null too.
      if(fontAsset == null) {
        Debug.LogError($"[FontAssetRegistry] Font with name {fontAssetName} not found! First font will be returned");
        return instance.fontAssets.FirstOrDefault();
      }

      return fontAsset;
    }
  }
}
