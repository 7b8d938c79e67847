using System.Collections.Generic;
using System.IO;
using Ionic.Zip;

namespace AssetBundles
{
    /// <summary>
    /// The asset bundles loaded so far. A bundle is a zip (.uab) under the data folder's uabs/;
    /// loading it keeps the bytes of each of its entries by entry path.
    /// </summary>
    public static class AssetBundleManager
    {
        public static Dictionary<string, byte[]> Assets = new Dictionary<string, byte[]>();

        public static void LoadAssetBundle(string path)
        {
            using (ZipFile zip = ZipFile.Read(path))
            {
                foreach (ZipEntry entry in zip)
                {
                    MemoryStream stream = new MemoryStream();
                    entry.Extract(stream);
                    Assets[entry.FileName] = stream.ToArray();
                }
            }
        }
    }
}
