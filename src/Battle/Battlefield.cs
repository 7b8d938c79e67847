/*
 * Battlefield is the component the battle runs on. Awake creates a Warriors registry, an ArrowPool
 * child and a camera child. The Set and Add methods take a warrior's global id, look the warrior
 * up through Warriors and pass the action, target or data to it. Effects are loaded from Resources
 * once per name, kept in a cache and cloned as children that carry a BattleFx. Clear drops the
 * warriors, effects, arrows and formations but keeps the cached effect prefabs; they go only in
 * ReleaseResourceAfterBattleResultUI.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Battle
{
    /// <summary>
    /// GetWinner returns these as ints, so ES_ATTACK is 0 and ES_DEFEND is 1.
    /// </summary>
    public enum ESIDE
    {
        ES_ATTACK,
        ES_DEFEND
    }

    // The animator state an action plays is the action's name.
    public enum WarriorGroupAction
    {
        GA_IDLE,
        GA_RUN,
        GA_ATTACK,
        GA_SHOOT,
        GA_TUJI,
        GA_YINGJI,
        GA_DIE
    }

    /// <summary>
    /// The battle scene's root: its warriors, arrow pool and camera, the effects the battle's Lua
    /// puts on them, and what the Lua set the battle up with.
    /// </summary>
    public class Battlefield : MonoBehaviour
    {
        /// <summary>
        /// Warrior.Update moves a unit only while this is true.
        /// </summary>
        public bool m_bUnitFSMEnabled = true;

        public bool m_bReplay;
        public int m_iBattleType;
        public int m_iMapId;
        public bool m_bBuzhen;
        public float m_fMapMinX;
        public float m_fMapMaxX;
        public float m_fSpeed;
        public ESIDE m_eMySide;

        public bool m_bStarted;
        /// <summary>
        /// Counted up by OnFrameEnd.
        /// </summary>
        public int m_iFrame;
        public bool m_bColorAnim;
        public Color m_colorAnim;
        public List<object[]> m_formations = new List<object[]>();

        Warriors m_warriors;
        Geometries.ArrowManager m_arrowPool;
        BfCameraController m_cameraCtrl;
        Dictionary<string, GameObject> m_fxPrefabs = new Dictionary<string, GameObject>();

        void Awake()
        {
            // The arrow pool has to exist before any warrior is added, because Warrior.Init takes
            // it from this battlefield.
            m_warriors = new Warriors(this);
            m_arrowPool = AddChild("ArrowPool").AddComponent<Geometries.ArrowManager>();
            GameObject cam = AddChild("BattleCamera");
            // The MainCamera tag makes this the camera that Camera.main finds.
            cam.tag = "MainCamera";
            cam.AddComponent<Camera>();
            m_cameraCtrl = cam.AddComponent<BfCameraController>();
        }

        internal GameObject AddChild(string name)
        {
            GameObject go = new GameObject(name);
            go.transform.parent = transform;
            return go;
        }

        /// <summary>
        /// Stores the setup values. Of these, m_eMySide decides which warriors GetWarriorsPoses
        /// counts as the player's.
        /// </summary>
        public void InitBattle(bool bReplay, int iBattleType, int iMapId, bool bBuzhen, float fMapMinX, float fMapMaxX, float fSpeed, ESIDE eMySide)
        {
            m_bReplay = bReplay;
            m_iBattleType = iBattleType;
            m_iMapId = iMapId;
            m_bBuzhen = bBuzhen;
            m_fMapMinX = fMapMinX;
            m_fMapMaxX = fMapMaxX;
            m_fSpeed = fSpeed;
            m_eMySide = eMySide;
        }

        public Warriors GetWarriors()
        {
            return m_warriors;
        }

        public Geometries.ArrowManager GetArrowPoolScript()
        {
            return m_arrowPool;
        }

        public BfCameraController GetCameraCtrl()
        {
            return m_cameraCtrl;
        }

        Warrior Get(int id)
        {
            // Returns null for an unknown id. Every caller except GetWarriorCommander uses the
            // result directly, so the id must already be on the battlefield.
            return m_warriors.GetWarriorByGlobalID(id);
        }

        public void SetWarriorAction(int id, WarriorGroupAction action)
        {
            Get(id).PlayAction(action);
        }

        public void SetWarriorActionAudio(int id, string audioPath)
        {
            Get(id).m_audio.PlaySound(audioPath);
        }

        public void SetHand2HandTarget(int id, int targetId)
        {
            // Hand-to-hand attacks and tuji both go through Attack; they differ only in the action
            // played.
            Get(id).Attack(Get(targetId), WarriorGroupAction.GA_ATTACK);
        }

        public void SetShotTarget(int id, int targetId)
        {
            Get(id).Shoot(Get(targetId));
        }

        public void SetTuJi(int id, int targetId)
        {
            Get(id).Attack(Get(targetId), WarriorGroupAction.GA_TUJI);
        }

        public void SetYingJi(int id)
        {
            Get(id).PlayAction(WarriorGroupAction.GA_YINGJI);
        }

        public void SetCastingInfo(int id, bool bCasting, float fTime)
        {
            Warrior war = Get(id);
            war.m_bCasting = bCasting;
            war.m_fCastTime = fTime;
        }

        public void SetAssaultInfo(int id, float f1, int i2, float f3)
        {
            // The Assault, Back and Zhanfa infos are stored as object arrays in argument order.
            Get(id).m_assaultInfo = new object[] { f1, i2, f3 };
        }

        public void SetBackInfo(int id, float f1, float f2, float f3)
        {
            Get(id).m_backInfo = new object[] { f1, f2, f3 };
        }

        public void SetZhanfa(int id, bool b1, int i2, string s3, float f4)
        {
            Get(id).m_zhanfa = new object[] { b1, i2, s3, f4 };
        }

        public void SetWarriorFadeType(int id, int type)
        {
            Get(id).m_iFadeType = type;
        }

        // The warrior's commander, or null for an unknown warrior.
        public Warrior GetWarriorCommander(int id)
        {
            Warrior war = Get(id);
            // Also null when the warrior's commander id is not on the battlefield.
            return war == null ? null : Get(war.m_iCommanderId);
        }

        public void BindCircleToWarrior(int id, GameObject circle)
        {
            // The circle becomes a child at the warrior's origin, so it moves with the warrior.
            circle.transform.parent = Get(id).transform;
            circle.transform.localPosition = Vector3.zero;
        }

        public void AddFormation(int i1, int i2, int i3, int i4, string s5, string s6)
        {
            m_formations.Add(new object[] { i1, i2, i3, i4, s5, s6 });
        }

        public void SetColorAnim(bool bOn, Color color)
        {
            m_bColorAnim = bOn;
            m_colorAnim = color;
        }

        public void OnBattleStarted()
        {
            m_bStarted = true;
        }

        public void OnFrameEnd()
        {
            m_iFrame++;
        }

        // The side with warriors alive when the other has none, else -1.
        public int GetWinner()
        {
            bool attack = m_warriors.HasAlive(ESIDE.ES_ATTACK);
            bool defend = m_warriors.HasAlive(ESIDE.ES_DEFEND);
            // For example, attackers alive and defenders all dead gives 0; both sides alive, or
            // neither, gives -1.
            return attack == defend ? -1 : (int)(attack ? ESIDE.ES_ATTACK : ESIDE.ES_DEFEND);
        }

        public void PreloadFx(string name)
        {
            LoadFx(name);
        }

        GameObject LoadFx(string name)
        {
            GameObject prefab;
            // A name is loaded from Resources on first use, then served from the cache.
            if (!m_fxPrefabs.TryGetValue(name, out prefab))
            {
                prefab = m_fxPrefabs[name] = Resources.Load<GameObject>(name);
            }
            return prefab;
        }

        // An effect on the warrior (following it when bFollow); gives the effect's own delay.
        public float AddWarriorFx(int id, string name, bool bFollow, float lifeTime, bool bReverse, int sortOrder)
        {
            Warrior war = Get(id);
            BattleFx fx = AddFx(name, war.GetPos(), lifeTime, bReverse, sortOrder);
            fx.m_iWarriorId = id;
            if (bFollow)
            {
                // The effect is placed at the warrior's position when created. Setting the parent
                // keeps its world position, and from then on it moves with the warrior.
                fx.transform.parent = war.transform;
            }
            return fx.GetDelay();
        }

        // An effect on the ground at x, z.
        public float AddWarriorFx(string name, float lifeTime, bool bReverse, float x, float z)
        {
            // Ground effects keep warrior id 0 and sort order 0, so RemoveWarriorFx with id 0 also
            // matches them by name.
            return AddFx(name, new Vector3(x, 0, z), lifeTime, bReverse, 0).GetDelay();
        }

        BattleFx AddFx(string name, Vector3 pos, float lifeTime, bool bReverse, int sortOrder)
        {
            GameObject go = (GameObject)Instantiate(LoadFx(name));
            // The clone's name is reset to the effect name (Instantiate adds "(Clone)"), so
            // RemoveWarriorFx can match it by name.
            go.name = name;
            go.transform.parent = transform;
            go.transform.position = pos;
            BattleFx fx = go.AddComponent<BattleFx>();
            fx.m_fLifeTime = lifeTime;
            fx.m_bReverse = bReverse;
            fx.m_iSortOrder = sortOrder;
            return fx;
        }

        // Removes the warrior's effects of that name, or only the first when not bAll.
        public void RemoveWarriorFx(int id, string name, bool bAll)
        {
            // Inactive children are searched too. Destroy takes effect at the end of the frame, so
            // the loop over the returned array is not affected.
            foreach (BattleFx fx in GetComponentsInChildren<BattleFx>(true))
            {
                if (fx.m_iWarriorId == id && fx.name == name)
                {
                    Destroy(fx.gameObject);
                    if (!bAll)
                    {
                        return;
                    }
                }
            }
        }

        // Drops the warriors, effects, arrows and formations of the battle.
        public void Clear()
        {
            m_warriors.Clear();
            foreach (BattleFx fx in GetComponentsInChildren<BattleFx>(true))
            {
                Destroy(fx.gameObject);
            }
            // Only the pool's arrow list is emptied here.
            m_arrowPool.m_arrows.Clear();
            m_formations.Clear();
        }

        public void ReleaseResourceBeforeBattleResultUI()
        {
            Clear();
        }

        /// <summary>
        /// Together with the call before the result UI, this leaves nothing of the battle behind,
        /// cached effect prefabs included.
        /// </summary>
        public void ReleaseResourceAfterBattleResultUI()
        {
            m_fxPrefabs.Clear();
        }
    }
}
