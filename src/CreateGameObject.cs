/*
 * Uses Lua to load UnityEngine, then create a GameObject named NewObj with a ParticleSystem
 * attached. The LuaState lives only for that one run.
 */
using UnityEngine;
using LuaInterface;

public class CreateGameObject : MonoBehaviour 
{
    string script = @"
            luanet.load_assembly('UnityEngine')
            GameObject = luanet.import_type('UnityEngine.GameObject')

            local newGameObj = GameObject('NewObj')
            newGameObj:AddComponent('ParticleSystem')
        ";
	void Start () 
    {
        LuaState lua = new LuaState();
        lua.DoString(script);
        lua.Dispose();
	}
	
	// Update is called once per frame
	void Update () 
    {
	
	}
}
