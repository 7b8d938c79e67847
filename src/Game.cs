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

    public ClientLogUploader LogUploader = new ClientLogUploader();

    // A player id the login request asks for on a debug server; 0 for the account's own.
    public int DebugPlayerId;

    /// <summary>
    /// Whether update packages were downloaded once on this device (kept in PlayerPrefs); full
    /// packages are chosen only before that.
    /// </summary>
    public bool IsResFirstDownloaded
    {
        get { return PlayerPrefs.GetInt("RES_FIRST_DOWNLOADED", 0) == 1; }
        set { PlayerPrefs.SetInt("RES_FIRST_DOWNLOADED", value ? 1 : 0); }
    }

    // On the LAN (debug) environment the log is written; elsewhere it is off.
    public void StartLog()
    {
        Debug.logger.logEnabled = true;
    }

    public void EndLog()
    {
        Debug.logger.logEnabled = false;
    }

    /// <summary>
    /// The login server found the session invalid: sign out of the SDK and the game server, and
    /// reload the login view so the player signs in again.
    /// </summary>
    public void OnUserLogout()
    {
        Singleton<SdkInterface>.Instance().Logout();
        Singleton<SYSServerSystem>.Instance().Logout();
        MessageHelper.Broadcast(MessageName.MN_RELOAD_LOGIN_VIEW);
    }

    // Starts Init again; the count goes up first, so the old run stops at its next check.
    public void UpdateServerInfoAgain()
    {
        Singleton<GameInit>.Instance().IncreaseInitCount();
        StartCoroutine(Singleton<GameInit>.Instance().Init());
    }

    ELevel m_eCurScene = ELevel.LVL_Start;

    public bool IsInitialized
    {
        get { return Singleton<GameInit>.Instance().State == CLIENT_INIT_STATE.CIS_Init_Finish; }
    }

    // Percent of the script system's start-up; ScriptMgr.Init runs at once.
    public int InitLuaProcess
    {
        get { return Singleton<ScriptMgr>.Instance().initialized ? 100 : 0; }
    }

    public ELevel GetCurScene()
    {
        return m_eCurScene;
    }

    /// <summary>
    /// Loads the level's scene; the current one again only when forced.
    /// </summary>
    public void LoadScene(ELevel level, bool force)
    {
        if (level == m_eCurScene && !force)
        {
            return;
        }
        m_eCurScene = level;
        if (level == ELevel.LVL_Start)
        {
            // The start scene brings its own Game, whose start runs init again.
            Destroy(gameObject);
        }
        string name = null;
        switch (level)
        {
            case ELevel.LVL_Start:
                name = "Start";
                break;
            case ELevel.LVL_Battle:
                LoadBattleScene();
                return;
        }
        Application.LoadLevel(name);
    }

    // Sends the player to the installation package's page (download_url of the server list).
    public void RequestUpdateGame(int type)
    {
        Application.OpenURL(Singleton<GameCfgManager>.Instance().InstallationUrl);
    }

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
