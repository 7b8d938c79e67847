// Stand-in for LuaInterface's LuaState: one Lua 5.4 state, run by NLua.
using System;
using System.Text;

namespace LuaInterface
{
    public class LuaState : IDisposable
    {
        // The raw lua_State pointer, handed to LuaStatic.addMember and the exported functions.
        public IntPtr L;

        internal NLua.Lua m_lua;
        internal ObjectTranslator m_translator;

        public LuaState()
        {
            m_lua = new NLua.Lua();
            m_lua.State.Encoding = Encoding.UTF8;
            L = m_lua.State.Handle;
            m_translator = new ObjectTranslator(this);
        }

        public object[] DoString(string chunk)
        {
            return ObjectTranslator.Wrap(m_lua.DoString(chunk, "chunk"));
        }

        public object this[string fullPath]
        {
            get { return ObjectTranslator.Wrap(m_lua[fullPath]); }
        }

        public LuaFunction GetFunction(string fullPath)
        {
            return this[fullPath] as LuaFunction;
        }

        public void Close()
        {
            if (m_lua == null)
                return;
            m_translator.Remove();
            m_lua.Dispose();
            m_lua = null;
        }

        public void Dispose()
        {
            Close();
        }
    }
}
