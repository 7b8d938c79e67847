// Stand-in for Unity's Application and PlayerPrefs: data paths under the folder the host named
// (EngineLoop.Reset), the platform and network reachability of this machine, Quit, OpenURL, LoadLevel, and
// player preferences kept in a JSON file in that folder.
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation;
using System.Text.Json;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        WindowsPlayer = 2,
        LinuxPlayer = 13
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public static class Application
    {
        internal static string s_dataFolder = Path.Combine(Path.GetTempPath(), "UnityStandIn");

        public static string persistentDataPath { get { return Folder("persistent"); } }

        public static string temporaryCachePath { get { return Folder("cache"); } }

        public static string streamingAssetsPath { get { return Folder("StreamingAssets"); } }

        public static RuntimePlatform platform
        {
            get
            {
                return System.OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer
                    : System.OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
            }
        }

        public static NetworkReachability internetReachability
        {
            get { return NetworkInterface.GetIsNetworkAvailable() ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable; }
        }

        // Nothing is opened: the host reads the address from EngineLoop.OpenedUrl.
        public static void OpenURL(string url)
        {
            EngineLoop.OpenedUrl = url;
        }

        public static void Quit()
        {
            EngineLoop.QuitRequested = true;
        }

        // Destroys the scene's objects but those kept by DontDestroyOnLoad and runs the builder the
        // host registered under the name; asked during a frame, it happens when the frame ends.
        public static void LoadLevel(string name)
        {
            EngineLoop.LoadLevel(name);
        }

        static string Folder(string name)
        {
            string path = Path.Combine(s_dataFolder, name);
            Directory.CreateDirectory(path);
            return path;
        }
    }

    public static class PlayerPrefs
    {
        internal static Dictionary<string, string> s_values;

        static string FilePath { get { return Path.Combine(Application.s_dataFolder, "PlayerPrefs.json"); } }

        static Dictionary<string, string> Values
        {
            get
            {
                if (s_values == null)
                {
                    s_values = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
                }
                return s_values;
            }
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            string value;
            int result;
            return Values.TryGetValue(key, out value) && int.TryParse(value, out result) ? result : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            SetString(key, value.ToString());
        }

        public static string GetString(string key, string defaultValue = "")
        {
            string value;
            return Values.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value;
            Directory.CreateDirectory(Application.s_dataFolder);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(s_values));
        }
    }
}
