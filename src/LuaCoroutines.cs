/*
 * Runs a Lua coroutine alongside Unity frames. Start builds a LuaState, loads the script and
 * starts a LuaThread on myFunc. Update resumes it once per frame until it is dead, then drops it.
 */
using UnityEngine;
using LuaInterface;

public class LuaCoroutines : MonoBehaviour 
{
    LuaThread co;
    /// <summary>
    /// waitSeconds yields once per resume until Time.time reaches the target, so each wait covers
    /// many frames. myFunc prints fib(0) through fib(10), which is 11 values, with one second
    /// between them.
    /// </summary>
    string script = @"
            luanet.load_assembly('UnityEngine')
            local Time = luanet.import_type('UnityEngine.Time')

            -- This yields every frame that the global game time is still less than the desired timestamp
            function waitSeconds(t)
                local timeStamp = Time.time + t
                while Time.time < timeStamp do
                    coroutine.yield()
                end
            end

            function fib(n)
                local a, b = 0, 1
                while n > 0 do
                    a, b = b, a + b
                    n = n - 1
                end

                return a
            end

            function myFunc()
                print('Coroutine started')
                local i = 0
                for i = 0, 10, 1 do
                    print(fib(i))
                    waitSeconds(1)
                end
                print('Coroutine ended')
            end
        ";
	
	// Use this for initialization
	void Start () 
    {        
        LuaState lua = new LuaState();
        lua.DoString(script);

        LuaFunction coFunc = lua.GetFunction("myFunc");
      // The thread keeps the LuaState it runs in, so the state is not disposed here.
      co = new LuaThread(lua, coFunc);
      co.Start();
	}
	
	// Update is called once per frame
	void Update () 
    {
        // co is null once the coroutine has ended, so later frames do nothing.
        if (co == null)
        {
            return;
        }
        if (!co.IsDead())
	  {
            co.Resume();
	  }
	  else
	  {
	     print("Coroutine has exited.");
	     // Clearing co keeps the exit message from printing again.
	     co = null;
	  }
	}
}
