// Stand-in for LuaInterface's ObjectTranslator: moves values between C# and a Lua stack through NLua,
// and sets up what every LuaState gets (print to Console, type lookup, error-raising wrappers).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;

namespace LuaInterface
{
    public class ObjectTranslator
    {
        // print writes one line through Console; import_type also finds types of any loaded assembly;
        // the returned maker wraps a C# function so that a raised error (marker, message) becomes a Lua error.
        private const string SetupScript = @"
            local write, findAssembly, mark = ...
            local select, tostring, concat, error = select, tostring, table.concat, error
            function print(...)
                local t = {}
                for i = 1, select('#', ...) do
                    t[i] = tostring((select(i, ...)))
                end
                write(concat(t, '\t'))
            end
            local import_type, load_assembly = luanet.import_type, luanet.load_assembly
            luanet.import_type = function(name)
                local t = import_type(name)
                if t == nil and findAssembly(name) then
                    load_assembly(findAssembly(name))
                    t = import_type(name)
                end
                return t
            end
            local function check(...)
                if select('#', ...) == 2 and ... == mark then
                    error((select(2, ...)), 2)
                end
                return ...
            end
            return function(f)
                return function(...)
                    return check(f(...))
                end
            end";

        private static ConcurrentDictionary<IntPtr, ObjectTranslator> m_translators = new ConcurrentDictionary<IntPtr, ObjectTranslator>();
        private static KeraLua.LuaFunction m_write = Write;
        private static KeraLua.LuaFunction m_findAssembly = FindAssembly;

        private LuaState m_state;
        private int m_makeWrapper;
        private string m_error;
        // Keeps the registered delegates alive while Lua holds their pointers.
        private List<KeraLua.LuaFunction> m_functions = new List<KeraLua.LuaFunction>();

        internal ObjectTranslator(LuaState state)
        {
            m_state = state;
            KeraLua.Lua lua = state.m_lua.State;
            lua.LoadString(SetupScript, "LuaInterface");
            lua.PushCFunction(m_write);
            lua.PushCFunction(m_findAssembly);
            lua.PushLightUserData(IntPtr.Zero);
            lua.PCall(3, 1, 0);
            m_makeWrapper = lua.Ref(KeraLua.LuaRegistry.Index);
            m_translators[state.L] = this;
        }

        // Works for the main state and for any coroutine running in it.
        public static ObjectTranslator FromState(IntPtr L)
        {
            return m_translators[KeraLua.Lua.FromIntPtr(L).MainThread.Handle];
        }

        public void GetByType<T>(IntPtr L, int index, out T value)
        {
            value = getAsType<T>(L, index);
        }

        // nil gives the type's default; numbers become any number type or enum (fractions truncated).
        public T getAsType<T>(IntPtr L, int index)
        {
            KeraLua.Lua lua = KeraLua.Lua.FromIntPtr(L);
            if (typeof(T) == typeof(byte[]))
                return (T)(object)lua.ToBuffer(index, false);
            lua.PushCopy(index);
            lua.XMove(m_state.m_lua.State, 1);
            return (T)ChangeType(Wrap(m_state.m_lua.Pop()), typeof(T));
        }

        public void PushByType<T>(IntPtr L, T value)
        {
            m_state.m_lua.Push(Unwrap(value));
            m_state.m_lua.State.XMove(KeraLua.Lua.FromIntPtr(L), 1);
        }

        // Called inside a catch before the function returns: the wrapper from addMember then raises
        // a Lua error with the message, which the calling script can catch with pcall.
        public void throwError(IntPtr L, Exception e)
        {
            m_error = e.Message;
        }

        internal void AddMember(string name, LuaCSFunction f)
        {
            KeraLua.LuaFunction function = delegate (IntPtr L)
            {
                string error;
                try
                {
                    int count = f(L);
                    if (m_error == null)
                        return count;
                    error = m_error;
                }
                catch (Exception e)
                {
                    error = e.Message;
                }
                m_error = null;
                KeraLua.Lua lua = KeraLua.Lua.FromIntPtr(L);
                lua.PushLightUserData(IntPtr.Zero);
                lua.PushString(error);
                return 2;
            };
            m_functions.Add(function);
            KeraLua.Lua main = m_state.m_lua.State;
            main.RawGetInteger(KeraLua.LuaRegistry.Index, m_makeWrapper);
            main.PushCFunction(function);
            main.PCall(1, 1, 0);
            main.SetGlobal(name);
        }

        internal void Remove()
        {
            m_translators.TryRemove(m_state.L, out _);
        }

        internal static object ChangeType(object value, Type type)
        {
            if (value == null)
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value))
                return value;
            // Like Lua: anything but nil and false is true.
            if (type == typeof(bool))
                return true;
            TypeCode code = Type.GetTypeCode(type);
            if (value is double && code >= TypeCode.SByte && code <= TypeCode.UInt64)
                value = Math.Truncate((double)value);
            if (type.IsEnum)
                return Enum.ToObject(type, Convert.ToInt64(value));
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        internal static object Wrap(object value)
        {
            if (value is NLua.LuaTable)
                return new LuaTable((NLua.LuaTable)value);
            if (value is NLua.LuaFunction)
                return new LuaFunction((NLua.LuaFunction)value);
            return value;
        }

        internal static object[] Wrap(object[] values)
        {
            for (int i = 0; values != null && i < values.Length; i++)
                values[i] = Wrap(values[i]);
            return values;
        }

        internal static object Unwrap(object value)
        {
            if (value is LuaTable)
                return ((LuaTable)value).m_table;
            if (value is LuaFunction)
                return ((LuaFunction)value).m_func;
            return value;
        }

        internal static object[] Unwrap(object[] values)
        {
            object[] ret = new object[values.Length];
            for (int i = 0; i < values.Length; i++)
                ret[i] = Unwrap(values[i]);
            return ret;
        }

        private static int Write(IntPtr L)
        {
            Console.WriteLine(KeraLua.Lua.FromIntPtr(L).ToString(1, false));
            return 0;
        }

        // Names the loaded assembly that holds a type, so import_type can load it.
        private static int FindAssembly(IntPtr L)
        {
            KeraLua.Lua lua = KeraLua.Lua.FromIntPtr(L);
            string name = lua.ToString(1, false);
            foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!assembly.IsDynamic && assembly.GetType(name) != null)
                {
                    lua.PushString(assembly.FullName);
                    return 1;
                }
            }
            return 0;
        }
    }
}
