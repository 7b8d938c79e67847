using System;
using System.IO;
using UnityEngine;
using AssetBundles;

/// <summary>
/// Loads the client's resources. A file that an update package unpacked under the data folder
/// (HotBytesUpdater.UAB_ROOT_PATH) wins over the one shipped with the client in Resources/.
/// </summary>
public static class ResourceMgr
{
    /// <summary>
    /// The text of a shipped or updated text resource, e.g. "PV" reads PV.txt; null when missing.
    /// </summary>
    public static string LoadText(string name)
    {
        string path = FindFile(name + ".txt");
        return path == null ? null : File.ReadAllText(path);
    }

    /// <summary>
    /// An instance of the UI prefab at path (see SyncLoadResource).
    /// </summary>
    public static GameObject LoadUIResources(string path, bool dontDestroy)
    {
        return SyncLoadResource(path, true, dontDestroy);
    }

    /// <summary>
    /// The prefab at path, or an instance of it named as the prefab; with dontDestroy the instance
    /// outlives scene loads.
    /// </summary>
    public static GameObject SyncLoadResource(string path, bool instantiate, bool dontDestroy)
    {
        GameObject prefab = Resources.Load<GameObject>(path);
        if (prefab == null || !instantiate)
        {
            return prefab;
        }
        GameObject go = (GameObject)UnityEngine.Object.Instantiate(prefab);
        go.name = prefab.name;
        if (dontDestroy)
        {
            UnityEngine.Object.DontDestroyOnLoad(go);
        }
        return go;
    }

    /// <summary>
    /// Loads every bundle that uab.list (beside uabs/) lists and does not mark Delete.
    /// </summary>
    public static void LoadDependedBundle()
    {
        UabInfo uabInfo = new UabInfo(Path.GetFullPath(HotBytesUpdater.UAB_ROOT_PATH + "/../" + HotBytesUpdater.UAB_LIST_NAME));
        uabInfo.LoadFromFile();
        foreach (var item in uabInfo.UabsMap)
        {
            if (item.Value.IOState != UabIOState.Delete)
            {
                AssetBundleManager.LoadAssetBundle(Path.Combine(HotBytesUpdater.UAB_ROOT_PATH, item.Key));
            }
        }
    }

    public static AudioClip LoadAudioClip(string name)
    {
        return Resources.Load<AudioClip>(name);
    }

    static string FindFile(string relativePath)
    {
        string updated = Path.Combine(HotBytesUpdater.UAB_ROOT_PATH, relativePath);
        if (File.Exists(updated))
        {
            return updated;
        }
        string shipped = Path.Combine(AppContext.BaseDirectory, "Resources", relativePath);
        return File.Exists(shipped) ? shipped : null;
    }
}
