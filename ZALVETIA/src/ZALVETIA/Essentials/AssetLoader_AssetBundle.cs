/*
 * Loads assets from AssetBundle files under the streaming assets folder and shares one load task
 * per bundle name. Load finds or starts the bundle task in a concurrent dictionary, awaits it and
 * then has the AssetLoader_AssetBundle_Bundle wrapper load the named asset. Both the bundle load
 * and the asset load poll Unity's async request once per Task.Yield. A bundle that fails to load
 * is dropped from the dictionary so a later call tries again, and any failure shows up as a null
 * result.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace ZALVETIA.Essentials
{
public static class AssetLoader_AssetBundle
{
    /// <summary>
    /// Bundle "ui", for example, resolves to the streaming assets path followed by
    /// /Project/AssetBundles/ui.
    /// </summary>
    public static string AssetBundlesPath {get { return Application.streamingAssetsPath + "/Project/AssetBundles/"; }}

    static ConcurrentDictionary<string, Task<AssetLoader_AssetBundle_Bundle>> bundles = new ConcurrentDictionary<string, Task<AssetLoader_AssetBundle_Bundle>>();

    public static async Task<T> Load<T>(string bundleName, string assetName = null) where T : Object
    {
        // Callers that find an existing entry await the same task, so a bundle is opened once
        // however many assets are requested from it.
        if(!bundles.TryGetValue(bundleName, out Task<AssetLoader_AssetBundle_Bundle> bundleTask))
        {
            bundleTask = LoadBundle(bundleName);
            bundles.TryAdd(bundleName, bundleTask);
        }
        AssetLoader_AssetBundle_Bundle bundle = await bundleTask;
        // Removing by key and value removes this exact failed task only, not a newer task stored
        // under the same name.
        if(bundle.bundle == null)
        {
            ((ICollection<KeyValuePair<string, Task<AssetLoader_AssetBundle_Bundle>>>)bundles).Remove(new KeyValuePair<string, Task<AssetLoader_AssetBundle_Bundle>>(bundleName, bundleTask));
            return default;
        }

        // With no asset name the call only makes sure the bundle is loaded and returns null.
        if(string.IsNullOrWhiteSpace(assetName))
        {
            return default;
        }
        return await bundle.LoadAsset<T>(assetName);
    }

    static async Task<AssetLoader_AssetBundle_Bundle> LoadBundle(string bundleName)
    {
        Debug.LogFormat("[AssetLoader_AssetBundle]: Started Loading Asset-Bundle: {0}", bundleName);
        AssetBundle bundle = await LoadBundleFromFilesystem(bundleName);
        if(bundle == null)
        {
            Debug.LogWarningFormat("[AssetLoader_AssetBundle]: Loading Bundle {0} failed!", bundleName);
        }
        else { Debug.LogFormat("[AssetLoader_AssetBundle]: Loading Asset-Bundle {0} done!", bundleName); }
        // A failed load returns a wrapper with a null bundle; Load drops it from the cache so a later request retries.
        return new AssetLoader_AssetBundle_Bundle()
        {
            bundle = bundle
        };
    }

    static async Task<AssetBundle> LoadBundleFromFilesystem(string bundleName)
    {
        string bundleFilePath = AssetBundlesPath + bundleName;
        AssetBundleCreateRequest bundleLoadRequest = AssetBundle.LoadFromFileAsync(bundleFilePath);
        // Polled once per Task.Yield until Unity reports the file load finished; assetBundle is
        // null if it failed.
        while (!bundleLoadRequest.isDone)
        {
            await Task.Yield();
        }
        return bundleLoadRequest.assetBundle;
    }
}

/// <summary>
/// Wraps one loaded AssetBundle, with an optional per-asset cache that is used only when
/// allowCachingObjects is true.
/// </summary>
internal class AssetLoader_AssetBundle_Bundle
{
    Dictionary<string, Object> objectCache = new Dictionary<string, Object>();

    internal AssetBundle bundle { get; set; }
    internal bool allowCachingObjects { get; set; }
    
    internal async Task<T> LoadAsset<T>(string assetName) where T : Object
    {
        T asset = null;
        // With caching on, a null entry marks a load in progress, and later callers yield until
        // the first load fills it.
        if(allowCachingObjects && objectCache.ContainsKey(assetName))
        {
            while(objectCache[assetName] == null) { await Task.Yield(); }
            asset = (T) objectCache[assetName];
        }
        else
        {
            // portect against api contract violations
            if(allowCachingObjects)
            {
                // The key is reserved before the first await so a concurrent request for the same
                // name waits instead of loading a second time.
                objectCache.Add(assetName, null);
            }

            AssetBundleRequest request = bundle.LoadAssetAsync<T>(assetName);
            
            while(!request.isDone)
            {
                await Task.Yield();
            }
            asset = (T) request.asset;
            if(allowCachingObjects)
            {
                objectCache[assetName] = asset;
            }
        }

        // A missing asset, or one of a different type, is logged with the bundle name and returned
        // as null.
        if(asset == null)
        {
            Debug.LogErrorFormat("[AssetLoader_AssetBundle_Bundle \"{0}\"]: Object not found in bundle: {1}", bundle.name, assetName);
        }
        return asset;
    }
}
}
