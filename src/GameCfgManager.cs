using System.Collections.Generic;

/// <summary>
/// The client's addresses and switches: first from the shipped settings file (Settings.txt), then
/// from what the entrance answers (SYSServerSystem.ParseServerInfo). Named URLs are also kept by
/// key (addUrl/getUrl).
/// </summary>
public class GameCfgManager : Singleton<GameCfgManager>
{
    Dictionary<string, Dictionary<string, string>> m_settings;
    Dictionary<string, string> m_urls = new Dictionary<string, string>();

    public string EntranceUrl;
    public string LanCheckUrl;
    public string ResourceRootUrl;
    public string AnnouncementUrl;
    public string InstallationUrl;
    public string VideoUrl;
    public string UploadUrl;
    public string SpaceUrl;
    public string LoginUrl;
    public string ClientLogUrl;
    public string RuntimeEnvironment;
    public bool CheckFlag;
    public bool MinorForceVersionUpdate;
    public bool DontShowDownloadConfirmDialog;

    public GameCfgManager()
    {
        m_settings = LoadIni(ResourceMgr.LoadText("Settings"));
        foreach (KeyValuePair<string, string> pair in m_settings["url"])
        {
            addUrl(pair.Key, pair.Value);
        }
        EntranceUrl = getUrl("entrance_url");
        LanCheckUrl = getUrl("lan_check_url");
        // Start-up steps are logged before the entrance names the log URL.
        ClientLogUrl = getUrl("stat_url");
        DontShowDownloadConfirmDialog = GetSetting("update", "dont_show_download_confirm") == "1";
    }

    // The CDN root holds V.txt, <version>/res.list and files/<package>.
    public string AssetBundlesUrl
    {
        get { return ResourceRootUrl; }
    }

    public string MajorVersionUrl
    {
        get { return ResourceRootUrl + "V.txt"; }
    }

    public void addUrl(string key, string url)
    {
        m_urls[key] = url;
    }

    public string getUrl(string key)
    {
        string url;
        return m_urls.TryGetValue(key, out url) ? url : string.Empty;
    }

    public string GetSetting(string section, string key)
    {
        Dictionary<string, string> values;
        string value;
        return m_settings.TryGetValue(section, out values) && values.TryGetValue(key, out value) ? value : null;
    }

    /// <summary>
    /// Reads INI text: "[section]" lines, "key=value" lines, ";" comments.
    /// </summary>
    public static Dictionary<string, Dictionary<string, string>> LoadIni(string text)
    {
        Dictionary<string, Dictionary<string, string>> sections = new Dictionary<string, Dictionary<string, string>>();
        Dictionary<string, string> section = null;
        foreach (string raw in text.Split('\n'))
        {
            string line = raw.Trim();
            if (line.StartsWith("["))
            {
                section = new Dictionary<string, string>();
                sections[line.Trim('[', ']')] = section;
            }
            else if (section != null && !line.StartsWith(";") && line.Contains("="))
            {
                int idx = line.IndexOf('=');
                section[line.Substring(0, idx).Trim()] = line.Substring(idx + 1).Trim();
            }
        }
        return sections;
    }
}

namespace GameConfig
{
    /// <summary>
    /// Switches of this build, from the settings file's [update] section.
    /// </summary>
    public static class LocalCfgMgr
    {
        public static bool UPDATE_UAB
        {
            get { return Singleton<GameCfgManager>.Instance().GetSetting("update", "update_uab") == "1"; }
        }
    }
}
