/*
 * Warriors keeps a battlefield's Warrior components by global id. AddWarrior rejects an id already
 * in use, then creates a child object of the battlefield named after the prefab string at (x, 0,
 * z). It fills the warrior's fields before calling Init. The other members act on every registered
 * warrior in turn: pausing, audio, alive checks, position sampling and clearing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Battle
{
    /// <summary>
    /// The battle's warriors by global id: each a GameObject under the battlefield carrying
    /// Warrior, its ArrowAnimEvent and, on a child, its SoldireAudio.
    /// </summary>
    public class Warriors
    {
        Battlefield m_battlefield;
        Dictionary<int, Warrior> m_warriors = new Dictionary<int, Warrior>();

        public int m_iFightType;

        public Warriors(Battlefield battlefield)
        {
            m_battlefield = battlefield;
        }

        // True once every warrior added has started in the scene.
        public bool IsInitialized
        {
            get
            {
                foreach (Warrior war in m_warriors.Values)
                {
                    if (!war.m_bInitialized)
                    {
                        return false;
                    }
                }
                // With no warriors this is false, so an empty battle never counts as ready.
                return m_warriors.Count > 0;
            }
        }

        public Warrior GetWarriorByGlobalID(int id)
        {
            Warrior war;
            // Leaves null for an unknown id.
            m_warriors.TryGetValue(id, out war);
            return war;
        }

        public void AddWarrior(int id, ESIDE side, float x, float z, float hp, float maxHp, int soldierNum, EMILITYPE mili,
            int commanderId, bool bCommander, int arrowId, bool bHero, string prefab, float height)
        {
            if (m_warriors.ContainsKey(id))
            {
                // The check comes before anything is created, so a rejected id leaves neither a
                // new object nor a registry entry.
                throw new ArgumentException("warrior " + id + " is already on the battlefield");
            }
            // Only the name comes from the prefab string; no prefab is instantiated here.
            GameObject go = m_battlefield.AddChild(prefab);
            go.transform.position = new Vector3(x, 0, z);
            Warrior war = go.AddComponent<Warrior>();
            war.m_iId = id;
            war.m_eSide = side;
            war.m_fHp = hp;
            war.m_fMaxHp = maxHp;
            war.m_iSoldierNum = soldierNum;
            war.m_eMili = mili;
            war.m_iCommanderId = commanderId;
            war.m_bCommander = bCommander;
            war.m_bHero = bHero;
            // Init runs after the fields are set because it reads m_eMili.
            war.Init(m_battlefield, arrowId, height);
            m_warriors.Add(id, war);
        }

        public void BeginFight(int fightType)
        {
            m_iFightType = fightType;
        }

        public void Pause()
        {
            SetRunning(false);
        }

        public void Resume()
        {
            SetRunning(true);
        }

        void SetRunning(bool bRun)
        {
            foreach (Warrior war in m_warriors.Values)
            {
                // A disabled Warrior gets no Update, so movement stops; disabling the Animator
                // freezes the current pose.
                war.enabled = bRun;
                war.GetComponent<Animator>().enabled = bRun;
            }
        }

        public void CloseAllWarriorActionAudio()
        {
            foreach (Warrior war in m_warriors.Values)
            {
                war.m_audio.PlaySound(string.Empty);
            }
        }

        public void SetAllWarriorActionAudioVolume(float volumeRate)
        {
            foreach (Warrior war in m_warriors.Values)
            {
                war.m_audio.SetVolume(volumeRate);
            }
        }

        public bool HasAlive(ESIDE side)
        {
            foreach (Warrior war in m_warriors.Values)
            {
                if (war.m_eSide == side && war.m_fHp > 0)
                {
                    return true;
                }
            }
            return false;
        }

        // x, z of each warrior of the player's side (isMine) or the other, x kept at minXOfMap or
        // more; a warrior within minDis of one already listed is left out.
        public object[] GetWarriorsPoses(bool isMine, float minDis, float minXOfMap)
        {
            List<Vector3> poses = new List<Vector3>();
            List<object> ret = new List<object>();
            foreach (Warrior war in m_warriors.Values)
            {
                Vector3 pos = war.GetPos();
                // x is clamped before the distance test, so spacing is measured on clamped
                // positions.
                pos.x = Mathf.Max(pos.x, minXOfMap);
                // For example, with minDis 2 and warriors on one side at x = 5, 6 and 9 with the
                // same z: 5 is kept, 6 is dropped for being 1 away, and 9 is kept. The result
                // follows the dictionary's enumeration order.
                if ((war.m_eSide == m_battlefield.m_eMySide) == isMine && !poses.Exists(p => Vector3.Distance(p, pos) < minDis))
                {
                    poses.Add(pos);
                    ret.Add(pos.x);
                    ret.Add(pos.z);
                }
            }
            // A flat array of boxed floats: x0, z0, x1, z1 and so on.
            return ret.ToArray();
        }

        public void Clear()
        {
            foreach (Warrior war in m_warriors.Values)
            {
                // Destroy takes effect at the end of the frame, while the dictionary is emptied
                // right away.
                UnityEngine.Object.Destroy(war.gameObject);
            }
            m_warriors.Clear();
        }
    }
}
