/*
 * On start, reads one scene asset's entry from a fixed asset folder, logs its hash, then passes a
 * one-entry dictionary holding it to AssetManager.Create for that same folder.
 */
using UnityEngine;
using System.Collections.Generic;

public class Test : MonoBehaviour
{
    void Start()
    {
        var assetManager = new AssetManager("D:\\OneDrive\\SVN\\Basketball\\Assets\\StreamingAssets\\Scenes\\Scenes");

        AssetManager.Asset asset;
        assetManager.Get("Play.unity", out asset);
        Debug.Log(asset.hash);

        var assets = new Dictionary<string, AssetManager.Asset>();
        assets.Add("Play.unity", asset);

        AssetManager.Create("D:\\OneDrive\\SVN\\Basketball\\Assets\\StreamingAssets\\Scenes\\Scenes", assets);
    }
}
