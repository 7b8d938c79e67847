// Stand-in for Unity's MonoBehaviour: coroutines, Invoke by method name, print. The engine loop
// (EngineLoop) calls Awake, OnEnable, Start, Update, OnDisable and OnDestroy by name.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken;
        internal bool m_started;
        // OnEnable was called and OnDisable not yet.
        internal bool m_live;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return EngineLoop.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            routine.m_done = true;
        }

        public void Invoke(string methodName, float time)
        {
            EngineLoop.s_invokes.Add(new EngineLoop.Invocation { m_target = this, m_method = methodName, m_time = Time.s_time + time, m_frame = EngineLoop.s_frame });
        }

        public void CancelInvoke()
        {
            EngineLoop.s_invokes.RemoveAll(i => i.m_target == this);
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }
    }

    public sealed class WaitForSeconds
    {
        internal float m_seconds;

        public WaitForSeconds(float seconds)
        {
            m_seconds = seconds;
        }
    }

    // A running coroutine: a stack of iterators, the innermost being a yielded IEnumerator that
    // runs to its end before the one that yielded it goes on.
    public sealed class Coroutine
    {
        internal MonoBehaviour m_owner;
        internal bool m_done;
        Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        object m_wait;
        int m_frame;
        double m_until;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_owner = owner;
            m_stack.Push(routine);
        }

        internal bool ready
        {
            get
            {
                if (m_wait is WWW w)
                {
                    return w.isDone;
                }
                return EngineLoop.s_frame > m_frame && Time.s_time >= m_until;
            }
        }

        internal void Step()
        {
            while (!m_done)
            {
                IEnumerator top = m_stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                    m_done = true;
                    return;
                }
                if (m_done)
                {
                    return;
                }
                if (!more)
                {
                    m_stack.Pop();
                    m_done = m_stack.Count == 0;
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    m_stack.Push(nested);
                    continue;
                }
                // A yielded Coroutine is not an IEnumerator, so it lands here as a plain one-frame
                // wait, unlike Unity, which resumes only once that coroutine has finished.
                m_wait = top.Current;
                m_frame = EngineLoop.s_frame;
                WaitForSeconds seconds = m_wait as WaitForSeconds;
                m_until = seconds == null ? 0 : Time.s_time + seconds.m_seconds;
                return;
            }
        }
    }
}
