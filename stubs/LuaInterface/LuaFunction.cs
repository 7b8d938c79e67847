// Stand-in for LuaInterface's LuaFunction: a Lua function held through NLua.
using System;

namespace LuaInterface
{
    public class LuaFunction : IDisposable
    {
        internal NLua.LuaFunction m_func;

        internal LuaFunction(NLua.LuaFunction func)
        {
            m_func = func;
        }

        // Returns every value the function returned.
        public object[] Call(params object[] args)
        {
            return ObjectTranslator.Wrap(m_func.Call(ObjectTranslator.Unwrap(args)));
        }

        public void Dispose()
        {
            m_func.Dispose();
        }
    }
}
