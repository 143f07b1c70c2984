using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using NORBERIO.Network;
using Logger = DisableLogging.Logger;

/// <summary>
/// Downloads bundles listed in the platform manifest, using the Unity cache keyed by manifest hash.
/// </summary>
public class AssetBundleManager : MonoSingleton<AssetBundleManager>
{
    public delegate void AssetBundleLoadedDelegate(string bundleName, AssetBundle assetBundle);

    public enum LoadType
    {
        Server,
        Local,
        Direct
    }

    public LoadType loadType;

    private string pathToBundles = null;
    private AssetBundleManifest manifest;

    private bool currentlyLoading = false;
    private bool isReady = false;

    private class AssetBundleRef
    {
        public string url;
        public Hash128 hash;
        public AssetBundle assetBundle;

        public AssetBundleRef(string strUrlIn, Hash128 _hash)
        {
            url = strUrlIn;
            hash = _hash;
        }
    }

    private Dictionary<string, AssetBundleRef> dictAssetBundleRefs;

    // A single asset bundle is something different depending on platform and makefile settings.
    // For example, if you compile for iOS Universal (armv7 + Fat) then the build will be armv7 only.
    // If Bitcode is enabled then the build will be Fat for all builds.
    //
    // We build on one platform and once, so we know what the final build is already. Hardcode for simplicity.
    //
    // Each platform has to build its own bundles (eg. Android cannot use iOS bundles) since the file formats are different.
    // It's also necessary to build for each piece of hardware (eg. textures need to be compiled for each device).
    string platform = "Web";

    //customize this for your game if you want
    public override void Init()
    {
        // This overrides the field default, so bundles are always fetched from the Android folder.
        platform = "Android";
        dictAssetBundleRefs = new Dictionary<string, AssetBundleRef>();
        LoadManifest();
    }

    public void LoadManifest()
    {
        // Direct loading never sets a manifest, so DownloadBundle would wait on it forever.
        if (loadType == LoadType.Direct)
        {
            return;
        }

        //set manifest path
        StartCoroutine(LoadManifestAsync());
    }

    IEnumerator LoadManifestAsync()
    {
        Logger.Log("Loading Manifest");
        currentlyLoading = true;

        if (loadType == LoadType.Server)
        {
            string assetsURL;
            // Waits until the server has supplied the assets host.
            while (string.IsNullOrEmpty(assetsURL = LGServerCommunication.Instance.AssetsURL))
            {
                yield return null;
            }

            pathToBundles = "http://" + assetsURL;
        }

        //Add the assetbundle that has the Manifest for us to later use.
        using (WWW www = new WWW(pathToBundles + platform))
        {
            yield return www;

            if (!string.IsNullOrEmpty(www.error))
            {
                Logger.Log(www.error);
                // On a failed manifest download the load is started again, so waiting loads
                // continue once the manifest arrives.
                currentlyLoading = false;
                StartCoroutine(LoadManifestAsync());
                yield break;
            }

            manifest = www.assetBundle.LoadAsset("AssetBundleManifest", typeof(AssetBundleManifest)) as AssetBundleManifest;
            yield return null;
            // Unloads only the bundle container; the loaded manifest object stays usable.
            www.assetBundle.Unload(false);
        }

        Logger.Log("Manifest loaded successfully");

        int version = LGServerCommunication.Instance.AssetsVersion;

        //load cache
        bool save = false;

        // The cache is cleared on first run or when the server version goes up; a lower version
        // keeps the cache.
        if (PlayerPrefs.HasKey("AssetsVersion"))
        {
            int oldVersion = PlayerPrefs.GetInt("AssetsVersion");

            if (oldVersion < version)
            {
                save = true;
                Logger.Log(string.Format("Assets version is {0}, old is {1}. Cleaning cache", version, oldVersion));
                Caching.CleanCache();
            }
        }
        else
        {
            save = true;
            Logger.Log("Assets version not found. Cleaning cache");
            Caching.CleanCache();
        }

        if (save)
        {
            PlayerPrefs.SetInt("AssetsVersion", version);
            PlayerPrefs.Save();
        }

        // Caching must be ready before LoadFromCacheOrDownload is used.
        while (!Caching.ready)
        {
            yield return null;
        }

        // Preloads every bundle one after another; a bundle already loaded as a dependency is
        // skipped.
        foreach (string bundle in manifest.GetAllAssetBundles())
        {
            yield return StartCoroutine(DownloadBundle(bundle));
        }

        currentlyLoading = false;
    }

    //the magic function
    public Coroutine LoadBundle(string bundleName, AssetBundleLoadedDelegate callback)
    {
        return StartCoroutine(LoadBundleAsync(bundleName, callback));
    }

    //second part of the magic, we loop until we have loaded the bundle
    IEnumerator LoadBundleAsync(string bundleName, AssetBundleLoadedDelegate callback)
    {
        string sceneStartedIn = Application.loadedLevelName;
        AssetBundleRef abRef;

        // During preloading the loader polls every half second until the preload adds the bundle,
        // rather than downloading it a second time.
        if (!dictAssetBundleRefs.TryGetValue(bundleName, out abRef))
        {
            if (currentlyLoading)
            {
                while (abRef == null)
                {
                    yield return new WaitForSeconds(.5f);
                    dictAssetBundleRefs.TryGetValue(bundleName, out abRef);
                }
            }
            else
            {
                yield return StartCoroutine(DownloadBundle(bundleName));
                dictAssetBundleRefs.TryGetValue(bundleName, out abRef);
            }
        }

        // The callback is skipped if the scene changed meanwhile, but the bundle is still unloaded
        // below.
        if (sceneStartedIn == Application.loadedLevelName)
        {
            callback(bundleName, abRef.assetBundle);
        }

        // Each bundle reference serves one load; after the callback it is unloaded and removed, so
        // the next request downloads it again, from cache when the hash still matches.
        abRef.assetBundle.Unload(false);
        abRef.assetBundle = null;
        dictAssetBundleRefs.Remove(bundleName);

        yield break;
    }

    IEnumerator DownloadBundle(string bundleName)
    {
        while (manifest == null)
        {
            yield return null;
        }

        if (dictAssetBundleRefs.ContainsKey(bundleName))
        {
            yield break;
        }

        //Get the dependencies for the requested AssetBundle
        Hash128 hash = manifest.GetAssetBundleHash(bundleName);
        string[] dependencies = manifest.GetAllDependencies(bundleName);

        foreach (string dep in dependencies)
        {
            // Dependencies are loaded first, each depth-first.
            yield return StartCoroutine(DownloadBundle(dep));
        }

        string url = pathToBundles + bundleName;
        using (WWW www = WWW.LoadFromCacheOrDownload(url, hash))
        {
            yield return www;

            if (www.error != null)
                throw new System.Exception("WWW download had an error:" + www.error);

            AssetBundleRef abRef = new AssetBundleRef(url, hash);
            abRef.assetBundle = www.assetBundle;
            dictAssetBundleRefs.Add(bundleName, abRef);
        }

        yield break;
    }
}
