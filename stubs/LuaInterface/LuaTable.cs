// Stand-in for LuaInterface's LuaTable: a Lua table held through NLua.
using System;

namespace LuaInterface
{
    public class LuaTable : IDisposable
    {
        internal NLua.LuaTable m_table;

        internal LuaTable(NLua.LuaTable table)
        {
            m_table = table;
        }

        public object this[string field]
        {
            get { return ObjectTranslator.Wrap(m_table[field]); }
        }

        // A missing field gives the type's default (null for a LuaFunction).
        public void Get<T>(string field, out T value)
        {
            value = (T)ObjectTranslator.ChangeType(this[field], typeof(T));
        }

        public void Dispose()
        {
            m_table.Dispose();
        }
    }
}
