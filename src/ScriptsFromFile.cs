using UnityEngine;
using LuaInterface;

public class ScriptsFromFile : MonoBehaviour 
{
    public TextAsset scriptFile;
	
	// Use this for initialization
	void Start () 
    {        
        LuaState lua = new LuaState();
        // scriptFile must be assigned in the Inspector; its whole text runs once.
        lua.DoString(scriptFile.text);
        lua.Dispose();
	}
	
	// Update is called once per frame
	void Update () 
    {
	
	}
}
