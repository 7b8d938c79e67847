/*
 * Drives the login view through the engine's frame loop against locally hosted servers. It checks
 * splash timing, progress bar easing, error and download boxes, login locking, server picking,
 * channel login, Escape handling and gateway polling. The constructor wipes the temp folder,
 * resets the engine loop and nulls each Singleton<> instance in the game assembly. It also clears
 * all message listeners, writes a settings copy with moved ports plus the entrance, version and
 * announcement files, and loads the start scene. Tests either start the servers through Started,
 * or leave them off and freeze init with InitStopped. Run advances game time in 1/30 s frames,
 * Wait spins zero-length frames, and both sleep so the server threads can answer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

// The start scene and prefabs come from the player, which joins them as Unity would.
public class LoginViewTests : IDisposable
{
    const string ENTRANCE = "{\"CMMServer\":{\"State\":@C},\"GameServer\":[{\"ID\":1,\"Name\":\"S1\",\"State\":@S},{\"ID\":2,\"Name\":\"S2\",\"State\":1}],\"default_server_id\":1}";
    /// <summary>
    /// One fixed path for every test of this class, deleted and rebuilt by each constructor.
    /// </summary>
    static string m_folder = Path.Combine(Path.GetTempPath(), "login_view_tests");
    /// <summary>
    /// Null until StartServers runs, so Dispose must allow tests that never start them.
    /// </summary>
    Servers.ServerHost m_servers;
    /// <summary>
    /// Settings copy under HotBytesUpdater.UAB_ROOT_PATH, deleted again in Dispose.
    /// </summary>
    string m_settings;

    public LoginViewTests()
    {
        // Drops the previous test's device data and served files before anything is written.
        if (Directory.Exists(m_folder))
        {
            Directory.Delete(m_folder, true);
        }
        // The device folder lies inside m_folder, so the reset comes after the delete.
        EngineLoop.Reset(Path.Combine(m_folder, "device"));
        foreach (Type t in typeof(Game).Assembly.GetTypes())
        {
            // Only types whose direct base is Singleton<T> match; a type deriving through another
            // class is left alone.
            if (t.BaseType != null && t.BaseType.IsGenericType && t.BaseType.GetGenericTypeDefinition() == typeof(Singleton<>))
            {
                // Nulls the static m_instance of that closed Singleton<T>, dropping the state
                // earlier tests left in it.
                t.BaseType.GetField("m_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            }
        }
        ((IDictionary)typeof(MessageHelper).GetField("m_listeners", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        ChannelSdk.Logout();
        // Invariant culture keeps formatted sizes such as "1,024.0K" in the download box the same
        // on every machine.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Debug.logger.logEnabled = false;
        // Ports of their own (the updated settings file wins), away from the other start-up tests' servers.
        m_settings = Path.Combine(HotBytesUpdater.UAB_ROOT_PATH, "Settings.txt");
        Directory.CreateDirectory(HotBytesUpdater.UAB_ROOT_PATH);
        // Plain substring replace, so a port written as ":18602" also becomes ":18702", and both
        // the ":" and "=" forms move.
        File.WriteAllText(m_settings, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources/Settings.txt")).Replace(":1860", ":1870").Replace("=1860", "=1870"));
        // Default list: CMM state 0 and S1 open with state 1.
        Entrance(0, 1);
        // Served version text, an empty resource list and the announcement that Start_ later reads
        // back as "news".
        Write("cdn/V.txt", "1.0.100");
        Write("cdn/100/res.list", "");
        Write("announcement.txt", "news");
        // The scene is registered before it can be loaded by its name.
        StartScene.Register();
        Application.LoadLevel(StartScene.NAME);
    }

    public void Dispose()
    {
        m_servers?.Dispose();
        File.Delete(m_settings);
        Debug.logger.logEnabled = true;
    }

    /// <summary>
    /// Creates the parent folders first, since names like "cdn/100/res.list" carry subfolders.
    /// </summary>
    void Write(string name, string text)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(m_folder, name)));
        File.WriteAllText(Path.Combine(m_folder, name), text);
    }

    /// <summary>
    /// Also called mid-test (CmmPolling) to change what the running servers hand out.
    /// </summary>
    void Entrance(int cmm, int s1) => Write("entrance.json", ENTRANCE.Replace("@C", cmm.ToString()).Replace("@S", s1.ToString()));

    void StartServers()
    {
        // The host gets the port-moved settings copy and the folder of written files.
        m_servers = new Servers.ServerHost(m_settings, m_folder);
        m_servers.Start();
    }

    // Frames of 1/30 s, with real time for the servers to answer, until done or the game seconds pass.
    static bool Run(float seconds, Func<bool> done = null)
    {
        // done is checked before each frame, so a condition already true runs no frames; Run(2)
        // gives about 60 frames, and without done the result is always true.
        for (float t = 0; t < seconds && (done == null || !done()); t += 1f / 30)
        {
            EngineLoop.Frame();
            // Real sleep gives the server threads time to answer between frames.
            Thread.Sleep(3);
        }
        return done == null || done();
    }

    // Frames that take no game time, until the servers answered.
    static void Wait(Func<bool> done)
    {
        // At most 3000 frames of at least 3 ms sleep, roughly nine seconds, before the assert
        // fails.
        for (int i = 0; i < 3000 && !done(); i++)
        {
            // Zero game time per frame, so timers counted in game seconds, such as the splash, do
            // not move while waiting.
            EngineLoop.Frame(0);
            Thread.Sleep(3);
        }
        Assert.True(done());
    }

    /// <summary>
    /// A path with an underscore is taken as a full scene path ("UI_Announcement/Content"), and any
    /// other path is looked up under the init prefab, e.g. "MsgBox/Text" becomes
    /// "UI_GameInit_Prefab/MsgBox/Text".
    /// </summary>
    static GameObject Find(string path) => GameObject.Find(path.Contains("_") ? path : "UI_GameInit_Prefab/" + path);

    static string Text(string path) => Find(path).GetComponent<UILabel>().text;

    /// <summary>
    /// Sends NGUI's OnClick message to the object, as a tap on it would.
    /// </summary>
    static void Click(string path) => UICamera.Send(Find(path), "OnClick");

    /// <summary>
    /// Indexing the array throws when no login view exists yet, so callers must wait for it.
    /// </summary>
    static UILoginViewNew View => UnityEngine.Object.FindObjectsOfType<UILoginViewNew>()[0];

    /// <summary>
    /// Expected texts come from the view's own string table, so asserts do not depend on the
    /// language.
    /// </summary>
    static string Str(string key) => View.GetLocalString(key);

    static GameInit Init => Singleton<GameInit>.Instance();

    /// <summary>
    /// Sets the private _downloadDesc to one item of `bytes` total with `done` downloaded, e.g.
    /// Desc(10240, 2048) means 2048 of 10240 bytes.
    /// </summary>
    static void Desc(long bytes, long done) => typeof(GameInit).GetField("_downloadDesc", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Init, new DownloadDesc { TotalDownloadableCount = 1, TotalDownloadableSize = bytes, CurrentDownloadSize = done });

    /// <summary>
    /// The null check comes first, so asking while no box exists gives false instead of throwing.
    /// </summary>
    static bool Box(string text) => Find("MsgBox") != null && Text("MsgBox/Text") == text;

    // The bar gone and the control shown: the view finished init.
    static bool Finished(string control) => Find(control) != null && Find("Loading") == null;

    // Through start-up to the login controls, closing the first-launch windows.
    void Started()
    {
        // Servers come up before the first frame, so the real entrance and version checks succeed.
        StartServers();
        Assert.True(Run(30, () => Finished("LoginRoot/BtnLogin")));
        // The first-launch windows are closed by deactivating them, and the agreement window is
        // looked up only after a 0.1 s run.
        Find("UI_Announcement").SetActive(false);
        Run(0.1f);
        Find("UI_UserAgreements").SetActive(false);
    }

    // No servers: the first entrance failure, then this init run is stopped, before the view shows.
    void InitStopped()
    {
        // No servers run here, so the first entrance request fails.
        Wait(() => Init.ErrorState != CLIENT_INIT_ERROR_STATE.None);
        // The count is raised before the error is cleared, which stops the current run so it
        // cannot retry and move the state.
        Init.IncreaseInitCount();
        Init.ErrorState = CLIENT_INIT_ERROR_STATE.None;
        // Four seconds bring the view up with the bar at its first value, leaving State,
        // ErrorState and the download flag for the test to set by hand.
        Run(4);
    }

    [Fact]
    public void Start_SplashLoginScreenAndControls()
    {
        // A saved choice of server 2 must win over the list's default id 1 on the server button.
        Singleton<ConfigSystem>.Instance().SetInt(ConfigSystem.ConfigType.Account_GameServerID, 2);
        ((Dictionary<string, Dictionary<string, string>>)typeof(GameCfgManager).GetField("m_settings", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Singleton<GameCfgManager>.Instance()))["login"]["hide_user_agreement"] = "1";
        StartServers();
        Run(1.9f);
        // At 1.9 s of game time the splash is still up and the init prefab not loaded.
        Assert.True(GameObject.Find("SplashRoot/Splash") != null && Find("UI_GameInit_Prefab") == null);
        Run(0.2f);
        // By 2.1 s the view exists; View would throw otherwise.
        UISlider bar = View.m_kSliderLoading;
        // Wait adds no game time, so the splash clock stays at 2.1 s.
        Wait(() => Singleton<SYSServerSystem>.Instance().AnnouncementContent != null);
        Run(1.8f);
        // Game time is 3.9 s here and 4.1 s at the next check, so the splash hides between the
        // two.
        Assert.False(Game.bHideSplash);
        Run(0.2f);
        Assert.True(Game.bHideSplash && GameObject.Find("SplashRoot/Splash") == null);
        float last = 0;
        Assert.True(Run(30, () =>
        {
            // Checked each frame until the login button shows: the bar never moves back.
            Assert.True(bar.value >= last);
            last = bar.value;
            return Finished("LoginRoot/BtnLogin");
        }));
        Assert.Equal(1f, bar.value);
        Assert.Equal("news", Text("UI_Announcement/Content"));
        Assert.Single(UnityEngine.Object.FindObjectsOfType<UIAnnouncement>());
        // The package label is its prefix plus the text of V.txt.
        Assert.Equal(Str("PackageVersion") + "1.0.100", Text("PkgVer"));
        Assert.Equal(Str("Revision") + "1-100", Text("Revision"));
        // S2 comes from the saved server id set at the start.
        Assert.Equal("S2", Text("LoginRoot/BtnServer/Label"));
        // hide_user_agreement "1" removes the agreement toggle, and no agreement window follows
        // the announcement.
        Assert.True(Find("BtnAnnouncement") != null && Find("Agreement") == null);
        Find("UI_Announcement").SetActive(false);
        Run(0.1f);
        Assert.Null(Find("UI_UserAgreements"));
    }

    [Theory]
    [InlineData(CLIENT_INIT_ERROR_STATE.FailedToDownloadRes, "GetServerInfoFail", "Retry")]
    [InlineData(CLIENT_INIT_ERROR_STATE.VersionOld, "VersionOld", "ConfirmUpgrade")]
    [InlineData(CLIENT_INIT_ERROR_STATE.MinorVersionOld, "VersionOld", "ConfirmUpgrade")]
    [InlineData(CLIENT_INIT_ERROR_STATE.VersionNew, "VersionNew", "Confirm")]
    [InlineData(CLIENT_INIT_ERROR_STATE.FailedToAnalyzeLua, "InitSystemFail", "Confirm")]
    [InlineData(CLIENT_INIT_ERROR_STATE.WriteDownloadFileFailed, "WriteDownloadFileFailed", "Confirm")]
    [InlineData(CLIENT_INIT_ERROR_STATE.LackOfSpace, "LackOfSpace", "Confirm")]
    public void ErrorBox_ShowsAndItsButtonAnswers(CLIENT_INIT_ERROR_STATE error, string text, string button)
    {
        // Waits for the real first error so the view is already handling one, then swaps in the
        // case under test.
        Wait(() => Init.ErrorState != CLIENT_INIT_ERROR_STATE.None);
        Init.ErrorState = error;
        GameCfgManager cfg = Singleton<GameCfgManager>.Instance();
        // A known upgrade URL, and a marker root URL whose change shows that Retry refreshed the
        // server info.
        cfg.InstallationUrl = "http://127.0.0.1/app";
        cfg.ResourceRootUrl = "old";
        int count = Init.GetCurInitCount();
        Run(2.5f);
        // Only GetServerInfoFail is formatted with the error's numeric value; every other text
        // gets 0.
        Assert.Equal(string.Format(Str(text), text == "GetServerInfoFail" ? (int)error : 0), Text("MsgBox/Text"));
        Assert.Equal(Str(button), Text("MsgBox/BtnConfirm/Label"));
        // The upgrade reward shows for VersionOld only, not for MinorVersionOld.
        Assert.Equal(error == CLIENT_INIT_ERROR_STATE.VersionOld, Find("MsgBox/UpgradeReward") != null);
        Click("MsgBox/BtnConfirm");
        bool retry = button == "Retry";
        // Quit follows only non-retry texts containing "Fail": InitSystemFail and
        // WriteDownloadFileFailed, not VersionNew, the two Version-old cases or LackOfSpace.
        Assert.Equal(!retry && text.Contains("Fail"), EngineLoop.QuitRequested);
        // The three Version texts open the installation URL, and no other case opens one.
        Assert.Equal(text.StartsWith("Version") ? "http://127.0.0.1/app" : null, EngineLoop.OpenedUrl);
        Assert.Equal(retry, cfg.ResourceRootUrl != "old");
        Assert.Equal(retry ? count + 1 : count, Init.GetCurInitCount());
        // Only Retry and LackOfSpace are checked for a cleared error and a closed box.
        if (retry || error == CLIENT_INIT_ERROR_STATE.LackOfSpace)
        {
            Assert.Equal(CLIENT_INIT_ERROR_STATE.None, Init.ErrorState);
            Assert.Null(Find("MsgBox"));
        }
    }

    [Theory]
    [InlineData(3145728, "3.0M")]
    [InlineData(1048576, "1,024.0K")]
    public void DownloadConfirm_ShowsSizeAndLetsDownloadGoOn(long bytes, string size)
    {
        // Init is frozen first, so no running init clears the confirm flag set below.
        InitStopped();
        // 3145728 bytes is exactly 3 × 1048576 and reads "3.0M", while 1048576 bytes reads
        // "1,024.0K", so exactly 1024 K stays in K.
        Desc(bytes, 0);
        Init.IsAskingToConfirmDownload = true;
        Run(0.1f);
        Assert.Equal(string.Format(Str("NeedUpdateUab"), size), Text("MsgBox/Text"));
        Click("MsgBox/BtnConfirm");
        Assert.False(Init.IsAskingToConfirmDownload);
        Assert.Null(Find("MsgBox"));
    }

    [Theory]
    [InlineData(CLIENT_INIT_STATE.CheckVersion, CLIENT_INIT_STATE.GetAnnouncement, 0.20f, "GetAnnouncement")]
    [InlineData(CLIENT_INIT_STATE.DownloadUab, null, 0.34f, "DownloadingUab")]
    [InlineData(CLIENT_INIT_STATE.InitSystem, null, 0.70f, "InitSystem")]
    public void ProgressBar_EasesToEachStateTargetAndHolds(CLIENT_INIT_STATE state, CLIENT_INIT_STATE? then, float target, string label)
    {
        // With init frozen, the bar is left at its starting 0.10.
        InitStopped();
        UISlider bar = Find("Loading").GetComponent<UISlider>();
        Assert.Equal(0.10f, bar.value, 4);
        // A download is set for every case, so DownloadUab has progress to report.
        Desc(10240, 2048);
        Init.State = state;
        var steps = new List<float>();
        // One frame at a time while the bar rises; the step times 3000 is points per second, e.g.
        // 25 points a second is 0.25/30 ≈ 0.00833 a frame, and 0.00833 × 3000 = 25.0.
        for (float last = bar.value; Run(1f / 30) && bar.value > last; last = bar.value)
        {
            steps.Add((float)Math.Round((bar.value - last) * 3000, 1));
        }
        // For CheckVersion the state then moves to GetAnnouncement, whose target and label the
        // asserts check; the other cases keep their state.
        Init.State = then ?? state;
        // Three more seconds show that the bar holds at the target.
        Run(3);
        Assert.Equal(target, bar.value, 4);
        Assert.StartsWith(Str(label), Text("InitInfo"));
        // 25 points a second, 10 within ten of the target and 5 within five.
        Assert.Equal(25f, steps[0]);
        Assert.Contains(10f, steps);
        Assert.Contains(5f, steps);
    }

    [Theory]
    [InlineData(false, 1, false, "NeedUserAgreement")]
    [InlineData(true, 2, false, "ServerMantainance")]
    [InlineData(true, 2, true, null)]
    public void Login_NeedsAgreementAndAnOpenServerUnlessOnLan(bool ticked, int state, bool lan, string box)
    {
        // S1 gets state 1 in the agreement case and 2 in the two maintenance cases.
        Entrance(0, state);
        Started();
        if (!ticked)
        {
            // The agreement starts ticked, so one click unticks it and greys every widget of the
            // login button.
            Click("Agreement/Toggle");
            Assert.All(Find("LoginRoot/BtnLogin").GetComponentsInChildren<UIWidget>(), w => Assert.True(w.Greyed));
        }
        // The LAN flag is set just before the click that reads it.
        Singleton<SYSServerSystem>.Instance().BeConnectLan = lan;
        Click("LoginRoot/BtnLogin");
        // Compares the box text, or null on both sides when no box opened.
        Assert.Equal(box == null ? null : Str(box), Find("MsgBox") == null ? null : Text("MsgBox/Text"));
        // The collider is disabled only when login goes ahead without a box.
        Assert.Equal(box == null, !Find("LoginRoot/BtnLogin").GetComponent<BoxCollider>().enabled);
        Run(0.1f);
        Assert.Equal(lan, Find("UI_Command_Prefab") != null);
    }

    [Fact]
    public void Login_LocksButtonTwoSecondsAndWaitsForTheGameServer()
    {
        Started();
        int notified = 0;
        // Each broadcast of this message is counted, and the count marks how far login has got.
        MessageHelper.AddListener(MessageName.MN_NOTIFY_UPDATE_UAB, () => notified++);
        Singleton<SdkInterface>.Instance().ShowLoginView();
        Click("LoginRoot/BtnLogin");
        BoxCollider lockable = Find("LoginRoot/BtnLogin").GetComponent<BoxCollider>();
        Assert.False(lockable.enabled);
        // Wait adds no game time, so the two runs after it time the lock from the click: still
        // locked at 1.9 s, free by 2.1 s.
        Wait(() => notified > 0);
        Run(1.9f);
        Assert.False(lockable.enabled);
        Run(0.2f);
        Assert.True(lockable.enabled);
        Run(4);
        // Four more seconds bring no box and no spinner.
        Assert.Null(Find("MsgBox"));
        Assert.Null(Find("FxCircle"));
        // A server the login server does not know: no answer comes from the game server.
        Singleton<SYSServerSystem>.Instance().SelectServerID = 99;
        Click("LoginRoot/BtnLogin");
        // The spinner shows within half a second and is gone after 5.5 s, replaced by the
        // ConnectServerFail box.
        Run(0.5f);
        Assert.NotNull(Find("FxCircle"));
        Run(5);
        Assert.Null(Find("FxCircle"));
        Assert.True(Box(Str("ConnectServerFail")));
        // Of the login failures only 7 has its box.
        Click("MsgBox/BtnConfirm");
        // The previous box is closed first, so a box here could only come from code 3.
        MessageHelper.Broadcast(MessageName.MN_NOTIFY_LOGIN_FAIL, 3);
        Assert.Null(Find("MsgBox"));
        MessageHelper.Broadcast(MessageName.MN_NOTIFY_LOGIN_FAIL, 7);
        Assert.True(Box(Str("LoginFailManyAccount")));
    }

    [Fact]
    public void ServerList_OpensAndAPickUpdatesTheServerLabel()
    {
        Started();
        Click("LoginRoot/BtnServer");
        // The list shows S2 under its Server2 entry.
        Assert.Equal("S2", Text("UI_Select_Server/Grid/Server2/Label"));
        Click("UI_Select_Server/Grid/Server2");
        Assert.Null(Find("UI_Select_Server"));
        Assert.Equal("S2", Text("LoginRoot/BtnServer/Label"));
        // Picking an entry both closes the list and stores the id.
        Assert.Equal(2, Singleton<SYSServerSystem>.Instance().SelectServerID);
        Click("LoginRoot/BtnServer");
        // The list opens again after a pick.
        Assert.NotNull(Find("UI_Select_Server"));
    }

    [Theory]
    [InlineData("YingyongbaoRoot/BtnQQ")]
    [InlineData("YingyongbaoRoot/BtnWeChat")]
    public void ChannelLogin_ShowsLoginAndLogOffHidesIt(string button)
    {
        StartServers();
        Run(1);
        // The channel type is set after one second, before the view finishes, so the view comes up
        // with the logoff button.
        Singleton<SdkInterface>.Instance().Data.ChannelType = DebugType.LogSdkExtension.SdkSource.FL_Yingyongbao;
        Assert.True(Run(30, () => Finished("BtnLogoff")));
        // Escape leaves the login controls and brings back the channel buttons.
        EngineLoop.KeyUp(KeyCode.Escape);
        Run(0.1f);
        Assert.True(Find("YingyongbaoRoot") != null && Find("LoginRoot") == null);
        Click(button);
        Run(0.1f);
        Assert.True(Find("YingyongbaoRoot") == null && Find("LoginRoot") != null);
        // Entering through a channel button brings up the agreement window.
        Assert.NotNull(Find("UI_UserAgreements"));
        Click("BtnLogoff");
        Run(0.1f);
        Assert.True(Find("YingyongbaoRoot") != null && Find("LoginRoot") == null);
    }

    [Fact]
    public void Escape_ClosesAnnouncementThenServerListThenAgreementThenQuits()
    {
        Started();
        Click("BtnAnnouncement");
        Click("LoginRoot/BtnServer");
        Click("Agreement/BtnAgreement");
        // Windows close one per Escape in the order they were opened: announcement, server list,
        // agreement.
        foreach (string window in new[] { "UI_Announcement", "UI_Select_Server", "UI_UserAgreements" })
        {
            Assert.NotNull(Find(window));
            EngineLoop.KeyUp(KeyCode.Escape);
            Run(0.1f);
            Assert.Null(Find(window));
        }
        Assert.False(EngineLoop.QuitRequested);
        EngineLoop.KeyUp(KeyCode.Escape);
        Run(0.1f);
        // With no window left, the fourth Escape asks to quit.
        Assert.True(EngineLoop.QuitRequested);
    }

    [Fact]
    public void CmmPolling_OpenGatewayShowsCmmOpenWhoseConfirmReloadsTheStart()
    {
        // The gateway starts with state 2, which brings no box over ten seconds of polling.
        Entrance(2, 1);
        Started();
        Run(10);
        Assert.Null(Find("MsgBox"));
        Entrance(0, 1);
        // After the file is changed to state 0, the CmmOpen box shows within 11 s.
        Assert.True(Run(11, () => Box(Str("CmmOpen"))));
        Game old = Game.Instance();
        Click("MsgBox/BtnConfirm");
        Run(0.1f);
        // Unity's overloaded == makes the destroyed old Game compare equal to null, while a new
        // Game exists.
        Assert.True(old == null && Game.Instance() != null);
        // Back at the splash with no init prefab, as at a fresh start.
        Assert.NotNull(GameObject.Find("SplashRoot/Splash"));
        Assert.Null(Find("UI_GameInit_Prefab"));
    }
}
