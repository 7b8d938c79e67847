// Stand-in for LuaInterface's LuaThread: a Lua coroutine over a function, resumed from C#.
namespace LuaInterface
{
    public class LuaThread
    {
        private const string ThreadScript = @"
            local co = coroutine.create(...)
            return function() assert(coroutine.resume(co)) end,
                function() return coroutine.status(co) == 'dead' end";

        private LuaState m_state;
        private LuaFunction m_func;
        private NLua.LuaFunction m_resume;
        private NLua.LuaFunction m_isDead;

        public LuaThread(LuaState state, LuaFunction func)
        {
            m_state = state;
            m_func = func;
        }

        // Runs the function up to its first yield; a Lua error comes out as an exception.
        public void Start()
        {
            object[] ret = m_state.m_lua.LoadString(ThreadScript, "LuaThread").Call(m_func.m_func);
            m_resume = (NLua.LuaFunction)ret[0];
            m_isDead = (NLua.LuaFunction)ret[1];
            Resume();
        }

        public void Resume()
        {
            m_resume.Call();
        }

        public bool IsDead()
        {
            return (bool)m_isDead.Call()[0];
        }
    }
}
