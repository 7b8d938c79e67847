/*
 * Drives the battle's Lua exports end to end. Start resets the engine loop, adds a Game, boots the
 * script manager and, by default, loads the battle level and runs Setup to place three warriors.
 * Lua writes a code string to one fixed script file and loads it through ScriptMgr, returning
 * whatever the chunk returns. Frames advances whole engine frames; the timings asserted here treat
 * each as 1/30 s. Start must come before any Lua call or Bf use, since both reach the world
 * through the Game and ScriptMgr singletons.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using Battle;
using UnityEngine;
using Xunit;

// The battle's Lua exports, called from Lua scripts on the battle scene that Game.LoadScene builds.
public class BattleTests
{
    // Warriors 1 (archers of 10) and 3 (cavalry under 1) of the player's side, 2 (spears) facing them.
    const string Setup = @"
        InitBattle(false, 1, 2, false, 0, 100, 1, 0)
        AddWarrior(1, 0, 0, 0, 100, 100, 10, 1, 0, true, 3, true, 'Gong', 1.5)
        AddWarrior(2, 1, 20, 0, 100, 100, 10, 0, 0, true, 0, false, 'Qiang', 1.5)
        AddWarrior(3, 0, 0, 10, 100, 100, 10, 2, 1, false, 0, false, 'Qi', 1.5)";

    static void Start(bool battle = true)
    {
        // Resetting the engine loop first gives every test a fresh world rooted in one temp
        // folder.
        EngineLoop.Reset(Path.Combine(Path.GetTempPath(), "client-tests"));
        // The Game component is added disabled, so Unity runs none of its frame callbacks; the
        // tests use only Game.Instance(), its scene loading and its battlefield.
        new GameObject("Game").AddComponent<Game>().enabled = false;
        // This boot must happen before Lua, which loads its scripts through this same ScriptMgr
        // instance.
        Singleton<ScriptMgr>.Instance().Init("bootstrap_game");
        if (battle)
        {
            // Loading the battle level creates the Battlefield that Bf returns; with battle false
            // it stays null, which the last test relies on.
            Game.Instance().LoadScene(ELevel.LVL_Battle, true);
            Lua(Setup);
        }
    }

    static Battlefield Bf
    {
        // Fetched on each access rather than cached, so after a release or a scene change it
        // reflects the current battlefield.
        get { return Game.Instance().GetBattlefield(); }
    }

    static object[] Lua(string code)
    {
        // The loader gets the bare name battle_test, so the file must sit in the Lua folder under
        // the hot-update root with the .lua.txt suffix; each call overwrites it.
        string path = Path.Combine(HotBytesUpdater.UAB_ROOT_PATH, "Lua", "battle_test.lua.txt");
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, code);
        // Lua numbers come back as double or long depending on the export, so assertions write 4.0
        // for positions and -1L for the winner.
        return Singleton<ScriptMgr>.Instance().LoadLuaScript("battle_test");
    }

    static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            EngineLoop.Frame();
        }
    }

    static Warrior War(int id)
    {
        // Ids are AddWarrior's first argument; the lookup gives null once the battle's resources
        // are released.
        return Bf.GetWarriors().GetWarriorByGlobalID(id);
    }

    static bool Plays(Warrior war, string state)
    {
        return war.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName(state);
    }

    [Fact]
    public void SettingUpFillsTheBattlefieldAndClearEmptiesIt()
    {
        Start();
        // Right after Setup the warriors do not report as initialized; it reads true only after
        // the frame and the calls below.
        Assert.Equal(false, Lua("return IsWarriorInitialized()")[0]);
        Frames(1);
        // Fields are kept in argument order: the militype row is keyed by its name, so its index 9
        // is the 3 after 'hit', while the formation row keeps all six arguments, so index 5 is
        // 'b'. UseConfig(7) applies camera config 7: its first three numbers become the camera
        // position, and the last two give the camera's field of view (35) and the stored fov (45).
        Lua(@"AddCSVMilitypeConfig('Gong', 'atk', 'dg', 2, 0.5, 1, true, false, 'pos', 'hit', 3, true)
            AddFormation(1, 2, 3, 4, 'a', 'b')
            BeginFight(2)
            OnBattleStarted()
            InitCameraConfig(7, 1,2,3, 10,20,30, 4,5,6, 0,0,0, 7,8,9, 0,0,0, 1,1,1, 0,0,0, 0,90,0, 50,60,30,40, 2, 15,5, 3,4, 1, 35, 45)
            GetBattleCameraCtrl():UseConfig(7)");
        Assert.Equal(true, Lua("return IsWarriorInitialized()")[0]);
        Assert.Equal(3, BattleFormationManager.s_militypes["Gong"][9]);
        Assert.Equal("b", Bf.m_formations[0][5]);
        Assert.Equal(2, Bf.GetWarriors().m_iFightType);
        Assert.True(Bf.m_bStarted);
        BfCameraController cam = Bf.GetCameraCtrl();
        Assert.Equal(new Vector3(1, 2, 3), cam.transform.position);
        Assert.Equal(35f, cam.GetComponent<Camera>().fieldOfView);
        Assert.Equal(45f, cam.m_config.fov);

        // ClearBattleInfo destroys the warrior objects, so nothing named 'Gong' is left, and the
        // initialized flag goes back to false.
        Lua("ClearBattleInfo()");
        Assert.Null(GameObject.Find("Gong"));
        Assert.Equal(false, Lua("return IsWarriorInitialized()")[0]);
    }

    [Fact]
    public void OrdersMoveFightAndShoot()
    {
        Start();
        // Batched calls read fixed strides: SetWarriorsAction takes (id, action) pairs,
        // SetWarriorsGoTo (id, x, z, speed) groups. Later orders win: SetTuJi(3, 2) after
        // SetHand2HandTarget(3, 1) leaves warrior 3 aimed at 2, and the shot, TuJi and YingJi
        // calls replace the actions set first.
        Lua(@"SetWarriorsAction(1, 2, 2, 0)
            SetWarriorsGoTo(3, 6, 10, 3)
            SetShotTargets(1, 2)
            SetHand2HandTarget(3, 1) SetTuJi(3, 2)
            SetHand2HandTargets(2, 3) SetYingJi(2)
            SetWarriorsHP(2, 40, 100)
            BattleFocusWarriors(true, 1, 3)
            SetZhanfa(1, true, 5, 'fire', 2)
            SetCastingSkillInfo(1, true, 1.5)
            SetAssaultInfo(3, 2, 1, 0.5)
            SetBackInfo(2, 1, 2, 3)
            SetWarriorFadeType(2, 1)");
        Assert.True(Plays(War(1), "GA_SHOOT") && Plays(War(2), "GA_YINGJI") && Plays(War(3), "GA_TUJI"));
        Assert.Same(War(2), War(3).m_target);
        Assert.Same(War(3), War(2).m_target);
        // BattleFocusWarriors marks the ids listed after its flag; warrior 2 is not among them.
        Assert.True(War(3).m_bFocus && !War(2).m_bFocus);
        // These arrays hold the arguments after the warrior id, so index 2 is 'fire' and 0.5
        // respectively.
        Assert.Equal("fire", War(1).m_zhanfa[2]);
        Assert.Equal(0.5f, War(3).m_assaultInfo[2]);

        // Ten soldiers at full strength shoot ten arrows from 1.5 up, landing 20 away after 1 s.
        Geometries.ArrowManager arrows = Bf.GetArrowPoolScript();
        Assert.Equal(10, arrows.m_arrows.Count);
        Frames(15);
        // Fifteen frames is 0.5 s, so the first arrow is halfway, at x 10. An arc starting and
        // landing at height 1.5 one second apart starts rising at g/2, giving 1.5 + 4.9·0.5 −
        // 4.9·0.25 = 2.725, the same as 1.5 + 0.5·9.8·0.25. Unity's Vector3 == tolerates the float
        // rounding.
        Assert.True(new Vector3(10, 1.5f + 0.5f * 9.8f * 0.25f, 0) == arrows.m_arrows[0].m_pos);
        // Walking 3 a second from (0, 10) reaches (6, 10) in 2 s.
        Frames(17);
        // At 32 frames, about 1.07 s, the arrows have landed and left the list.
        Assert.Empty(arrows.m_arrows);
        // Warrior 3 has walked 3 · 32/30 = 3.2 by now.
        Assert.Equal(3.2f, War(3).GetPos().x, 3);
        Frames(40);
        // At 72 frames (2.4 s) the 2 s walk has ended exactly on its target.
        Assert.Equal(new Vector3(6, 0, 10), War(3).GetPos());

        // With the unit state machine off, the new go-to order leaves warrior 3 where it stood.
        Lua("SetUnitFSMEnabled(false) SetWarriorGoTo(3, 0, 10, 3)");
        Frames(10);
        Assert.Equal(new Vector3(6, 0, 10), War(3).GetPos());
    }

    [Fact]
    public void ReadingGivesPositionsCommanderCameraAndWinner()
    {
        Start();
        // GetWarriorPos returns only x and z, as doubles, from what SetWarriorPos set.
        Assert.Equal(new object[] { 4.0, 5.0 }, Lua("SetWarriorPos(3, 4, 5, 0, 90) return GetWarriorPos(3)"));
        // The result is a flat run of x, z pairs: warrior 1's (0, 0), then warrior 3's (4, 5);
        // warrior 2 at x 20 is not included with these arguments.
        Assert.Equal(new object[] { 0.0, 0.0, 4.0, 5.0 }, Lua("return GetAllWarriorPos(true, 1, -10)"));
        Assert.Same(War(1), Lua("return GetWarriorCommander(3)")[0]);
        Assert.Same(Bf.GetCameraCtrl(), Lua("return GetBattleCameraCtrl()")[0]);
        Assert.Equal(false, Lua("return HasLogout()")[0]);
        // -1 means no winner while both sides stand.
        Assert.Equal(-1L, Lua("return GetBattleWinner()")[0]);
        // Warrior 2 is the only warrior Setup puts on side 1, so its 0 HP makes the attacking side
        // win and starts its death animation.
        Lua("SetWarriorsHP(2, 0, 100)");
        Assert.Equal((long)ESIDE.ES_ATTACK, Lua("return GetBattleWinner()")[0]);
        Assert.True(Plays(War(2), "GA_DIE"));
    }

    [Fact]
    public void PauseHoldsWarriorsAndArrowsTillResume()
    {
        Start();
        // A walking warrior and a flying arrow give the pause two kinds of motion to hold.
        Lua("SetWarriorGoTo(3, 30, 10, 3) SetShotTarget(1, 2)");
        Frames(3);
        Lua("BattlePause() OnFrameEnd()");
        Vector3 warPos = War(3).GetPos();
        Vector3 arrowPos = Bf.GetArrowPoolScript().m_arrows[0].m_pos;
        Frames(10);
        Assert.Equal(warPos, War(3).GetPos());
        Assert.Equal(arrowPos, Bf.GetArrowPoolScript().m_arrows[0].m_pos);
        // Pausing also switches the warrior's animator off.
        Assert.False(War(3).GetComponent<Animator>().enabled);
        Lua("BattleResume()");
        // One frame after BattleResume is enough to move both again.
        EngineLoop.Frame();
        Assert.True(War(3).GetPos().x > warPos.x);
        Assert.True(Bf.GetArrowPoolScript().m_arrows[0].m_pos.x > arrowPos.x);
        Assert.Equal(1, Bf.m_iFrame);
    }

    [Fact]
    public void EffectsAndSoundsGoOnWarriors()
    {
        Start();
        // Resources are registered as factories by load path; only FxHit's prefab carries a Delay
        // component.
        EngineLoop.RegisterResource("FxHit", () => new GameObject("Hit").AddComponent<Delay>().gameObject);
        EngineLoop.RegisterResource("FxDust", () => new GameObject("Dust"));
        EngineLoop.RegisterResource("Audio/Charge", () => new AudioClip());
        object[] delays = Lua(@"BattlePreloadFx('FxDust')
            local d1 = AddWarriorFx(2, 'FxHit', true, 0, false)
            local d2 = AddCWFx('FxDust', 1, false, 7, 8)
            SetWarriorsActionAudio(1, 'Audio/Charge', 2, 'Audio/Charge')
            SetAllWarriorActionAudioVolume(0.5)
            SetColorAnim(true, luanet.import_type('UnityEngine.Color')(1, 0, 0, 1))
            SetArrowUVs(3, 0, 0, 1, 0, 0, 1, 1, 1)
            SetArrowTex('row1', 'Tex/Arrow', 4)
            return d1, d2");
        // The two effect calls return 1 for FxHit and 0 for FxDust to Lua.
        Assert.Equal(new object[] { 1.0, 0.0 }, delays);
        Assert.NotNull(War(2).transform.Find("FxHit"));
        // AddCWFx takes its last two arguments as world x and z.
        Assert.Equal(new Vector3(7, 0, 8), GameObject.Find("FxDust").transform.position);
        // SetWarriorsActionAudio takes (id, clip) pairs; warrior 1's clip loops, at the volume
        // later set for all warriors.
        AudioSource audio = War(1).m_audio.GetComponent<AudioSource>();
        Assert.True(audio.isPlaying && audio.loop);
        Assert.Equal(0.5f, audio.volume);
        Assert.Equal(new Color(1, 0, 0, 1), Bf.m_colorAnim);
        // SetArrowUVs stores row 3 as four UV pairs, (0,0), (1,0), (0,1), (1,1); index 3 is the
        // last.
        Assert.Equal(new Vector2(1, 1), Geometries.ArrowManager.s_uvs[3][3]);
        Assert.Equal(4, Geometries.ArrowManager.s_textures["row1"].Value);

        // The ground effect lives 1 s; closing the sounds stops and hides them.
        Lua("RemoveWarriorFx(2, 'FxHit', true) CloseAllWarriorActionAudio()");
        // 31 frames is just over the 1 s the dust effect lives.
        Frames(31);
        Assert.Null(War(2).transform.Find("FxHit"));
        Assert.Null(GameObject.Find("FxDust"));
        Assert.False(audio.isPlaying || audio.gameObject.activeSelf);
    }

    [Fact]
    public void UiHelpersPlaceAndFillWhatLuaPasses()
    {
        Start();
        // An orthographic size of 1 makes the screen's half height one unit in UI space, which the
        // indicator check relies on.
        GameObject uiRoot = new GameObject("UIRoot");
        Camera uiCamera = uiRoot.AddComponent<Camera>();
        uiCamera.orthographic = true;
        uiCamera.orthographicSize = 1f;
        uiRoot.AddComponent<UICamera>();
        GameObject number = new GameObject("Number");
        number.SetActive(false);
        UILabel label = number.AddComponent<UILabel>();
        Animator numberAni = number.AddComponent<Animator>();
        UISprite bar = new GameObject("Bar").AddComponent<UISprite>();
        GameObject circle = new GameObject("Circle");
        circle.SetActive(false);
        GameObject indicator = new GameObject("Indicator");
        Animator indicatorAni = indicator.AddComponent<Animator>();
        EngineLoop.RegisterResource("FxSkill", () => new GameObject("Skill"));
        // The battle camera (fov 60) looks along +z from 10 behind and 1 left of warrior 1: it shows
        // the warrior 1 / (10 tan 30) of the half height right of the middle.
        Bf.GetCameraCtrl().transform.position = new Vector3(-1, 0, -10);

        // C# objects reach the exports through a Lua function called with CallLua; Lua itself only
        // runs code text.
        Lua(@"function ui(number, ani, label, bar, circle, indicator)
                SetBattleNumbers(number, 2, ani, 'Pop', label, '-120', 1, 0, 0)
                SetBattleHPBars(bar, 0.25)
                SetGroupPosition(circle, 1, 2, 3)
                SetGroupUIPosition(bar.gameObject, 4, 5)
                BindCircleToWarrior(2, circle)
                ShowSkillIndicator(1, indicator, 'FxSkill', 2, 'Show')
            end");
        Singleton<ScriptMgr>.Instance().CallLua("ui", number, numberAni, label, bar, circle, indicator);

        Assert.True(number.activeSelf);
        // SetBattleNumbers turns its 2 into the local y, its string into the label text and its
        // last three numbers into the red label colour.
        Assert.Equal(new Vector3(0, 2, 0), number.transform.localPosition);
        Assert.Equal("-120", label.text);
        Assert.Equal(new Color(1, 0, 0, 1), label.color);
        Assert.Equal(0.25f, bar.fillAmount);
        Assert.Equal(new Vector3(4, 5, 0), bar.transform.localPosition);
        // BindCircleToWarrior runs after SetGroupPosition, so the circle ends parented to warrior
        // 2 at (20, 0, 0), not at (1, 2, 3).
        Assert.Same(War(2).transform, circle.transform.parent);
        Assert.Equal(new Vector3(20, 0, 0), circle.transform.position);
        // 1 / (10 · tan 30°) = 1 / 5.7735 ≈ 0.1732 of the half height, and the size-1 UI camera
        // makes that x 0.1732.
        Assert.True(new Vector3(0.1732051f, 0, 0) == indicator.transform.position);
        Assert.True(indicatorAni.GetCurrentAnimatorStateInfo(0).IsName("Show"));
        Assert.NotNull(War(1).transform.Find("FxSkill"));
    }

    [Fact]
    public void SendExceptionPostsToTheClientLogAndReleaseFreesTheBattle()
    {
        Start();
        // Binding to port 0 lets the system pick a free port; stopping the listener at once leaves
        // that port for HttpListener.
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        string url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
        free.Stop();
        using HttpListener server = new HttpListener();
        server.Prefixes.Add(url);
        server.Start();
        Singleton<GameCfgManager>.Instance().ClientLogUrl = url + "log";
        var received = server.GetContextAsync();

        Lua("SendException(5, 'unit_7_lost', 'stack_at_line_9') ReleaseResourceBeforeResultUI() ReleaseResourceAfterResultUI()");
        // Each round runs a frame and sleeps 10 ms, for at most 300 rounds, until the post
        // arrives.
        for (int i = 0; i < 300 && !received.IsCompleted; i++)
        {
            Frames(1);
            System.Threading.Thread.Sleep(10);
        }
        string body = new StreamReader(received.Result.Request.InputStream).ReadToEnd();
        // Closing the response answers the client's post.
        received.Result.Response.Close();
        Assert.Contains("unit_7_lost", body);
        Assert.Contains("stack_at_line_9", body);
        Assert.Null(War(1));

        // An empty Start scene lets LoadScene leave the battle level.
        EngineLoop.RegisterScene("Start", () => { });
        Game.Instance().LoadScene(ELevel.LVL_Start, true);
        Assert.True(Game.Instance().GetBattlefield() == null);
    }

    [Theory]
    [InlineData("SetWarriorsGoTo(1, 3, 0, 30, 3, 0, 13, 30)", 3, 20, 13)]
    [InlineData("SetWarriorsGoTo(1, 3, 0, 30, 99, 0, 13, 30)", 3, 20, 10)]
    [InlineData("SetWarriorsGoTo(2, 5, 0, 30, 3)", 0, 5, 10)]
    [InlineData("SetWarriorPos(99, 3, 3, 0, 0) SetWarriorGoTo(99, 3, 0, 30)", 0, 20, 10)]
    public void GroupedArgumentsReadInStrides(string call, float x1, float x2, float z3)
    {
        Start();
        // First row: groups (1, 3, 0, 30) and (3, 0, 13, 30) bring warriors 1 and 3 to x 3 and z
        // 13 within 30 frames. An unknown id 99 is skipped while the rest of the batch applies,
        // and a trailing partial group, the lone 3 in row three, is ignored.
        Lua(call);
        Frames(30);
        Assert.Equal(new Vector3(x1, 0, 0), War(1).GetPos());
        Assert.Equal(x2, War(2).GetPos().x);
        Assert.Equal(z3, War(3).GetPos().z);
    }

    [Theory]
    [InlineData("SetYingJis(1, 3) SetWarriorAction(2, 6)", "GA_YINGJI", "GA_DIE", "GA_YINGJI")]
    [InlineData("SetTuJis(1, 2, 3, 2)", "GA_TUJI", null, "GA_TUJI")]
    [InlineData("SetWarriorsAction(1, 1, 3, 1, 2)", "GA_RUN", "GA_IDLE", "GA_RUN")]
    public void ActionsGoInStrides(string call, string state1, string state2, string state3)
    {
        Start();
        // SetYingJis lists ids, SetTuJis takes (attacker, target) pairs, and SetWarriorsAction's
        // fifth argument, left without an action, leaves warrior 2 idle.
        Lua(call);
        Assert.True(Plays(War(1), state1) && Plays(War(2), state2) && Plays(War(3), state3));
    }

    [Theory]
    [InlineData("AddWarriorFx(1, 'FxHit', false, 0, true)", 0)]
    [InlineData("AddWarriorFx(1, 'FxHit', false, 0, true, 4)", 4)]
    public void AddWarriorFxSortOrderIsAnOptionalSixthArgument(string call, int sortOrder)
    {
        Start();
        EngineLoop.RegisterResource("FxHit", () => new GameObject("Hit"));
        // Without the sixth argument the sort order is 0; the fifth argument, true, becomes
        // m_bReverse.
        Lua(call);
        BattleFx fx = GameObject.Find("FxHit").GetComponent<BattleFx>();
        Assert.Equal(sortOrder, fx.m_iSortOrder);
        Assert.True(fx.m_bReverse);
    }

    [Theory]
    [InlineData("return GetWarriorPos(99)")]
    [InlineData("return GetWarriorCommander(1)")]
    [InlineData("return GetWarriorCommander(99)")]
    [InlineData("return GetAllWarriorPos(false, 1, 50)", 50.0, 0.0)]
    [InlineData("return GetAllWarriorPos(true, 20, 0)", 0.0, 0.0)]
    public void ReadingsGiveNilOrOnlyWhatIsThere(string call, params object[] expected)
    {
        Start();
        // table.pack counts returned values, trailing nils included; Substring(7) strips the
        // leading "return " so the call fits inside the pack. An empty expected list means the
        // export returned nothing.
        object[] got = Lua("local r = table.pack(" + call.Substring(7) + ") return r.n, table.unpack(r, 1, r.n)");
        Assert.Equal((long)expected.Length, got[0]);
        Assert.Equal(expected, got[1..]);
    }

    [Fact]
    public void AddingAWarriorTwiceIsALuaError()
    {
        Start();
        // pcall turns the export's error into false plus its message.
        object[] ret = Lua("return pcall(AddWarrior, 1, 1, 5, 5, 1, 1, 1, 0, 0, false, 0, false, 'Again', 1)");
        Assert.Equal(false, ret[0]);
        Assert.Contains("warrior 1 is already on the battlefield", (string)ret[1]);
        // The rejected second add leaves warrior 1 at its first position, not at (5, 5).
        Assert.Equal(new Vector3(0, 0, 0), War(1).GetPos());
    }

    [Fact]
    public void OutsideABattlePauseAndFsmSwitchDoNothing()
    {
        Start(false);
        Assert.Null(Game.Instance().GetBattlefield());
        // Without a battlefield, BattlePause and SetUnitFSMEnabled run without raising, while
        // BattleResume fails and pcall reports false.
        Assert.Equal(false, Lua("BattlePause() SetUnitFSMEnabled(false) return pcall(BattleResume)")[0]);
    }
}
