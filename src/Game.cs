using System.Collections;
using UnityEngine;
using Battle;

/// <summary>
/// The client's root object in the start scene. Its start runs GameInit.Init as a coroutine, and
/// every system that needs a coroutine runs it on this object.
/// </summary>
public class Game : MonoBehaviour
{
    public static bool bHideSplash = false;

    static Game m_instance;

    public int m_iUID;

    public static Game Instance()
    {
        return m_instance;
    }

    void Awake()
    {
        m_instance = this;
        DontDestroyOnLoad(gameObject);
    }

    void Start()
    {
        StartCoroutine(Singleton<GameInit>.Instance().Init());
    }

    // ---- start-up and login (issue 4): LogUploader, StartLog, EndLog, IsResFirstDownloaded,
    // DebugPlayerId, OnUserLogout, UpdateServerInfoAgain

    // ---- login screen (issue 5): IsInitialized, InitLuaProcess, GetCurScene, LoadScene,
    // RequestUpdateGame

    public void LoadScene(ELevel level, bool force)
    {
        if (level == ELevel.LVL_Battle)
        {
            LoadBattleScene();
            return;
        }
        Application.LoadLevel("Start");
    }

    // ---- battle (issue 6): GetBattlefield, SendBattleException

    Battlefield m_battlefield;

    public Battlefield GetBattlefield()
    {
        return m_battlefield;
    }

    // The battle level has no scene file: its scene is built here around its Battlefield, which
    // goes with the next level loaded.
    void LoadBattleScene()
    {
        if (m_battlefield != null)
        {
            Destroy(m_battlefield.gameObject);
        }
        m_battlefield = new GameObject("Battlefield").AddComponent<Battlefield>();
    }

    // A battle script's error goes to the client log as "code|message|call stack".
    public void SendBattleException(int ret, string message, byte[] callStack)
    {
        LogUploader.AddContent(EClientLogType.ECLT_BATTLE_EXCEPTION, EClientDetailLogType.BattleException,
            ret + "|" + message + "|" + System.Text.Encoding.UTF8.GetString(callStack));
        LogUploader.Upload(EClientLogType.ECLT_BATTLE_EXCEPTION, EClientDetailLogType.BattleException);
    }
}
