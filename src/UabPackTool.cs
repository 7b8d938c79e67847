using System;
using Ionic.Zip;

/// <summary>
/// Update packages and asset bundles are zip files whose entry paths are relative to the folder
/// they are unpacked into.
/// </summary>
public static class UabPackTool
{
    /// <summary>
    /// Extracts every entry into targetDir, over files already there, reporting the percent done
    /// after each entry.
    /// </summary>
    public static void Unpack(string packPath, string targetDir, Action<int> progress)
    {
        using (ZipFile zip = ZipFile.Read(packPath))
        {
            int done = 0;
            foreach (ZipEntry entry in zip)
            {
                entry.Extract(targetDir, ExtractExistingFileAction.OverwriteSilently);
                progress(++done * 100 / zip.Count);
            }
        }
    }
}
