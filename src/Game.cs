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

    // ---- battle (issue 6): GetBattlefield, SendBattleException
}
