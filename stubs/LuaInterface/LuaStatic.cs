// Stand-in for LuaInterface's LuaStatic: registers C# functions as Lua globals.
using System;

namespace LuaInterface
{
    public static class LuaStatic
    {
        // The global is named after the method, e.g. AddWarrior.
        public static void addMember(IntPtr L, LuaCSFunction f)
        {
            ObjectTranslator.FromState(L).AddMember(f.Method.Name, f);
        }
    }
}
