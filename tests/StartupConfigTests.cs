/*
 * Boots the Game component against locally hosted servers, or with none, and checks the init
 * steps, entrance parsing, gateway and minor-update flags, the LAN debug check and a failing boot
 * script. Each instance works in its own GUID-named temp folder, resets the engine loop there and
 * nulls the singletons of five systems. It then writes an entrance list, a version, an empty
 * resource list and an announcement. Steps are checked through the client log posts that the
 * servers collect in ClientLogs, read back by detail type. RunUntil spins real-time frames for up
 * to 20 s.
 */
using System;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using LitJson;
using UnityEngine;
using Xunit;

public class StartupConfigTests : IDisposable
{
    /// <summary>
    /// A fresh folder per test instance, so device data never carries over between tests.
    /// </summary>
    string m_folder = Path.Combine(Path.GetTempPath(), "cfg_" + Guid.NewGuid().ToString("N"));
    Servers.ServerHost m_servers;

    public StartupConfigTests()
    {
        EngineLoop.Reset(Path.Combine(m_folder, "device"));
        // Builds Singleton<T> for each of the five types and nulls its m_instance; singletons of
        // other types are kept.
        foreach (Type t in new[] { typeof(GameInit), typeof(SYSServerSystem), typeof(GameCfgManager), typeof(ScriptMgr), typeof(SdkInterface) })
        {
            typeof(Singleton<>).MakeGenericType(t).GetField("m_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }
        // default_server_id 7 and check_flag "1" are what the entrance-parsing test reads back.
        Write("entrance.json", "{\"CMMServer\":{\"State\":0},\"GameServer\":[{\"ID\":1,\"Name\":\"S1\",\"State\":1}],\"default_server_id\":7,\"check_flag\":\"1\"}");
        Write("cdn/V.txt", "1.0.100");
        Write("cdn/100/res.list", "");
        Write("announcement.txt", "news");
    }

    public void Dispose()
    {
        m_servers?.Dispose();
        // Turns logging back on, since the LAN check switches it.
        Debug.logger.logEnabled = true;
    }

    void Write(string name, string text)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(m_folder, name)));
        File.WriteAllText(Path.Combine(m_folder, name), text);
    }

    void StartServers()
    {
        // Uses the shipped settings unchanged, so the ports asserted below are the settings' own.
        m_servers = new Servers.ServerHost(Path.Combine(AppContext.BaseDirectory, "Resources", "Settings.txt"), m_folder);
        m_servers.Start();
    }

    /// <summary>
    /// The limit is 20 s of wall time, not game time; done is checked once more after the loop.
    /// </summary>
    static bool RunUntil(Func<bool> done)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!done() && watch.Elapsed.TotalSeconds < 20)
        {
            EngineLoop.Frame();
            Thread.Sleep(2);
        }
        return done();
    }

    static GameInit Init { get { return Singleton<GameInit>.Instance(); } }

    string[] Logs(EClientDetailLogType detail)
    {
        // Locked while reading, as the server threads add posts to the same list.
        lock (m_servers.ClientLogs)
        {
            // Each post is JSON whose "content" starts with the numeric detail type and "|", so
            // the logs of one step are picked by that prefix.
            return m_servers.ClientLogs.Select(b => (string)JsonMapper.ToObject(b)["content"]).Where(c => c.StartsWith((int)detail + "|")).ToArray();
        }
    }

    [Fact]
    public void StartUp_ReachesInitFinish_LoggingEachStep()
    {
        StartServers();
        // Adding the Game component is what starts init.
        new GameObject("Game").AddComponent<Game>();
        // Every EClientDetailLogType of Init's steps (InitSdk .. InitSystem) but ExtractAssets.
        EClientDetailLogType[] steps = new[] { 1, 2, 3, 4, 5, 6, 7, 9 }.Cast<EClientDetailLogType>().ToArray();
        Assert.True(RunUntil(() => steps.All(s => Logs(s).Length > 0)));
        Assert.Equal(CLIENT_INIT_STATE.CIS_Init_Finish, Init.State);
        Assert.Equal("news", Singleton<SYSServerSystem>.Instance().AnnouncementContent);
        // The first log of each step must match digits, "1", an empty field and a number with two
        // decimals.
        Assert.All(steps, s => Assert.Matches(@"^\d+\|1\|\|\d+\.\d\d$", Logs(s)[0]));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void EntranceFailure_WaitsUntilCleared_AndInitAgainStopsTheOldRun(bool initAgain)
    {
        new GameObject("Game").AddComponent<Game>();
        // No servers are running yet, so the entrance step fails first.
        Assert.True(RunUntil(() => Init.ErrorState == CLIENT_INIT_ERROR_STATE.FailedToAccessEntrance));
        StartServers();
        // Servers are up before the error is cleared, so the next entrance request succeeds.
        Init.ErrorState = CLIENT_INIT_ERROR_STATE.None;
        if (initAgain)
        {
            Game.Instance().UpdateServerInfoAgain();
        }
        Assert.True(RunUntil(() => Logs(EClientDetailLogType.InitSystem).Length > 0));
        Assert.Equal(CLIENT_INIT_STATE.CIS_Init_Finish, Init.State);
        // One CheckVersion log in both cases shows that only one run went through the version
        // check.
        Assert.Single(Logs(EClientDetailLogType.CheckVersion));
    }

    [Fact]
    public void ServerList_FromEntrance_FillsServersConnectionCdnAndUrls()
    {
        StartServers();
        GameCfgManager cfg = Singleton<GameCfgManager>.Instance();
        HttpRequest request = new HttpRequest(cfg.EntranceUrl, HttpRequest.RequestMethod.POST, "{}");
        // Steps the Send enumerator until it ends, sleeping so the server can answer.
        for (var send = request.Send(); send.MoveNext(); Thread.Sleep(2))
        {
        }
        SYSServerSystem servers = Singleton<SYSServerSystem>.Instance();
        // One parse fills both the server system and the config singleton.
        Assert.True(servers.ParseServerInfo(request.Text));
        Assert.Equal("S1", servers.GetServerNameByID(1));
        Assert.Equal(18607, servers.GetConnectionInfo().port);
        Assert.Equal("100", Init.SvnVersion);
        Assert.StartsWith("http://127.0.0.1:18602/", cfg.ResourceRootUrl);
        Assert.EndsWith(":18604/login", cfg.LoginUrl);
        Assert.EndsWith(":18606/cmm_state", cfg.getUrl("cmm_state_url"));
        Assert.Equal(7, servers.DefaultServerId);
        Assert.True(cfg.CheckFlag);
        // Text that is not JSON gives false.
        Assert.False(servers.ParseServerInfo("not json"));
    }

    static string List(int gateState, string extra)
    {
        // Server 1 has state 1 and server 2 state 0, the URLs are empty, and extra is put in just
        // before the closing brace.
        return "{\"CMMServer\":{\"IP\":\"127.0.0.1\",\"Port\":1,\"State\":" + gateState + "},\"GameServer\":[{\"ID\":1,\"Name\":\"a\",\"State\":1},{\"ID\":2,\"Name\":\"b\",\"State\":0}],"
            + "\"res_url_list\":[\"http://127.0.0.1/cdn/5/\"],\"announcement_url\":\"\",\"upload_url\":\"\",\"space_url\":\"\",\"login_url\":\"\",\"stat_url\":\"\",\"run_mode\":\"\"" + extra + "}";
    }

    [Theory]
    [InlineData("", false)]
    [InlineData(",\"minor_force_update\":0", false)]
    [InlineData(",\"minor_force_update\":1", true)]
    public void MinorForceUpdate_IsForcedByANonzeroValue(string extra, bool forced)
    {
        // A new SYSServerSystem, not the singleton, but the flag lands in the GameCfgManager
        // singleton.
        Assert.True(new SYSServerSystem().ParseServerInfo(List(0, extra)));
        Assert.Equal(forced, Singleton<GameCfgManager>.Instance().MinorForceVersionUpdate);
    }

    [Theory]
    [InlineData(0, new[] { 1, 0 })]
    [InlineData(2, new[] { 2, 2 })]
    public void GatewayMaintenance_MarksEveryServer(int gateState, int[] states)
    {
        SYSServerSystem servers = new SYSServerSystem();
        Assert.True(servers.ParseServerInfo(List(gateState, "")));
        // Gateway state 0 keeps the servers' own states 1 and 0, while state 2 gives both servers
        // 2.
        Assert.Equal(states, servers.GetRealServerList().Select(s => s.state).ToArray());
    }

    [Theory]
    [InlineData("PAPA2_DEBUG_MODE", true)]
    [InlineData("OTHER", false)]
    public void LanCheck_DebugTokenStartsLogging_AnyOtherStopsIt(string token, bool lan)
    {
        Write("lan_token.txt", token);
        StartServers();
        // Logging starts at the opposite value, so the wait only ends when the check has switched
        // it.
        Debug.logger.logEnabled = !lan;
        new GameObject("Game").AddComponent<Game>();
        Assert.True(RunUntil(() => Debug.logger.logEnabled == lan));
        Assert.Equal(lan, Singleton<SYSServerSystem>.Instance().BeConnectLan);
    }

    [Fact]
    public void FailingBootScript_SetsFailedToAnalyzeLua()
    {
        // A boot script that raises a Lua error, written under the UAB root before the game
        // starts.
        string script = Path.Combine(HotBytesUpdater.UAB_ROOT_PATH, "Lua", "bootstrap_game.lua.txt");
        Directory.CreateDirectory(Path.GetDirectoryName(script));
        File.WriteAllText(script, "error('boom')");
        StartServers();
        new GameObject("Game").AddComponent<Game>();
        Assert.True(RunUntil(() => Init.ErrorState != CLIENT_INIT_ERROR_STATE.None));
        // Deleted before the asserts, so a failing assert still leaves no broken script for later
        // tests.
        File.Delete(script);
        Assert.Equal(CLIENT_INIT_ERROR_STATE.FailedToAnalyzeLua, Init.ErrorState);
        Assert.Equal(1, Init.AnalyzeError);
    }
}
