/*
 * Requests a load of each asset bundle name listed in the Inspector once, when the component
 * starts.
 */
using ZALVETIA.Essentials;
using System.Collections.Generic;
using UnityEngine;

public class AssetBundlePreloader : MonoBehaviour {

    /// <summary>
    /// Must not be null: Start reads its Count without a check.
    /// </summary>
    [SerializeField]
    private List<string> assetBundles;

    void Start() {
        for(int a = 0; a < assetBundles.Count; a++) {
            AssetLoader_AssetBundle.Load<Object>(assetBundles[a], null);
        }
    } // End of the method
}
