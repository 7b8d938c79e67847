using UnityEngine;
using LuaInterface;

public class HelloWorld : MonoBehaviour 
{
	// Use this for initialization
	void Start () 
    {        
        // Each Start builds its own Lua state, held only in this local variable.
        LuaState lua = new LuaState();
        lua.DoString("print('hello world 世界')");
        lua.Dispose();
	}
	
	// Update is called once per frame
	void Update () 
    {
	
	}
}
