/*
 * Runs a small Lua chunk in a new LuaState, calls its luaFunc with one string, prints the first
 * returned value, then disposes the state.
 */
using UnityEngine;
using LuaInterface;

public class CallLuaFunction : MonoBehaviour 
{
    string script = @"
            function luaFunc(message)
                print(message)
                return 42
            end
        ";
	
	// Use this for initialization
	void Start () 
    {        
        LuaState lua = new LuaState();
      lua.DoString(script);
      LuaFunction func = lua.GetFunction("luaFunc");
      object[] results = func.Call(new object[]{ "I called a lua function!" });
      // results holds the Lua return values in order, so index 0 is the 42.
      print(results[0]);
      lua.Dispose();
	}
	
	// Update is called once per frame
	void Update () 
    {
	
	}
}
