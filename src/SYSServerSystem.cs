/*
 * Holds the game server list and the gateway connection parsed from a JSON server-info reply, and
 * logs out of the game socket. ParseServerInfo replaces both, also pushes CDN roots, URLs and
 * flags into GameCfgManager, and raises Version on success. SYSLogin reads GetConnectionInfo for
 * maintenance checks and the connect host, and SelectServerID for the login request. The
 * constructor seeds DefaultServerId and SelectServerID from the saved Account_GameServerID value,
 * which each login request rewrites.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using pp2;
using UnityEngine;

/// <summary>
/// One entry of the game server list; ParseServerInfo or ResetServerState can overwrite its state
/// with MAINTAIN.
/// </summary>
public class OneServerInfo
{
    public int id;
    public string name;
    public int state;

    public OneServerInfo(int id, string name, int state)
    {
        this.id = id;
        this.name = name;
        this.state = state;
    }
}

/// <summary>
/// Gateway host, port and status. One instance lives in SYSServerSystem and Set updates it in
/// place, so a reference from GetConnectionInfo sees later parses.
/// </summary>
public class ConnectionInfo
{
    public string host;
    public int port;
    public int state;
    public ConnectionInfo()
    {
    }

    public ConnectionInfo(String host, int port, int state)
    {
        this.host = host;
        this.port = port;
        this.state = state;
    }

    public void Set(string host, int port, int state)
    {
        this.host = host;
        this.port = port;
        this.state = state;
    }
}

public class SYSServerSystem : Singleton<SYSServerSystem>
{
    //保存服务器列表
    private Dictionary<int, OneServerInfo> serverInfo;

    //保存链接服务器
    private ConnectionInfo connInfo;

    /// <summary>
    /// When set, Login goes ahead even while the gateway reports maintenance.
    /// </summary>
    public bool BeConnectLan;

    public SYSServerSystem()
    {
        DefaultServerId = Singleton<ConfigSystem>.Instance().GetInt(ConfigSystem.ConfigType.Account_GameServerID, 0);
        SelectServerID = DefaultServerId;

        serverInfo = new Dictionary<int,OneServerInfo>();
        connInfo = new ConnectionInfo();

        Version = 0;
    }

    public int DefaultServerId
    {
        get;
        private set;
    }

    public int SelectServerID
    {
        get;
        set;
    }

    /// <summary>
    /// Counts successful ParseServerInfo calls, starting at 0.
    /// </summary>
    public int Version { get; private set; }

    public string AnnouncementContent
    {
        get;
        set;
    }

    private void sendLogout()
    {
        CSLogout js = new CSLogout();
        js.prototype = 3;
        js.sizetooshort = 123456789;

        Singleton<NetworkSystem>.Instance().SendPb(ProtocolType.CS_LOGOUT, js);
    }

    /// <summary>
    /// Returns false if any required field is missing or has the wrong type; settings already
    /// pushed to GameCfgManager and CdnStrategy before that point stay in place.
    /// </summary>
    public bool ParseServerInfo(string strInfo)
    {
        Debug.Log(String.Format("ParseServerInfo: {0}", strInfo));

        // The list and the connection are replaced only once the whole reply has parsed.
        var newServerInfo = new Dictionary<int, OneServerInfo>();

        // A reply that is not a JSON object gives null here, so the first lookup inside the try
        // throws and the method returns false.
        var json = MiniJSON.jsonDecode(strInfo) as Hashtable;

        try
        {
            // 获取链接服务器
            var cmmServer = json["CMMServer"] as Hashtable;
            var ip = cmmServer["IP"] as string;
            // Numeric fields are unboxed as double, the type these casts expect; a field of any
            // other type throws and fails the parse.
            var port = Convert.ToInt32((double)cmmServer["Port"]);
            var state = Convert.ToInt32((double)cmmServer["State"]);
            var servers = json["GameServer"] as ArrayList;

            // 更新服务器列表
            var it = servers.GetEnumerator();
            while (it.MoveNext())
            {
                var item = it.Current as Hashtable;
                var id = Convert.ToInt32((double)item["ID"]);
                var name = item["Name"] as string;
                var statusItem = Convert.ToInt32((double)item["State"]);
                // A gateway under maintenance overrides the state of every listed server.
                if (state == (int)ESErverStatusType.MAINTAIN)
                {
                    // 服务器正在维护
                    statusItem = state;
                }
                var serverItem = new OneServerInfo(id, name, statusItem);
                // A repeated ID overwrites the earlier entry.
                newServerInfo[id] = serverItem;
            }

            var res_urls = json["res_url_list"] as ArrayList;
            List<string> CDNs = new List<string>();
            for (int index = 0; index < res_urls.Count; ++index)
            {
                string url = res_urls[index].ToString();

                // While SvnVersion is unset, it is taken from the next-to-last segment of the
                // first URL with at least four slash-separated tokens, e.g. a/b/c/d gives c; in
                // that case URLs with fewer tokens are also skipped as CDNs.
                if (string.IsNullOrEmpty(Singleton<GameInit>.Instance().SvnVersion))
                {
                    string[] pathToken = url.Split(new char[] { '/' });
                    if (pathToken == null || pathToken.Length < 4)
                    {
                        continue;
                    }
                    Singleton<GameInit>.Instance().SvnVersion = pathToken[pathToken.Length - 2];
                }

                // The CDN root is the URL up to and including its second-to-last slash, e.g.
                // a/b/c/d gives a/b/; a URL with only one slash is skipped.
                int idx = url.LastIndexOf('/');
                if (idx > -1)
                {
                    idx = url.LastIndexOf('/', idx - 1);
                }
                if (idx == -1)
                {
                    continue;
                }
                CDNs.Add(url.Substring(0, idx + 1));
            }

            // The root that CdnStrategy picks from this list becomes ResourceRootUrl.
            CdnStrategy.SetCdn(CDNs.ToArray());

            Singleton<GameCfgManager>.Instance().ResourceRootUrl = CdnStrategy.GetCdn();
            Debug.Log("ResourceRootUrl:" + Singleton<GameCfgManager>.Instance().ResourceRootUrl);
            var announcementUrl = json["announcement_url"] as string;
            Singleton<GameCfgManager>.Instance().AnnouncementUrl = announcementUrl;
            Debug.Log("AnnouncementUrl:" + Singleton<GameCfgManager>.Instance().AnnouncementUrl);

            if (json.ContainsKey("download_url"))
            {
                Singleton<GameCfgManager>.Instance().InstallationUrl = json["download_url"] as string;
                Debug.Log("InstallationUrl:" + Singleton<GameCfgManager>.Instance().InstallationUrl);
            }
            if (json.ContainsKey("record_url"))
            {
                Singleton<GameCfgManager>.Instance().VideoUrl = json["record_url"] as string;
                Debug.Log("record_url:" + Singleton<GameCfgManager>.Instance().VideoUrl);
            }
            Singleton<GameCfgManager>.Instance().UploadUrl = json["upload_url"] as string;
            Debug.Log("UploadUrl:" + Singleton<GameCfgManager>.Instance().UploadUrl);
            Singleton<GameCfgManager>.Instance().SpaceUrl = json["space_url"] as string;
            Debug.Log("SpaceUrl:" + Singleton<GameCfgManager>.Instance().SpaceUrl);

            // DefaultServerId changes only when the reply has this key; SelectServerID is not
            // touched.
            if (json.ContainsKey("default_server_id"))
            {
                this.DefaultServerId = Convert.ToInt32((double)json["default_server_id"]);
            }
            Singleton<GameCfgManager>.Instance().LoginUrl = json["login_url"] as string;
            Debug.Log("LoginUrl:" + Singleton<GameCfgManager>.Instance().LoginUrl);
            Singleton<GameCfgManager>.Instance().ClientLogUrl = json["stat_url"] as string;
            Debug.Log("ClientLogUrl:" + Singleton<GameCfgManager>.Instance().ClientLogUrl);
            Singleton<GameCfgManager>.Instance().RuntimeEnvironment = json["run_mode"] as string;
            Debug.Log("RuntimeEnvironment:" + Singleton<GameCfgManager>.Instance().RuntimeEnvironment);

            if (json.ContainsKey("check_flag")) 
            {
                // CheckFlag becomes true only for the exact string 1; if the key is absent it
                // stays unchanged.
                Singleton<GameCfgManager>.Instance().CheckFlag = (json["check_flag"] as string == "1");
            }

            Debug.Log("check_flag:" + Singleton<GameCfgManager>.Instance().CheckFlag);
            if(json.ContainsKey("minor_force_update"))
            {
                Debug.Log("ParseServerInfo minor_force_update:" + json["minor_force_update"].ToString());
                int minor_force_update = 0;
                // ToString lets the value arrive as a number or a string; text that does not parse
                // leaves MinorForceVersionUpdate unchanged.
                if (int.TryParse(json["minor_force_update"].ToString(), out minor_force_update))
                {
                    Debug.Log("ParseServerInfo minor_force_update result=" + minor_force_update.ToString());
                    // A nonzero value forces the minor update; 0 asks for none.
                    Singleton<GameCfgManager>.Instance().MinorForceVersionUpdate = (minor_force_update != 0);
                }
            }

            // Every top-level string value is also registered through addUrl under its JSON key,
            // including those already stored above; values of other types are ignored.
            foreach (var item in json.Keys)
            {
                string key = item as string;
                if(key != null)
                {
                    string value = json[key] as string;
                    if (value != null)
                    {
                        Singleton<GameCfgManager>.Instance().addUrl(key, value);
                    }
                }
            }

            connInfo.Set(ip, port, state);
            serverInfo = newServerInfo;
            ++Version;

        }
        catch (Exception e)
        {
            Debug.Log("ParseServerInfo fail, e: " + e);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns null for an unknown id.
    /// </summary>
    public OneServerInfo GetServerInfo(int id)
    {
        if (serverInfo.ContainsKey(id))
        {
            return serverInfo[id];
        }

        return null;
    }

    /// <summary>
    /// Returns an empty string for an unknown id.
    /// </summary>
    public string GetServerNameByID(int id)
    {
        if (serverInfo.ContainsKey(id))
        {
            var item = serverInfo[id];
            return item.name;
        }

        return String.Empty;
    }

    public ConnectionInfo GetConnectionInfo()
    {
        return connInfo;
    }

    /// <summary>
    /// Returns a new list on each call, but the entries are the stored objects, so changing an
    /// entry's state changes the stored server.
    /// </summary>
    public List<OneServerInfo> GetServerList()
    {
        List<OneServerInfo> serverList = new List<OneServerInfo>();

        foreach (var item in serverInfo.Values)
        {   
            serverList.Add(item);
        }

        return serverList;
    }

    // 改变服务器状态
    public List<OneServerInfo> GetRealServerList()
    {
        // When the gateway reports maintenance, every stored server is marked MAINTAIN before the
        // list is copied; otherwise states come back as parsed.
        var connInfo = Singleton<SYSServerSystem>.Instance().GetConnectionInfo();
        if (ESErverStatusType.MAINTAIN == (ESErverStatusType)connInfo.state)
        {
            Singleton<SYSServerSystem>.Instance().ResetServerState((int)ESErverStatusType.MAINTAIN);
        }

        return GetServerList();

   }

    // 重置服务器状态为某个状态
    public void ResetServerState(int state)
    {
        // Changes the stored entries in place, which also affects any list GetServerList returned
        // earlier.
        foreach (var item in serverInfo.Values)
        {
            item.state = state;
        }
    }

    /// <summary>
    /// Sends CS_LOGOUT without checking the connection and leaves the socket open.
    /// </summary>
    public void LogoutServer()
    {
        CSLogout js = new CSLogout();
        js.prototype = 3;
        js.sizetooshort = 123456789;

        Singleton<NetworkSystem>.Instance().SendPb(ProtocolType.CS_LOGOUT, js);
        Debug.Log("LoginOutServer");
    }

    public void Logout()
    {
        // Acts only when connected: sends CS_LOGOUT, then disconnects.
        if (Singleton<NetworkSystem>.Instance().Connected)
        {
            sendLogout();
            Singleton<NetworkSystem>.Instance().Disconnect();
        }
    }
}
