using System.IO;
using UnityEngine;

/// <summary>
/// A version read from a V file: one line "major.minor.code". The built-in version is the V.txt
/// shipped with the client; the current one is the V.txt in the data folder that each applied
/// update package writes, else the built-in one. Hot updates change only the code.
/// </summary>
public class GameVersion
{
    public int MajorVersion { get; private set; }

    public int MinorVersion { get; private set; }

    public int VersionCode { get; private set; }

    public string VersionString
    {
        get { return string.Format("{0}.{1}.{2}", MajorVersion, MinorVersion, VersionCode); }
    }

    public GameVersion(bool buildIn)
        : this(buildIn || !File.Exists(CurrentPath) ? ResourceMgr.LoadText("V") : File.ReadAllText(CurrentPath))
    {
    }

    /// <summary>
    /// The installed client's major and minor version with that code.
    /// </summary>
    public GameVersion(int versionCode)
        : this(true)
    {
        VersionCode = versionCode;
    }

    /// <summary>
    /// A missing or unreadable field counts as 0.
    /// </summary>
    public GameVersion(string text)
    {
        string[] fields = text.Trim().Split('.');
        int value;
        MajorVersion = int.TryParse(fields[0], out value) ? value : 0;
        MinorVersion = fields.Length > 1 && int.TryParse(fields[1], out value) ? value : 0;
        VersionCode = fields.Length > 2 && int.TryParse(fields[2], out value) ? value : 0;
    }

    public void Save(string path)
    {
        File.WriteAllText(path, VersionString);
    }

    static string CurrentPath
    {
        get { return Path.Combine(Application.persistentDataPath, "V.txt"); }
    }
}
