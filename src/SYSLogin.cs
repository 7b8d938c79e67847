/*
 * Runs the two-stage game login: an HTTP request to the login URL trades the SDK user and session
 * for a key and player ids, then a socket connection to the gateway sends an enter-game message
 * signed with that key. Login starts the chain by running sendLoginHttpReq as a coroutine on Game.
 * parseLoginResp checks the reply and caches it in loginInfo. enterServer then connects, and
 * onConnect calls sendEnterGame. The cached loginInfo and playerId let a later Login(type, false)
 * skip the HTTP stage, so that call needs an earlier successful full login.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Text;
using code;
using pp2;
using LitJson;

public class SYSLogin : Singleton<SYSLogin>
{
    /// <summary>
    /// Codes read from the "state" field of the login reply: only STATE_GOOD goes on,
    /// STATE_ERR_SESSION logs the user out, and any other value is broadcast as a login failure.
    /// </summary>
    public enum LoginResponseState
    {
        STATE_GOOD = 1,     // OK
        STATE_NO_PARAM = 2, // lack of essential params
        STATE_ERR_PARAM = 3,    // essential param is incorrect
        STATE_ERR_SESSION = 4,  // session is not valid, user needs to login again
        STATE_ERR_SIGN = 5, // sign is not match
        STATE_ERR_TOO_MANY_ACCOUNT = 7,
    }

    // 记录最后一次登录的信息，用来检测是否需要重新向服务器获取
    // 登录信息，以减少登录耗时
    class LastLoginInfo
    {
        public string uid;
        public int svrId;
        public string key;
        public string p_id;

        public DateTime time;

        public LastLoginInfo() 
        {
            uid = string.Empty;
            key = string.Empty;
            p_id = string.Empty;
            svrId = 0;
            time = DateTime.Now;
        }
    }

    /// <summary>
    /// Set by Login and sent as LoginType inside the playerInfo JSON of the enter-game message.
    /// </summary>
    public int m_nLoginType;

    public bool IsAutoLogin;//是否自动登录

    /// <summary>
    /// Raised once per HTTP login request; parseLoginResp compares it with the value captured for
    /// that request, so only the newest request's reply is used.
    /// </summary>
    ulong reqSequence;

    /// <summary>
    /// Null until the first successful reply; parseLoginResp fills it and Login reuses it when
    /// bDoAllSteps is false.
    /// </summary>
    LastLoginInfo loginInfo;

    /// <summary>
    /// Player id taken from the reply's "pid" field; sendEnterGame sends it and mixes it into the
    /// signature.
    /// </summary>
    int playerId = 0;

    // login start time
    public DateTime LoginBeginTime = DateTime.Now;

    // 获取服务器登录的信息(step1)
    IEnumerator sendLoginHttpReq()
    {
        // 获取玩家登录的信息，传递给服务器进行验证
        int channelId = (int)(Singleton<SdkInterface>.Instance()).Data.ChannelType;
        string uid = (Singleton<SdkInterface>.Instance()).Data.SdkUId;
        string sessionId = (Singleton<SdkInterface>.Instance()).Data.SdkSessionId;

        // get mac
        string mac = Singleton<ConfigSystem>.Instance().GetString(ConfigSystem.ConfigType.Account_MacID);

        // get last connected serverId
        int serverId = Singleton<SYSServerSystem>.Instance().SelectServerID;
        // The chosen server is saved here and read back by parseLoginResp as loginInfo.svrId, so
        // the server used is the one selected when the request went out; SYSServerSystem's
        // constructor also reads this key as its default.
        Singleton<ConfigSystem>.Instance().SetInt(ConfigSystem.ConfigType.Account_GameServerID, serverId);

        // build http post request
        JsonData jsData = new JsonData();
        jsData["p_type"] = channelId;
        jsData["p_id"] = uid;
        jsData["s_id"] = sessionId;
        jsData["mac"] = mac;
        jsData["server_id"] = serverId;
        jsData["player_id"] = Game.Instance().DebugPlayerId;
        jsData["sign"] = String.Empty;
        jsData["device_id"] = ClientLogUploader.LocalId;
        jsData["run_mode"] = Singleton<GameCfgManager>.Instance().RuntimeEnvironment;

        Debug.Log(String.Format("sendLoginHttpReq: p_type = {0}, p_id = {1}, server_id = {2}", channelId, uid, serverId));

        byte[] postData = Encoding.UTF8.GetBytes(jsData.ToJson());

        using (HttpDownloader hd = new HttpDownloader())
        {
            // Captured before the yield, so a newer Login call that raises reqSequence during the
            // download makes this reply stale.
            ulong seq = ++reqSequence;
            yield return hd.Download(Singleton<GameCfgManager>.Instance().LoginUrl, postData);
            // An unfinished download or an empty body ends the coroutine with no message and no
            // retry.
            if (!hd.IsDone)
            {
                yield break;
            }

            // parse the resposne
            if (hd.GetDataAsText() != String.Empty)
            {
                parseLoginResp(hd.GetDataAsText(), uid, seq);
            }
            else
            {
                yield break;
            }
        }
    }

    // 解析服务器返回的登录凭证(step2)
    void parseLoginResp(string response, string uid, ulong seq)
    {
        // guard net event
        if (reqSequence != seq ||
            uid != (Singleton<SdkInterface>.Instance()).Data.SdkUId)
        {
            // Drops the reply if another request started in the meantime or the SDK account
            // changed since it was sent.
            return;
        }

        // The state, key, p_id, uid, pid and mac fields are read with casts, so each must be
        // present with the matching JSON type.
        JsonData jd = JsonMapper.ToObject(response);
        int state = (int)jd["state"];
        if (state == (int)LoginResponseState.STATE_ERR_SESSION)
        {
            // invalid TOKEN
            Game.Instance().OnUserLogout();
            return;
        }
        else if (state != (int)LoginResponseState.STATE_GOOD)
        {
            MessageHelper.Broadcast(MessageName.MN_NOTIFY_LOGIN_FAIL, state);
            Debug.LogError("Login Failed, remote server return error code: " + state);
            return;
        }

        if (loginInfo == null)
        {
            loginInfo = new LastLoginInfo();
        }
        loginInfo.uid = (Singleton<SdkInterface>.Instance()).Data.SdkUId;
        loginInfo.key = (string)jd["key"];
        loginInfo.svrId = Singleton<ConfigSystem>.Instance().GetInt(ConfigSystem.ConfigType.Account_GameServerID);
        loginInfo.time = DateTime.UtcNow;
        loginInfo.p_id = (string)jd["p_id"];

        // save the uid/playerId for enter game request
        Game.Instance().m_iUID = (int)jd["uid"];
        playerId = (int)jd["pid"];
        Singleton<ConfigSystem>.Instance().SetInt(ConfigSystem.ConfigType.Account_PID, playerId);

        // save mac for publish of google play
        Singleton<ConfigSystem>.Instance().SetString(ConfigSystem.ConfigType.Account_MacID, (string)jd["mac"]);

        Debug.Log(String.Format("login success!!!  uid = {0}, playerId = {1}", Game.Instance().m_iUID, playerId));

        Singleton<GameInit>.Instance().SendGameInitLog(EClientDetailLogType.EnterGame, 0, true);

        // Server ids above 100000000 are split: the connect id is the value divided by 100 and the
        // logic id keeps the full value, e.g. 123456789 gives 1234567 and 123456789; smaller ids
        // are used for both.
        if (loginInfo.svrId > 100000000)
        {
            enterServer(loginInfo.svrId / 100, loginInfo.svrId, loginInfo.key, loginInfo.p_id);
        }
        else
        {
            enterServer(loginInfo.svrId, loginInfo.svrId, loginInfo.key, loginInfo.p_id);
        }
    }

    // 进入游戏(step4)
    void sendEnterGame(int svrId, int logicSvrId, string key, string p_id)
    {
        // Builds N_ENTER_GAME from the ids saved by parseLoginResp; onConnect only calls it on a
        // live connection.
        NEnterGame js = new NEnterGame();
        js.uid = Game.Instance().m_iUID;
        js.playerid = playerId;
        js.bDebug = 0;
        js.serverid = svrId;
        js.logic_serverid = logicSvrId;
        // accountID is the combined code from get_new_channel_type, a colon, then the platform
        // p_id, e.g. 30025:abc.
        js.accountID = get_new_channel_type() + ":" + p_id;
        Debug.Log("sendEnterGame accountID:" + js.accountID);
        // calc md5 for itself
        string sign = js.uid.ToString() + playerId.ToString() + key;
        // The signature is the MD5 of the decimal uid, the decimal playerId and the key joined
        // with no separator, e.g. uid 12, playerId 345 and key k give the input 12345k.
        string md5 = Md5Sum.Calc(sign);
        js.jsonParam = md5;
        JsonData playerInfo = new JsonData();
        playerInfo["IP"] = Singleton<SdkInterface>.Instance().Data.SdkIpv4;
        playerInfo["UName"] = Singleton<SdkInterface>.Instance().Data.SdkUname;
        playerInfo["LoginType"] = m_nLoginType;
        js.playerInfo = playerInfo.ToJson();
        int uabVersion = 0;
        // A SvnVersion that is not an integer leaves uabVersion at 0 and is only logged.
        if (!int.TryParse(Singleton<GameInit>.Instance().SvnVersion, out uabVersion))
        {
            Debug.LogError("Parse SvnVersion Fail:" + Singleton<GameInit>.Instance().SvnVersion);
        }
        js.uabVersion = uabVersion;
        Singleton<NetworkSystem>.Instance().SendPb(ProtocolType.N_ENTER_GAME, js);
        Debug.Log(String.Format("send N_ENTER_GAME, uid = {0}, playerId = {1}", Game.Instance().m_iUID, playerId));
    }

    void enterServer(int svrId, int logicSvrId, string key, string p_id)
    {
        if (Singleton<NetworkSystem>.Instance().Connected)
        {
            // this case only for reconnect(网络抖动)
            // need disconnect first
            Singleton<NetworkSystem>.Instance().Disconnect();
        }

        // Host and port come from the gateway entry stored by SYSServerSystem.ParseServerInfo.
        ConnectionInfo connInfo = Singleton<SYSServerSystem>.Instance().GetConnectionInfo();

        Debug.Log(String.Format("ConnectServer {0}|port:{1}", connInfo.host, connInfo.port));

        // batch request
        Singleton<NetworkSystem>.Instance().ConnectServer(
            connInfo.host, connInfo.port, () => onConnect(svrId, logicSvrId, key, p_id));
    }

    void onConnect(int svrId, int logicSvrId, string key, string p_id)
    {
        // Checks Connected again, so the enter-game message is only sent over a live connection.
        if (Singleton<NetworkSystem>.Instance().Connected)
        {
            sendEnterGame(svrId, logicSvrId, key, p_id);
        }
    }

    /// <summary>
    /// Stops during gateway maintenance unless BeConnectLan is set, and opens the SDK login view
    /// when the SDK has no user. Otherwise it records the type and either runs the full HTTP chain
    /// or reconnects with the cached loginInfo.
    /// </summary>
    public void Login(int nType, bool bDoAllSteps = true)
    {
        Debug.Log("request login, type:" + nType + "|do_all_step:" + bDoAllSteps);
        ConnectionInfo connInfo = Singleton<SYSServerSystem>.Instance().GetConnectionInfo();
        if (connInfo.state == (int)ESErverStatusType.MAINTAIN && !Singleton<SYSServerSystem>.Instance().BeConnectLan)
        {
            return; // 维护中
        }

        if (!Singleton<SdkInterface>.Instance().IsLogined())
        {
            LoginBeginTime = DateTime.Now;
            Singleton<SdkInterface>.Instance().ShowLoginView();
            return;
        }
        IsAutoLogin = false;
        m_nLoginType = nType;

        if (bDoAllSteps)
        {
            // do all steps
            Game.Instance().StartCoroutine(sendLoginHttpReq());
        }
        else
        {
            // 执行部分步骤
            if (loginInfo == null)
            {
                // this is a fata error, login info not found.
                // maybe there is a bug.
                Debug.LogError("Fata Error,loginInfo is null but try enter server");
                return;
            }
            // Uses the same server id split as parseLoginResp, applied to the cached values.
            if (loginInfo.svrId > 100000000)
            {
                enterServer(loginInfo.svrId / 100, loginInfo.svrId, loginInfo.key, loginInfo.p_id);
            }
            else
            {
                enterServer(loginInfo.svrId, loginInfo.svrId, loginInfo.key, loginInfo.p_id);
            }
        }
    }

    /// <summary>
    /// Joins platform channel and SDK sub-channel into one code: a sub-channel of 0 or less returns
    /// the platform value alone, otherwise platform*10000+sub, e.g. 3 and 25 give 30025.
    /// </summary>
    private int get_new_channel_type()
    {
        int nPlatformType = (int)Singleton<SdkInterface>.Instance().Data.ChannelType;
        int nSubType = Singleton<SdkInterface>.Instance().CallSdkMethodReturnInt(SdkExtensionMethod.GetSubChannelId, new object[] { });
        if (nSubType <= 0) return nPlatformType;
        return nPlatformType * 10000 + nSubType;
    }
}
