/*
 * Tests the pooled marching characters, Lua-backed cities, scene touch forwarding and scene-type
 * classification. The constructor resets the engine loop, sends console output to m_log so logged
 * errors can be checked, registers a marcher prefab with an Animator and one skinned child, then
 * boots the Boot script and empties the CharacterManager. Tests call Boot's global functions by
 * name, and Boot keeps the callbacks the game makes into Lua, system calls and scene touches, in a
 * list that Calls joins with commas. Frames moves time in 0.1 s steps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Marching characters, Lua cities, scene touches and scene kinds.
public class CityTests
{
    // The battle script's side: it drives CharacterManager through luanet and records what it is told.
    const string Boot = @"
local CM = luanet.import_type('CharacterManager').Instance()
local List = luanet.import_type('System.Collections.Generic.List`1[System.Int32]')
local Vector3 = luanet.import_type('UnityEngine.Vector3')
local Color = luanet.import_type('UnityEngine.Color')
calls = {}
function Log(s) calls[#calls + 1] = s end
function Calls() return table.concat(calls, ',') end
function CallSystem(sys, func, guid) Log(sys .. '.' .. func .. ' ' .. guid) end
function TouchSceneObject(code, state) Log(state == nil and tostring(code) or code .. ':' .. tostring(state)) end
function Init(preload, limit) CM:Initialize('Characters', 'marcher', preload, limit) end
function Create(guid) return CM:CreateCharacter(guid) end
function Delete(guid) CM:DeleteCharacter(guid) end
function Visible(guid, b) CM:SetCharacterVisible(guid, b) end
function March(guid, cur, finish, route)
    local ids = List()
    for id in route:gmatch('%d+') do ids:Add(tonumber(id)) end
    CM:SetCharacterAttributes(guid, ids[0], ids[ids.Count - 1], ids, 0, cur, finish, Color(1, 0, 0, 1), 0, Vector3(0, 0, 0), 1)
end";

    /// <summary>
    /// xUnit builds a new instance per test, so each test checks only its own console output.
    /// </summary>
    StringWriter m_log = new StringWriter();

    public CityTests()
    {
        EngineLoop.Reset(Path.Combine(Path.GetTempPath(), "CityTests"));
        Console.SetOut(m_log);
        EngineLoop.RegisterResource("Characters/marcher", () =>
        {
            var go = new GameObject("marcher");
            go.AddComponent<Animator>();
            // Hidden inspects child 0, so the prefab needs this child.
            new GameObject("body").AddComponent<SkinnedMeshRenderer>().transform.parent = go.transform;
            return go;
        });
        WriteLua("city_boot", Boot);
        ScriptMgr.Instance().Init("city_boot");
        CharacterManager.Instance().Clear();
    }

    static void WriteLua(string name, string code)
    {
        string path = Path.Combine(HotBytesUpdater.UAB_ROOT_PATH, "Lua", name + ".lua.txt");
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, code);
    }

    static object Lua(string func, params object[] args)
    {
        object[] ret = ScriptMgr.Instance().CallLua(func, args);
        // Gives the first returned value, or null when the function returns nothing, as Create
        // does when it refuses a guid.
        return ret == null || ret.Length == 0 ? null : ret[0];
    }

    static void Frames(float seconds)
    {
        // The 0.01 margin absorbs float drift in t: Frames(1f) runs 10 frames, t = 0 to 0.9, and
        // no 11th when ten additions of 0.1 land just under 1.
        for (float t = 0; t < seconds - 0.01f; t += 0.1f)
        {
            EngineLoop.Frame(0.1f);
        }
    }

    static int Layer(string name)
    {
        return LayerMask.NameToLayer(name);
    }

    static bool Hidden(GameObject go)
    {
        // A pooled or hidden character has its root and first child on the Invisible layer and its
        // animator off.
        return go.layer == Layer("Invisible") && go.transform.GetChild(0).gameObject.layer == Layer("Invisible") && !go.GetComponent<Animator>().enabled;
    }

    [Fact]
    public void PoolHandsOutOneCopyPerGuid()
    {
        // Preload 1 with limit 2: one hidden clone is made up front.
        Lua("Init", 1, 2);
        GameObject preloaded = GameObject.Find("marcher(Clone)");
        Assert.True(Hidden(preloaded));

        var first = (GameObject)Lua("Create", 1);
        Assert.Same(preloaded, first);
        Assert.Equal(Layer("RemotePlayer"), first.layer);
        // A guid already in use gets nil; below, a third live guid is refused at the limit of 2.
        Assert.Null(Lua("Create", 1));
        Assert.Same(first.GetComponent<Character>(), CharacterManager.Instance().GetCharacter(1));
        var second = (GameObject)Lua("Create", 2);
        Assert.NotSame(first, second);
        Assert.Null(Lua("Create", 3));

        // Deleting hides the character and returns it to the pool, where the next create reuses
        // it.
        Lua("Delete", 1);
        Assert.True(Hidden(first));
        Assert.Same(first, Lua("Create", 3));

        CharacterManager.Instance().Clear();
        // Clear destroys pooled and live copies alike; Unity's == reports destroyed objects as
        // null.
        Assert.True(first == null && second == null);
    }

    // A marcher put back mid-route stops there, its path lines go and the script hears nothing of it.
    [Fact]
    public void MarcherWalksTheRouteAndTellsTheScript()
    {
        // Limit 0 does not stop both guids below being created.
        Lua("Init", 1, 0);
        var go = (GameObject)Lua("Create", 7);
        // Marcher 7 walks nodes 1, 2, 3 from time 100 to 110, 10 s of travel; marcher 6 gets 5 s.
        Lua("March", 7, 100, 110, "1 2 3");
        var put = (GameObject)Lua("Create", 6);
        Lua("March", 6, 0, 5, "2 3");
        // With timeScale at 0 the marchers still advance, so the march does not follow scaled
        // time.
        Time.timeScale = 0f;

        Frames(1f);
        Lua("Delete", 6);
        Vector3 stop = put.transform.position;
        Frames(8f);
        // At 9 s nothing has been reported: marcher 7 is due at 10 s, and 6 was put back.
        Assert.Equal("", Lua("Calls"));
        Assert.Equal(stop, put.transform.position);
        Assert.Equal(4, GameObject.FindObjectsOfType<MeshFilter>().Length);
        Assert.NotNull(GameObject.Find("PathLine"));
        Frames(3f);
        // The game reports arrival through CallSystem with system_misc, on_character_arrived and
        // the guid.
        Assert.Equal("system_misc.on_character_arrived 7", Lua("Calls"));
        Assert.True(Vector3.Distance(go.transform.position, new Vector3(20, 0, 30)) < 1f);
        // On arrival the marcher is hidden, dropped from lookup and stripped of its path lines.
        Assert.True(Hidden(go));
        Assert.Null(CharacterManager.Instance().GetCharacter(7));
        Assert.Null(GameObject.Find("PathLine"));

        Lua("Create", 5);
        Lua("March", 5, 0, 5, "2 3");
        Frames(1f);
        CharacterManager.Instance().Clear();
        Assert.Null(GameObject.Find("PathLine"));
    }

    [Fact]
    public void VisibilitySwitchesLayerAndAnimator()
    {
        Lua("Init", 0, 0);
        var go = (GameObject)Lua("Create", 5);
        Lua("Visible", 5, false);
        Assert.True(Hidden(go));
        Lua("Visible", 5, true);
        Assert.Equal(Layer("RemotePlayer"), go.transform.GetChild(0).gameObject.layer);
        Assert.True(go.GetComponent<Animator>().enabled);
    }

    // A missing leg is skipped with an error; a finish not after now, or no leg at all, leaves the
    // marcher standing.
    [Theory]
    [InlineData("1 2 9", 10, true, "Error: Path Not Found SrcId:2 TarId:9")]
    [InlineData("1 2", 0, false, "Error: Character Arrive Time Error Speed Equal 0")]
    [InlineData("1 9", 10, false, "Error: Path Not Found SrcId:1 TarId:9")]
    public void MarchRules(string route, int finish, bool arrives, string error)
    {
        Lua("Init", 0, 0);
        var go = (GameObject)Lua("Create", 8);
        // March passes the first and last route ids as start and end, and current and finish
        // times, so travel takes finish minus 0 seconds; 12 s runs past every finish in these
        // rows.
        Lua("March", 8, 0, finish, route);
        Frames(12f);
        Assert.Contains(error, m_log.ToString());
        Assert.Equal(arrives ? "system_misc.on_character_arrived 8" : "", Lua("Calls"));
        // Row one still reaches node 2 at (20, 0, 0) after the missing leg is skipped.
        Assert.True(Vector3.Distance(go.transform.position, arrives ? new Vector3(20, 0, 0) : Vector3.zero) < 1f);
    }

    const string CityScript = @"
local M = {}
function M.Awake(go, id) Log('Awake ' .. go.name .. ' ' .. id) end
function M.Start(go, id) Log('Start ' .. id) end
function M.OnEnable(go) Log('OnEnable') end
function M.OnDisable(go) Log('OnDisable') end
function M.OnBecameVisible(go) Log('Visible') end
function M.OnBecameInvisible(go) Log('Invisible') end
function M.OnDestroy(go) Log('OnDestroy') end
return M";

    /// <summary>
    /// Deactivating before AddComponent lets strScript and iId be set before Awake runs.
    /// </summary>
    static City MakeCity(string script, int id)
    {
        var go = new GameObject("city");
        go.SetActive(false);
        City city = go.AddComponent<City>();
        city.strScript = script;
        city.iId = id;
        go.SetActive(true);
        return city;
    }

    [Fact]
    public void CityRunsItsScriptHooks()
    {
        WriteLua("test_city", CityScript);
        City city = MakeCity("test_city", 12);
        // A scripted city moves to the Invisible layer as soon as it activates.
        Assert.Equal(Layer("Invisible"), city.gameObject.layer);
        // The frame runs Start; the SendMessage calls stand in for the renderer visibility
        // callbacks.
        EngineLoop.Frame();
        city.gameObject.SendMessage("OnBecameVisible", null, SendMessageOptions.DontRequireReceiver);
        city.gameObject.SendMessage("OnBecameInvisible", null, SendMessageOptions.DontRequireReceiver);
        city.gameObject.SetActive(false);
        UnityEngine.Object.Destroy(city.gameObject);
        Assert.Equal("Awake city 12,OnEnable,Start 12,Visible,Invisible,OnDisable,OnDestroy", Lua("Calls"));
    }

    // No script name: no hooks and no layer change; no table: logged; missing hooks are skipped.
    [Theory]
    [InlineData("", "", "Default", null)]
    [InlineData("return nil", "", "Default", "Error: null script adapter")]
    [InlineData("return { Start = function(go, id) Log('Start ' .. id) end }", "Start 3", "Invisible", null)]
    public void CityScriptRules(string code, string calls, string layer, string error)
    {
        WriteLua("rule_city", code);
        // An empty code means an empty script name, the no-script case.
        City city = MakeCity(code == "" ? "" : "rule_city", 3);
        EngineLoop.Frame();
        UnityEngine.Object.Destroy(city.gameObject);
        Assert.Equal(calls, Lua("Calls"));
        Assert.Equal(Layer(layer), city.gameObject.layer);
        Assert.True(error == null ? !m_log.ToString().Contains("Error") : m_log.ToString().Contains(error));
    }

    [Fact]
    public void SceneTouchesReachLuaAndTheBus()
    {
        var sent = new List<string>();
        MessageHelper.AddListener(MessageName.MN_Budui_Refresh, () => sent.Add("refresh"));
        MessageHelper.AddListener<bool>(MessageName.MN_Pressed, b => sent.Add("pressed " + b));
        MessageHelper.AddListener(MessageName.MN_LongPress, () => sent.Add("long"));
        MessageHelper.AddListener(MessageName.MN_DragStart, () => sent.Add("start"));
        MessageHelper.AddListener<Vector2>(MessageName.MN_Drag, d => sent.Add("drag " + d.x + "," + d.y));
        MessageHelper.AddListener(MessageName.MN_DragOver, () => sent.Add("over"));
        MessageHelper.AddListener(MessageName.MN_Double_Click, () => sent.Add("double"));
        new GameObject("scene").AddComponent<SceneEventListener>();
        var widget = new GameObject("button");
        widget.AddComponent<BoxCollider>();
        EngineLoop.Frame();

        // While ScriptMgr reports uninitialized, a click is not forwarded.
        ScriptMgr.Instance().initialized = false;
        UICamera.Send(null, "OnClick");
        ScriptMgr.Instance().initialized = true;
        // A click on another collider object is not forwarded either.
        UICamera.Send(widget, "OnClick");
        UICamera.Send(null, "OnClick");
        UICamera.Send(null, "OnPress", true);
        UICamera.Send(null, "OnLongPress");
        UICamera.Send(null, "OnDragStart");
        UICamera.Send(null, "OnDrag", new Vector2(3, -4));
        UICamera.Send(null, "OnDragEnd");
        UICamera.Send(null, "OnPress", false);
        UICamera.Send(null, "OnDoubleClick");

        // Each touch maps to a code: click 200 plus a refresh message, press 201 with its state,
        // long press 202, drag start 204, drag 203 with the delta going only to the bus, drag end
        // 205 plus drag-over, double click 208.
        Assert.Equal("200,201:true,202,204,203,205,201:false,208", Lua("Calls"));
        Assert.Equal("refresh,pressed True,long,start,drag 3,-4,over,pressed False,double", string.Join(",", sent));
    }

    // A press is a UI touch unless it went to the scene; a touch device counts touches, else the mouse.
    [Theory]
    [InlineData(false, 0, true, false, true)]
    [InlineData(false, 0, true, true, false)]
    [InlineData(false, 1, false, false, false)]
    [InlineData(true, 1, false, false, true)]
    [InlineData(true, 1, false, true, false)]
    [InlineData(true, 0, true, false, false)]
    public void UiTouchRule(bool touchDevice, int touches, bool mouse, bool onScene, bool expected)
    {
        new GameObject("scene").AddComponent<SceneEventListener>();
        EngineLoop.Frame();
        // Row four: a touch device with one touch, pressed off the scene, is a UI touch; row six
        // ignores the held mouse because a touch device counts touches.
        UICamera.Send(null, "OnPress", onScene);
        EngineLoop.SetTouchSupported(touchDevice);
        EngineLoop.SetTouches(new Touch[touches]);
        EngineLoop.SetMouseButton(0, mouse);
        Assert.Equal(expected, SceneEventListener.isUiTouch);
    }

    [Fact]
    public void SceneKindsCoverEveryLevelType()
    {
        // Each SCENE_TYPE member is grouped by its kind; 4 + 10 + 1 + 2 covers all 17 members,
        // none maps to ST_NONE, and only the undeclared value 0 gets it below.
        var kinds = Enum.GetValues(typeof(SCENE_TYPE)).Cast<SCENE_TYPE>().GroupBy(t => SYSSceneHelp.Instance().GetPlayerSceneType((int)t)).OrderBy(g => g.Key);
        Assert.Equal("ST_BATTLEFIELD*4 ST_CITY*10 ST_WILD*1 ST_OTHER*2", string.Join(" ", kinds.Select(g => g.Key + "*" + g.Count())));
    }

    [Theory]
    [InlineData(SCENE_TYPE.SCENE_TYPE_BATTLEFIELD_LEGION, SceneType.ST_BATTLEFIELD, true, false, true)]
    [InlineData(SCENE_TYPE.SCENE_TYPE_NORMAL, SceneType.ST_CITY, true, true, false)]
    [InlineData(SCENE_TYPE.SCENE_TYPE_WILD, SceneType.ST_WILD, false, false, false)]
    [InlineData(SCENE_TYPE.SCENE_TYPE_CREATE_ROLE, SceneType.ST_OTHER, false, false, false)]
    [InlineData((SCENE_TYPE)0, SceneType.ST_NONE, false, false, false)]
    public void SceneKindRules(SCENE_TYPE type, SceneType kind, bool inGame, bool inCity, bool inBattle)
    {
        SYSSceneHelp help = SYSSceneHelp.Instance();
        // In these rows only the battlefield and city kinds count as in-game.
        Assert.Equal(kind, help.GetPlayerSceneType((int)type));
        Assert.Equal(inGame, help.IsInGameScene((int)type));
        Assert.Equal(inCity, help.IsInCityScene((int)type));
        Assert.Equal(inBattle, help.IsInBattleScene((int)type));
    }
}
