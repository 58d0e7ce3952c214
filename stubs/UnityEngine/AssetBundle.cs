// Stand-in for Unity's AssetBundle and AssetBundleManifest: a bundle file is this stand-in's own plain format
// (AssetBundleFormat.cs reads it).
using System;
using System.IO;

namespace UnityEngine
{
    public partial class AssetBundle : Object
    {
        internal static AssetBundle __FromBytes(byte[] bytes, string name)
        {
            AssetBundle bundle = new AssetBundle();
            bundle.name = name;
            bundle.__Parse(bytes);
            return bundle.__valid ? bundle : null;
        }

        bool __valid;

        partial void __Parse(byte[] bytes);

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            return __FromBytes(File.ReadAllBytes(path), Path.GetFileNameWithoutExtension(path));
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            AssetBundleCreateRequest request = new AssetBundleCreateRequest();
            request.assetBundle = LoadFromFile(path);
            request.__Complete();
            return request;
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return LoadAsset(name, typeof(T)) as T;
        }

        public Object LoadAsset(string name, Type type)
        {
            Object asset = null;
            __Load(name, type, ref asset);
            return asset;
        }

        partial void __Load(string name, Type type, ref Object asset);

        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
        {
            AssetBundleRequest request = new AssetBundleRequest();
            request.asset = LoadAsset(name, typeof(T));
            request.__Complete();
            return request;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            __Unload(unloadAllLoadedObjects);
            __destroyed = true;
        }

        partial void __Unload(bool unloadAllLoadedObjects);
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public struct Hash128
    {
        readonly string __text;

        public Hash128(string text)
        {
            __text = text;
        }

        public override string ToString()
        {
            return __text ?? "";
        }
    }

    public partial class AssetBundleManifest : Object
    {
        public string[] GetAllAssetBundles()
        {
            string[] names = new string[0];
            __Names(ref names);
            return names;
        }

        partial void __Names(ref string[] names);

        public Hash128 GetAssetBundleHash(string assetBundleName)
        {
            string hash = null;
            __Hash(assetBundleName, ref hash);
            return new Hash128(hash);
        }

        partial void __Hash(string assetBundleName, ref string hash);
    }
}
