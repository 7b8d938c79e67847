using System.Collections.Generic;
using System.IO;
using System.Linq;

/// <summary>
/// One line of res.list: name|size|md5|versionCode|full|parts, and on the device |downloaded.
/// A package split in N parts is N lines, one a part, each with parts = N.
/// </summary>
public class HotBytesItem
{
    public string Name;
    public long Size;
    public string Checksum;
    public int VersionCode;
    public bool IsFullUpdate;
    public int Parts;
    public bool IsDownloaded;
}

/// <summary>
/// The packages of a res.list file, in install order.
/// </summary>
public class HotBytesInfo
{
    public List<HotBytesItem> HotBytesList = new List<HotBytesItem>();

    string m_filePath;

    public void Load(string filePath)
    {
        m_filePath = filePath;
        HotBytesList.Clear();
        foreach (string line in File.ReadAllLines(filePath))
        {
            string[] fields = line.Split('|');
            // Blank or short lines are skipped.
            if (fields.Length < 6)
            {
                continue;
            }
            HotBytesItem item = new HotBytesItem();
            item.Name = fields[0];
            item.Size = long.Parse(fields[1]);
            item.Checksum = fields[2];
            item.VersionCode = int.Parse(fields[3]);
            item.IsFullUpdate = fields[4] == "1";
            item.Parts = int.Parse(fields[5]);
            item.IsDownloaded = fields.Length > 6 && fields[6] == "1";
            HotBytesList.Add(item);
        }
    }

    /// <summary>
    /// Writes the list, flags included, back to the file it was loaded from.
    /// </summary>
    public void Save()
    {
        File.WriteAllLines(m_filePath, HotBytesList.Select(i => string.Join("|", i.Name, i.Size, i.Checksum,
            i.VersionCode, i.IsFullUpdate ? 1 : 0, i.Parts, i.IsDownloaded ? 1 : 0)));
    }

    /// <summary>
    /// Records a change of one of this list's items.
    /// </summary>
    public void Save(HotBytesItem item)
    {
        Save();
    }
}
