/*
 * Loads asset bundles from the Bundles/Android folder under streaming assets and keeps each loaded
 * bundle by name. A first request starts an asynchronous load and returns null; once that load
 * finishes, requests return the stored bundle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

public class AssetBundleManager : Singleton<AssetBundleManager>
{
    private Dictionary<string, AssetBundle> _loadedBundles = new Dictionary<string, AssetBundle>();

    public static string PATH = string.Empty;

    public override void Awake()
    {
        // PATH is set before base.Awake and Init run.
        PATH = Application.streamingAssetsPath + "/Bundles/Android/";
        base.Awake();
        Init();
    }

    public AssetBundle GetBundle(string name)
    {
        if (_loadedBundles.ContainsKey(name)) return _loadedBundles[name];

        StartCoroutine(_LoadBundle(name));

        return null;
    }

    IEnumerator _LoadBundle(string name)
    {
        string path = PATH + name;
        Stopwatch sw = Stopwatch.StartNew();
        WWW www = new WWW(path);

        yield return www;

        _loadedBundles.Add(name, www.assetBundle);

        UnityEngine.Debug.Log("Loaded bundle in " + sw.ElapsedMilliseconds + " ms");
    }
}
