/*
 * Connects a map city's Unity lifecycle to a Lua table loaded by script name. Awake loads the
 * table once, caches its lifecycle functions, calls its Awake with the object and iId and hides
 * the city. Later Unity messages go to the cached functions when they exist. OnDestroy calls the
 * Lua OnDestroy and then disposes the table and every cached function. CityUI simply pairs a UI
 * object with a position.
 */
using UnityEngine;
#pragma warning disable
using LuaInterface;

    //城市逻辑
    public class City : MonoBehaviour
    {
        /// <summary>
        /// Calls ScriptMgr.Instance() as soon as the component object is constructed, before any
        /// lifecycle message.
        /// </summary>
        private City()
        {
            ScriptMgr.Instance();
        }

        [Tooltip("LuaScript")]
        public string strScript = "cross_server_battle_city_mono";

        [Tooltip("GlobalWarCityInfo id")]
        public int iId;

        //LuaTable
        private LuaTable m_scriptAdapter;

        //LuaFunction
        private LuaFunction m_awakeFunc;
        private LuaFunction m_startFunc;
        private LuaFunction m_becameInvisibleFunc;
        private LuaFunction m_becameVisibleFunc;
        private LuaFunction m_destroyFunc;
        private LuaFunction m_onEnableFunc;
        private LuaFunction m_onDisableFunc;

        /// <summary>
        /// Set only after the script table loads, so a second initialise call does nothing.
        /// </summary>
        private bool m_bInitialized;

        public void SetVisible(bool bVisible)
        {
            // Visibility works by layer: the whole hierarchy switches between the pick layer and
            // an invisible layer.
            UnityTools.SetLayerRecursively(gameObject, bVisible ? LayerMask.NameToLayer("CityTerrainPick") : LayerMask.NameToLayer("Invisible"));
        }

        //================MonoBehaviour API=================

        void Awake()
        {
            _Initialized();
        }

        void Start()
        {
            // Start gets the same object and id arguments that Awake got.
            if (m_startFunc != null)
                m_startFunc.Call(gameObject, iId);
        }

        void OnBecameInvisible()
        {
            if (m_becameInvisibleFunc != null)
                m_becameInvisibleFunc.Call(gameObject);
        }

        void OnBecameVisible()
        {
            if (m_becameVisibleFunc != null)
                m_becameVisibleFunc.Call(gameObject);
        }

        void OnEnable()
        {
            if (m_onEnableFunc != null)
                m_onEnableFunc.Call(gameObject);
        }

        void OnDisable()
        {
            if (m_onDisableFunc != null)
                m_onDisableFunc.Call(gameObject);
        }

        void OnDestroy()
        {
            if (m_destroyFunc != null)
                m_destroyFunc.Call(gameObject);

            // Disposal comes after the Lua OnDestroy call, which still needs its function.
            ForceDispose();
        }

        //================私有函数=================

        //============初始化============
        void _Initialized()
        {
            // With no script name no functions are cached, so every lifecycle message does
            // nothing.
            if (m_bInitialized || string.IsNullOrEmpty(strScript))
                return;


            object[] ret = ScriptMgr.Instance().LoadLuaScript(strScript);
            // The first value returned by the load is used as the adapter table.
            m_scriptAdapter = (LuaTable)ret[0];
            if (m_scriptAdapter == null)
            {
                Debug.LogError("null script adapter, forget to set the singleton mode?:" + strScript);
                return;
            }
            m_bInitialized = true;

            // Each cached function may be null, and every call site checks for that.
            m_scriptAdapter.Get("Awake", out m_awakeFunc);
            m_scriptAdapter.Get("Start", out m_startFunc);
            m_scriptAdapter.Get("OnDestroy", out m_destroyFunc);
            m_scriptAdapter.Get("OnEnable", out m_onEnableFunc);
            m_scriptAdapter.Get("OnDisable", out m_onDisableFunc);
            m_scriptAdapter.Get("OnBecameInvisible", out m_becameInvisibleFunc);
            m_scriptAdapter.Get("OnBecameVisible", out m_becameVisibleFunc);

            // Lua Awake runs only after all the functions are cached, so the script's setup can
            // rely on them.
            if (m_awakeFunc != null)
                m_awakeFunc.Call(gameObject, iId);

            // 默认隐藏
            SetVisible(false);
        }

        void ForceDispose()
        {
            if (m_scriptAdapter != null)
                m_scriptAdapter.Dispose();
            if (m_awakeFunc != null)
                m_awakeFunc.Dispose();
            if (m_startFunc != null)
                m_startFunc.Dispose();
            if (m_destroyFunc != null)
                m_destroyFunc.Dispose();
            if (m_onEnableFunc != null)
                m_onEnableFunc.Dispose();
            if (m_onDisableFunc != null)
                m_onDisableFunc.Dispose();
            if (m_becameInvisibleFunc != null)
                m_becameInvisibleFunc.Dispose();
            if (m_becameVisibleFunc != null)
                m_becameVisibleFunc.Dispose();
        }
    }

    /// <summary>
    /// Plain holder pairing a UI object with a position; it has no behaviour.
    /// </summary>
    public class CityUI
    {
        public CityUI(GameObject ui, Vector3 vpos)
        {
            this.pUI = ui;
            this.pos = vpos;
        }
        public GameObject pUI;

        public Vector3 pos;
    }
