// Stand-in for Unity's Animation, AnimationState, AnimationClip, Animator and AnimatorStateInfo.
// Nothing is played: they keep the clips, the state asked to play and its normalized time; triggers change nothing.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AnimationClip : Object
    {
    }

    [Serializable]
    public sealed class AnimationState
    {
        public float normalizedTime;
        [SerializeField] internal string m_name;
        [SerializeField] internal AnimationClip m_clip;
        [SerializeField] internal bool m_playing;
    }

    public sealed class Animation : Behaviour, IEnumerable
    {
        [SerializeField] List<AnimationState> m_states = new List<AnimationState>();

        public void AddClip(AnimationClip clip, string newName)
        {
            RemoveClip(newName);
            m_states.Add(new AnimationState { m_name = newName, m_clip = clip });
        }

        public void RemoveClip(string clipName)
        {
            m_states.RemoveAll(s => s.m_name == clipName);
        }

        public AnimationClip GetClip(string name)
        {
            AnimationState state = m_states.Find(s => s.m_name == name);
            return state == null ? null : state.m_clip;
        }

        public bool Play(string animation)
        {
            m_states.ForEach(s => s.m_playing = s.m_name == animation);
            return m_states.Exists(s => s.m_playing);
        }

        public bool IsPlaying(string name)
        {
            return m_states.Exists(s => s.m_playing && s.m_name == name);
        }

        public IEnumerator GetEnumerator()
        {
            return m_states.GetEnumerator();
        }
    }

    public struct AnimatorStateInfo
    {
        internal string m_name;
        public float normalizedTime { get; internal set; }

        /// <summary>
        /// Only the exact state name passed to Play matches in this stub, while Unity's IsName also
        /// accepts the layer-qualified path of the state.
        /// </summary>
        public bool IsName(string name)
        {
            return m_name == name;
        }
    }

    public sealed class Animator : Behaviour
    {
        [SerializeField] AnimatorStateInfo m_state;

        public bool isInitialized { get { return gameObject.activeInHierarchy; } }

        public void Play(string stateName, int layer, float normalizedTime)
        {
            m_state = new AnimatorStateInfo { m_name = stateName, normalizedTime = normalizedTime };
        }

        /// <summary>
        /// layerIndex is ignored in this stub: every layer reports the one state set by the last
        /// Play, while Unity keeps a separate state per layer.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return m_state;
        }

        public void SetTrigger(string name)
        {
        }
    }
}
