using System;
using LuaInterface;
using UnityEngine;

/// <summary>
/// The client's one Lua state. Init registers the battle exports and runs the boot script; the
/// other scripts are loaded by name and their global functions called by name.
/// </summary>
public class ScriptMgr : Singleton<ScriptMgr>
{
    public bool initialized = false;

    LuaState m_lua;

    public void Init(string bootScript)
    {
        m_lua = new LuaState();
        Script.BattleFieldExport2Lua.Reg(m_lua.L);
        try
        {
            LoadLuaScript(bootScript);
        }
        catch (Exception e)
        {
            // A boot script that is missing or fails leaves initialized false and sets the error
            // the login view reports; AnalyzeError counts such failures.
            Debug.LogError("boot script failed: " + e.Message);
            Singleton<GameInit>.Instance().AnalyzeError++;
            Singleton<GameInit>.Instance().ErrorState = CLIENT_INIT_ERROR_STATE.FailedToAnalyzeLua;
            return;
        }
        initialized = true;
    }

    /// <summary>
    /// Runs the script Lua/&lt;name&gt;.lua.txt and hands back what it returned.
    /// </summary>
    public object[] LoadLuaScript(string name)
    {
        return m_lua.DoString(ResourceMgr.LoadText("Lua/" + name + ".lua"));
    }

    /// <summary>
    /// Calls the global Lua function of that name; a missing function is logged and gives null.
    /// </summary>
    public object[] CallLua(string funcName, params object[] args)
    {
        LuaFunction func = m_lua.GetFunction(funcName);
        if (func == null)
        {
            Debug.LogError("lua function not found: " + funcName);
            return null;
        }
        return func.Call(args);
    }
}
