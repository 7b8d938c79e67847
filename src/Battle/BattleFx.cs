using UnityEngine;

namespace Battle
{
    /// <summary>
    /// An effect the battle's Lua put on a warrior or on the ground; it goes when its life time is
    /// up (0: it stays until removed).
    /// </summary>
    public class BattleFx : MonoBehaviour
    {
        public int m_iWarriorId;
        public float m_fLifeTime;
        public bool m_bReverse;
        public int m_iSortOrder;

        // The effect's own delay before it shows.
        public float GetDelay()
        {
            Delay delay = GetComponent<Delay>();
            return delay != null ? delay.delayTime : 0f;
        }

        void Update()
        {
            if (m_fLifeTime > 0f && (m_fLifeTime -= Time.deltaTime) <= 0f)
            {
                Destroy(gameObject);
            }
        }
    }
}
