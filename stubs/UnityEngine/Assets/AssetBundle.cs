// Stand-in for UnityEngine.AssetBundle and its requests: the stand-in reads no bundle format, so a missing file gives null and an existing one an empty bundle.
using System.IO;

namespace UnityEngine
{
    public class AssetBundleCreateRequest : AsyncOperation
    {
        internal AssetBundleCreateRequest(AssetBundle bundle)
        {
            assetBundle = bundle;
            Complete();
        }

        public AssetBundle assetBundle { get; }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        internal AssetBundleRequest(Object asset)
        {
            this.asset = asset;
            Complete();
        }

        public Object asset { get; }
    }

    public sealed class AssetBundle : Object
    {
        private AssetBundle() { }

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            return new AssetBundle { name = Path.GetFileName(path) };
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            return new AssetBundleCreateRequest(LoadFromFile(path));
        }

        /// <summary>
        /// Every lookup misses in this stub: Contains is false and the loads give null or an empty
        /// array, while Unity returns the bundle's assets.
        /// </summary>
        public bool Contains(string name) => false;
        public Object LoadAsset(string name) => null;
        public T LoadAsset<T>(string name) where T : Object => null;
        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object => new AssetBundleRequest(null);
        public AssetBundleRequest LoadAssetAsync(string name) => new AssetBundleRequest(null);
        public T[] LoadAllAssets<T>() where T : Object => new T[0];

        public void Unload(bool unloadAllLoadedObjects)
        {
            DestroyImmediate(this);
        }
    }
}
