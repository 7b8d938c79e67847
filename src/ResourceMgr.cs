using System;
using System.IO;
using UnityEngine;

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
