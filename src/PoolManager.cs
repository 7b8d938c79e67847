using System;
using System.Collections.Generic;
using UnityEngine;

namespace XEngine
{
    public class PoolOption
    {
        public int iPreloadAmount;
        public int iLimitAmount;
        public bool bLimit;
        public Action<GameObject> onSpawn;
        public Action<GameObject> onDespawn;
        public Action<GameObject> onCreate;

        public PoolOption(int iPreloadAmount, int iLimitAmount, bool bLimit, Action<GameObject> onSpawn, Action<GameObject> onDespawn, Action<GameObject> onCreate)
        {
            this.iPreloadAmount = iPreloadAmount;
            this.iLimitAmount = iLimitAmount;
            this.bLimit = bLimit;
            this.onSpawn = onSpawn;
            this.onDespawn = onDespawn;
            this.onCreate = onCreate;
        }
    }

    /// <summary>
    /// Named pools of copies of a prefab from Resources. A copy put back is made inactive, so its
    /// scripts are not updated until it is taken out again; showing and hiding it is left to the
    /// option's callbacks.
    /// </summary>
    public class PoolManager : Singleton<PoolManager>
    {
        class Pool
        {
            public GameObject m_prefab;
            public PoolOption m_option;
            public bool m_bDontDestroyOnLoad;
            public List<GameObject> m_free = new List<GameObject>();
            public List<GameObject> m_all = new List<GameObject>();
        }

        Dictionary<string, Pool> m_pools = new Dictionary<string, Pool>();

        // The prefab is Resources/<strPath>/<strRes>; preloaded copies start in the free list.
        public void Create(string strName, string strPath, string strRes, PoolOption option, bool bDontDestroyOnLoad)
        {
            Pool pool = new Pool { m_prefab = Resources.Load<GameObject>(strPath + "/" + strRes), m_option = option, m_bDontDestroyOnLoad = bDontDestroyOnLoad };
            m_pools[strName] = pool;
            for (int i = 0; i < option.iPreloadAmount; i++)
            {
                pool.m_free.Add(_New(pool));
            }
        }

        // Null when the pool is missing or its limit holds and every copy is out.
        public GameObject Spawn(string strName, Vector3 pos, Quaternion rot, Transform parent)
        {
            Pool pool;
            if (!m_pools.TryGetValue(strName, out pool))
            {
                return null;
            }
            GameObject go;
            if (pool.m_free.Count > 0)
            {
                go = pool.m_free[0];
                pool.m_free.RemoveAt(0);
            }
            else if (pool.m_option.bLimit && pool.m_all.Count >= pool.m_option.iLimitAmount)
            {
                return null;
            }
            else
            {
                go = _New(pool);
            }
            go.transform.parent = parent;
            go.transform.position = pos;
            go.transform.rotation = rot;
            go.SetActive(true);
            pool.m_option.onSpawn(go);
            return go;
        }

        public void Despawn(string strName, GameObject go)
        {
            Pool pool;
            if (m_pools.TryGetValue(strName, out pool))
            {
                pool.m_option.onDespawn(go);
                go.SetActive(false);
                pool.m_free.Add(go);
            }
        }

        // Destroys every copy, taken or not, and forgets the pool.
        public void Delete(string strName)
        {
            Pool pool;
            if (m_pools.TryGetValue(strName, out pool))
            {
                pool.m_all.ForEach(go => UnityEngine.Object.Destroy(go));
                m_pools.Remove(strName);
            }
        }

        GameObject _New(Pool pool)
        {
            GameObject go = (GameObject)UnityEngine.Object.Instantiate(pool.m_prefab);
            if (pool.m_bDontDestroyOnLoad)
            {
                UnityEngine.Object.DontDestroyOnLoad(go);
            }
            pool.m_all.Add(go);
            pool.m_option.onCreate(go);
            return go;
        }
    }
}
