/*
 * Drives the login screen: it mirrors the client start-up state machine (GameInit.State) into a
 * status label and a smoothed progress bar, reports start-up errors and download prompts in one
 * shared message box, and, once start-up is complete, shows the login, server-select, announcement
 * and user-agreement controls. Update runs every frame. Until m_bFinish is set it calls
 * _UpdateProcess, and afterwards it drives channel login roots and auto-login. While
 * m_bMsgBoxHasShow is true, _UpdateProcess does nothing until a confirm handler calls HideMsgBox.
 * Reload resets all of this state and runs from Start and on MN_RELOAD_LOGIN_VIEW. Every label
 * text comes from GetLocalString, so InitLocalStrings must run first.
 */
using System;
using UnityEngine;
using CMD;
using System.Collections;
using System.Collections.Generic;

using SdkSource = DebugType.LogSdkExtension.SdkSource;
public class UILoginViewNew : MonoBehaviour
{
    // 开始游戏按钮
    public GameObject m_kBtnLogin;
    // 选服按钮
    public GameObject m_kBtnSelectServer;
    // logo图片
    public UITexture m_kLogo;
    // 进度条
    public UISlider m_kSliderLoading;
    // 状态文字
    public UILabel m_kLabInitInfo;
    // 公告按钮
    public GameObject m_kBtnAnnouncement;
    // 公告按钮(退出登录)
    public GameObject m_kBtnAnnouncement2;
    // 公告
    private GameObject m_kAnnouncement;
    /// <summary>
    /// Set by ShowAnnoucement. If the announcement panel is closed by its own UI, this stays true,
    /// and Update uses that to bring back the login button that OnClickBtnAnnouncement hid.
    /// </summary>
    private bool m_bAnnouncement;
    // 选服界面
    private GameObject m_kSelectServer;
    public UILabel m_kLabSelectServerName;

    /// <summary>
    /// Re-read from the panel's active state on every click before toggling, so it is never the
    /// source of truth.
    /// </summary>
    private bool m_bShowServerList;

    /// <summary>
    /// Set by onInitFinish and cleared by Reload. It switches Update from progress handling to
    /// login handling.
    /// </summary>
    private bool m_bFinish = false;
    private bool m_bDownload = false;

    // 信息框
    public GameObject m_kMsgBox;
    public GameObject m_kBtnConfirm;
    public UILabel m_kLabMsgBox;
    public GameObject m_kUpgradeReward;
    public UILabel m_kLabUpgradeRewardNum;

    /// <summary>
    /// Set by ShowMsgBox and cleared by HideMsgBox. While it is true, _UpdateProcess returns at
    /// once, so an error or download prompt is shown once rather than every frame, and the bar
    /// freezes.
    /// </summary>
    private bool m_bMsgBoxHasShow;

    /// <summary>
    /// Latched by DisplayVersion once GameInit reports a revision. Reload clears it so the labels
    /// are written again.
    /// </summary>
    private bool m_bIsVersionDisplayed;
	public UILabel	m_kLblConfirm;
	public UILabel  m_kLblPkgVer;
	public UILabel  m_kLblRevision;

    // 多渠道
    public GameObject m_kLoginRoot;
    /// <summary>
    /// Root of the QQ/WeChat channel choice. It is toggled against m_kLoginRoot by
    /// updateYingyongbao.
    /// </summary>
    public GameObject m_kYingyongbaoRoot;
    public GameObject m_kQQLogin;
    public GameObject m_kWinXinLogin;

    /// <summary>
    /// Overwritten in Start. It is true for the FL_Yingyongbao and FL_WeChat channels.
    /// </summary>
    public bool m_bIsYingyongbao = false;
    public GameObject m_kLogoff;

    /// <summary>
    /// PlayerPrefs key. A missing key or the value 0 means the agreement has not yet been
    /// auto-shown on this install.
    /// </summary>
    private const string m_sUserAgreementKey = "pp2_m_sUserAgreementKey";

    // 用户协议
    public GameObject m_kBtnUserAgreement;
    public UILabel m_kLblUserAgreement;
    public UIToggle m_kToggleUserAgreement;
    public GameObject m_kRootUserAgreement;     //  用户协议公告相关按钮
    private GameObject m_kUserAgreement;

    public UILabel m_kLblNotice;
    public UILabel m_kLblEnter;
    public UILabel m_kLblAnnoucement1;
    public UILabel m_kLblAnnoucement2;
    public UILabel m_kLblLogoff;

    public GameObject m_kFxCircle;

    /// <summary>
    /// Handle of the running WaitForLogin, so that a second login click or Reload can stop it
    /// first.
    /// </summary>
    private Coroutine m_kWaitCoroutine;

    /// <summary>
    /// True only on the first launch, per PlayerPrefs. It is cleared after the agreement is
    /// auto-opened, or when the ini config hides the agreement.
    /// </summary>
    private bool m_bNeedShowUserAgreement;

	/// <summary>
	/// Map from key to text, filled by InitLocalStrings from the "Strings" text resource and read
	/// by GetLocalString.
	/// </summary>
	Dictionary<string, string> m_kConstStrings = new Dictionary<string, string>();

    void Start()
    {
        UIEventListener.Get(m_kBtnLogin).onClick += OnLogin;

        UIEventListener.Get(m_kBtnSelectServer).onClick += OnClickServerList;

        UIEventListener.Get(m_kBtnAnnouncement).onClick += OnClickBtnAnnouncement;
        UIEventListener.Get(m_kBtnAnnouncement2).onClick += OnClickBtnAnnouncement;

        UIEventListener.Get(m_kQQLogin).onClick += OnClickQQLogin;
        UIEventListener.Get(m_kWinXinLogin).onClick += OnClickWeiXinLogin;
        UIEventListener.Get(m_kLogoff).onClick += OnClickLogoff;

        UIEventListener.Get(m_kBtnUserAgreement).onClick += OnClickUserAgreement;
        EventDelegate.Add(m_kToggleUserAgreement.onChange, OnUserAgreementChange);

        // Reload parses the strings before any GetLocalString call below. Without it every label
        // would read "N/A".
        Reload();

        // 获取滚动公告内容
        m_bNeedShowUserAgreement = PlayerPrefs.GetInt(m_sUserAgreementKey, 0) == 0;
        if (m_bNeedShowUserAgreement) {
            PlayerPrefs.SetInt(m_sUserAgreementKey, 1);
        }

        var kBuilder = new System.Text.StringBuilder();
        // Joins keys Notice1 to Notice4 with newlines and stops at the first missing key. For
        // example, if Notice1 and Notice2 exist but Notice3 does not, the text is both lines and
        // Notice4 is ignored. If Notice1 is missing, the label is empty.
        for (int i = 1; i < 5; ++i)
        {
            string str = GetLocalString("Notice" + i);
            if (!str.Equals("N/A"))
            {
                if (i > 1)
                {
                    kBuilder.Append("\n");
                }
                kBuilder.Append(str);
            } else {
                break;
            }
        }
        m_kLblNotice.text = kBuilder.ToString();

        m_kLblEnter.text = GetLocalString("EnterGame");
        m_kLblAnnoucement1.text = GetLocalString("Annoucement");
        m_kLblAnnoucement2.text = GetLocalString("Annoucement");
        m_kLblLogoff.text = GetLocalString("LogOff");
        m_kLblUserAgreement.text = GetLocalString("UserAgreement");

        // The WeChat channel is handled like Yingyongbao, with the QQ/WeChat choice root and the
        // logoff button.
        m_bIsYingyongbao = Singleton<SdkInterface>.Instance().Data.ChannelType == SdkSource.FL_Yingyongbao;
        if (!m_bIsYingyongbao)
        {
            m_bIsYingyongbao = Singleton<SdkInterface>.Instance().Data.ChannelType == SdkSource.FL_WeChat;
        }


        AudioPlayer.Instance().Play(AUDIO_TYPE.AT_LOGIN_BGM, "Audio/City/audio_Login", true, 1f, null);
        // Each listener here is removed in OnDestroy with the same delegate. Keep the two lists
        // paired.
        MessageHelper.AddListener(MessageName.MN_RELOAD_LOGIN_VIEW, Reload);
        MessageHelper.AddListener(MessageName.MN_SELECT_SERVER, OnSelectServer);
        MessageHelper.AddListener(MessageName.MN_NOTIFY_UPDATE_UAB, OnServerNotifyUpdateUAB);
        MessageHelper.AddListener<int>(MessageName.MN_NOTIFY_LOGIN_FAIL,OnPhpResponseErr);

        // 每隔10秒去cmm 询问公告状态
        StartCoroutine(checkCmmState());

        RenderUtility.LoadUITexture(m_kLogo, "UI/Texture/Logo/Logo", RenderUtility.MATERIALTYPE.MT_UNLIT_TRANSPARENT_COLORED, null, false);
    }

    void OnDestroy()
    {
        // Releases the looping BGM started in Start and unregisters every message listener added
        // there.
        AudioPlayer.Instance().Release((int)AUDIO_TYPE.AT_LOGIN_BGM);

        MessageHelper.RemoveListener(MessageName.MN_RELOAD_LOGIN_VIEW, Reload);
        MessageHelper.RemoveListener(MessageName.MN_SELECT_SERVER, OnSelectServer);
        MessageHelper.RemoveListener(MessageName.MN_NOTIFY_UPDATE_UAB, OnServerNotifyUpdateUAB);
        MessageHelper.RemoveListener<int>(MessageName.MN_NOTIFY_LOGIN_FAIL,OnPhpResponseErr);
    }

    void Update()
    {
        // Runs every frame in every state, so the LAN command window and the version labels appear
        // as soon as their data exists.
        OnConnectToLan();

        DisplayVersion();

        if (m_bFinish)
        {
            updateYingyongbao();
            updateLogin();

            // Detects an announcement that was closed by the panel itself rather than through
            // ShowAnnoucement, and restores the login button.
            if (m_bAnnouncement && m_kAnnouncement != null && !m_kAnnouncement.activeSelf && m_kBtnLogin != null)
            {
                m_bAnnouncement = false;
                m_kBtnLogin.SetActive(true);
            }

            //新版app第一次登陆的时候才会弹出该对话框，并置为false，打开本窗口的按钮通过启动设置显示
            if (!m_bIsYingyongbao && m_kAnnouncement != null && !m_kAnnouncement.activeSelf && m_bNeedShowUserAgreement) {
                OnClickUserAgreement(m_kBtnUserAgreement);
                m_bNeedShowUserAgreement = false;
            }
        }
        else
        {
            _UpdateProcess();
        }

        // Escape closes the topmost open panel in this priority: announcement, then server list,
        // then agreement. Only when none is open does it ask Lua to confirm quitting.
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            if (m_kAnnouncement != null && m_kAnnouncement.activeSelf)
            {
                m_kAnnouncement.SetActive(false);
            }
            else if(m_kSelectServer !=null && m_kSelectServer.activeSelf)
            {
                m_kSelectServer.SetActive(false);
            }
            else if (m_kUserAgreement != null && m_kUserAgreement.activeSelf) {
                m_kUserAgreement.SetActive(false);
            }
            else
            {
                Singleton<ScriptMgr>.Instance().CallLua("confirm_quit", new object[0]);
            }
                
        }
    }

    /// <summary>
    /// 刷新界面显示
    /// </summary>
    private void DisplayVersion()
    {
        // Does nothing until GameInit has a non-empty SvnVersion, then writes both labels once.
        if (m_bIsVersionDisplayed)
        {
            return;
        }

        if (string.IsNullOrEmpty(Singleton<GameInit>.Instance().SvnVersion))
        {
            return;
        }

        var svn = ResourceMgr.LoadText("PV");
        m_kLblPkgVer.text = GetLocalString("PackageVersion") + Singleton<GameInit>.Instance().BuildInVersion.VersionString;
        m_kLblRevision.text = GetLocalString("Revision") + svn + "-" + Singleton<GameInit>.Instance().SvnVersion;

        m_bIsVersionDisplayed = true;
    }

    /// <summary>
    /// Last GameInit state seen. Comparing against it makes the label and target update only on
    /// transitions.
    /// </summary>
    private CLIENT_INIT_STATE m_nInitState = CLIENT_INIT_STATE.CIS_Start;
    /// <summary>
    /// Both values are in percent, 0 to 100. The slider shows m_fCurProgress / 100, and
    /// m_fTarProgress is the point the bar eases toward.
    /// </summary>
    private float m_fCurProgress = 0;
    private float m_fTarProgress = 0;

    /// <summary>
    /// Once the reopen dialog has been shown, the polling coroutine stops acting.
    /// </summary>
    private bool isCmmOpenDialogShowed = false;

    /// <summary>
    /// Auto-open of the announcement happens once per Reload.
    /// </summary>
    private bool m_bIsAutoAnnoucementShowed = false;

    void _UpdateProcess()
    {
        if (m_bMsgBoxHasShow)
        {
            return;
        }

        // Fixed targets: GetServerInfo 10 (it also resets the bar to 0), GetAnnouncement 15,
        // CheckVersion 20, DownloadUabList 25, and finish 100. Download maps to 25–70 and
        // InitSystem to 70–100 below. The bar only moves while current is below target, so a lower
        // target leaves it where it is.
        if (m_nInitState != Singleton<GameInit>.Instance().State)
        {
            Debug.Log(string.Format("login view: {0} -> {1}.", m_nInitState, Singleton<GameInit>.Instance().State));

            m_nInitState = Singleton<GameInit>.Instance().State;

            switch (Singleton<GameInit>.Instance().State)
            {
                case CLIENT_INIT_STATE.ExtractAssets:
                    m_kLabInitInfo.text = GetLocalString("ExtractAssets");
                    break;
                case CLIENT_INIT_STATE.GetServerInfo:
                    m_fCurProgress = 0;
                    m_fTarProgress = 10;
                    m_kLabInitInfo.text = GetLocalString("GetServerInfo");
                    break;
                case CLIENT_INIT_STATE.CheckVersion:  
                    m_fTarProgress = 20;
                    m_kLabInitInfo.text = GetLocalString("CheckVersion");
                    break;
                case CLIENT_INIT_STATE.DownloadUabList:   
                    m_fTarProgress = 25;
                    m_kLabInitInfo.text = GetLocalString("DownloadUabList");
                    break;
                case CLIENT_INIT_STATE.DownloadUab:
                    m_kLabInitInfo.text = GetLocalString("DownloadingUab");
                    break;
                case CLIENT_INIT_STATE.DecompressUab:
                    m_kLabInitInfo.text = GetLocalString("DecompressingUab");
                    break;
                case CLIENT_INIT_STATE.GetAnnouncement:  
                    m_fTarProgress = 15;
                    m_kLabInitInfo.text = GetLocalString("GetAnnouncement");
                    break;
                case CLIENT_INIT_STATE.InitSystem:
                    m_kLabInitInfo.text = GetLocalString("InitSystem");
                    break;
                case CLIENT_INIT_STATE.CIS_Init_Finish:
                    m_kLabInitInfo.text = GetLocalString("InitSystem");
                    m_fTarProgress = 100;
                    break;
            }

            if (!m_bIsProgressBarShowed)
            {
                // Relies on the enum order: states after EnterGame, or the finished state, reveal the
                // bar. Earlier states show only the text.
                if (m_nInitState > CLIENT_INIT_STATE.EnterGame || m_nInitState == CLIENT_INIT_STATE.CIS_Init_Finish)
                {
                    m_bIsProgressBarShowed = true;
                    m_kSliderLoading.gameObject.SetActive(true);
                }
            }
        }

        // m_fCurProgress only grows while the bar is visible, so this fires after the bar appears
        // and passes 10%.
        if (m_fCurProgress > 10 && !m_bIsAutoAnnoucementShowed)
        {
            m_bIsAutoAnnoucementShowed = true;

            ShowAnnoucement(true);

            m_kBtnAnnouncement.SetActive(true);
            m_kBtnAnnouncement2.SetActive(true);
        }

        // 是否需要提示下载
        if (Singleton<GameInit>.Instance().IsAskingToConfirmDownload)
        {
            // Remaining bytes are shown in K, or in M when above 1024 K. For example, 5,242,880
            // bytes is 5120 K, shown as "5.0M", and 512,000 bytes is 500 K, shown as "500.0K".
            var totalNeedToDownload = Singleton<GameInit>.Instance().GetDownloadDesc().TotalDownloadableSize - Singleton<GameInit>.Instance().GetDownloadDesc().CurrentDownloadSize;
            string size_mark = totalNeedToDownload * 1.0 / 1024 > 1024 ? "M" : "K";
            double total_size = totalNeedToDownload * 1.0 / 1024 > 1024 ? totalNeedToDownload * 1.0 / 1024 / 1024 : totalNeedToDownload * 1.0 / 1024;

            ShowMsgBox(string.Format(GetLocalString("NeedUpdateUab"), string.Format("{0:N1}{1}", total_size, size_mark)), true, GetLocalString("Confirm"), onClickConfirmToDownload);
        }

        // 处理网络断线重连问题，external error
        if (Singleton<GameInit>.Instance().ErrorState != CLIENT_INIT_ERROR_STATE.None)
        {
            switch (Singleton<GameInit>.Instance().ErrorState)
            {
                case CLIENT_INIT_ERROR_STATE.FailedToAccessEntrance:
                case CLIENT_INIT_ERROR_STATE.FailedToAccessV:
                case CLIENT_INIT_ERROR_STATE.ZeroVersionInV:
                case CLIENT_INIT_ERROR_STATE.FailedToDownloadResList:
                case CLIENT_INIT_ERROR_STATE.FailedToDownloadRes:
                    // The numeric error code is put into the text so the failing step can be told
                    // apart.
                    ShowMsgBox(string.Format(GetLocalString("GetServerInfoFail"), (int)Singleton<GameInit>.Instance().ErrorState), true, GetLocalString("Retry"), onClickConfirmToInitAgain);
                    break;
                case CLIENT_INIT_ERROR_STATE.VersionOld:
                    ShowMsgBox(GetLocalString("VersionOld"), true, GetLocalString("ConfirmUpgrade"), onClickConfirmToUpgrade);
                    break;
                case CLIENT_INIT_ERROR_STATE.VersionNew:
                    ShowMsgBox(GetLocalString("VersionNew"), true, GetLocalString("Confirm"), onClickConfirmToUpgrade);
                    break;
                case CLIENT_INIT_ERROR_STATE.MinorVersionOld:
                    ShowMsgBox(GetLocalString("VersionOld"), true, GetLocalString("ConfirmUpgrade"), onClickConfirmToUpgrade);
                    break;
                case CLIENT_INIT_ERROR_STATE.FailedToAnalyzeLua:
                    ShowMsgBox(string.Format(GetLocalString("InitSystemFail"), Singleton<GameInit>.Instance().AnalyzeError), true, GetLocalString("Confirm"), onClickQuit);
                    break;
                case CLIENT_INIT_ERROR_STATE.WriteDownloadFileFailed:
                    ShowMsgBox(string.Format(GetLocalString("WriteDownloadFileFailed"), Singleton<GameInit>.Instance().AnalyzeError), true, GetLocalString("Confirm"), onClickQuit);
                    break;
                case CLIENT_INIT_ERROR_STATE.LackOfSpace:
                    ShowMsgBox(string.Format(GetLocalString("LackOfSpace"), Singleton<GameInit>.Instance().AnalyzeError), true, GetLocalString("Confirm"), onClickConfirm);
                    break;
            }
        }
        else
        {
            // Per-frame progress text for the states that report a percentage or a size. It runs
            // only while there is no error.
            if (m_nInitState == CLIENT_INIT_STATE.ExtractAssets)
            {
                m_kLabInitInfo.text = GetLocalString("ExtractAssets") + Singleton<GameInit>.Instance().UnpackPercent + "%";
            }
            else if (m_nInitState == CLIENT_INIT_STATE.DownloadUab)
            {
                // Example: 2 MB of 8 MB downloaded gives a fraction of 0.25 and a target of 25 +
                // 45 × 0.25 = 36.25. When the file counts match, the fraction is forced to 1,
                // giving a target of 70. The size text is left out when the total size is 0.
                desc = Singleton<GameInit>.Instance().GetDownloadDesc();
                // 25-70的进度条为下载资源包的进度
                float downloadedFraction = 0;
                if (desc.DownloadedCount == desc.TotalDownloadableCount)
                {
                    downloadedFraction = 1;
                }
                else
                {
                    downloadedFraction = (float)desc.CurrentDownloadSize / (float)desc.TotalDownloadableSize;
                }

                m_fTarProgress = 25 + 45 * downloadedFraction;
                string sizeText = string.Empty;
                if (desc.TotalDownloadableSize > 0)
                {
                    sizeText = string.Format("{0}K/{1}K", Mathf.FloorToInt(desc.CurrentDownloadSize / 1024.0f), Mathf.FloorToInt(desc.TotalDownloadableSize / 1024.0f));
                }
                
                m_kLabInitInfo.text = GetLocalString("DownloadingUab") + sizeText;
            }
            else if (m_nInitState == CLIENT_INIT_STATE.DecompressUab)
            {
                m_kLabInitInfo.text = GetLocalString("DecompressingUab") + Singleton<GameInit>.Instance().UnpackPercent + "%";
            }
            else if (m_nInitState == CLIENT_INIT_STATE.InitSystem)
            {
                // Each unit of InitLuaProcess adds 0.3 on top of 70. For example, 50 gives 85.
                m_fTarProgress = 70 + Game.Instance().InitLuaProcess * 0.3f;
            }

            if (m_bIsProgressBarShowed)
            {
                // Speed is in percent per second. It is 25 by default, 10 when within 10 of the
                // target, and 5 when within 5, though the finish state always uses 25. For
                // example, a gap of 8 moves at 10/s. The clamp below stops overshoot.
                if (m_fCurProgress < m_fTarProgress)
                {
                    float speed = 25;
                    if (m_nInitState != CLIENT_INIT_STATE.CIS_Init_Finish)
                    {
                        float dis = m_fTarProgress - m_fCurProgress;
                        if (dis < 5)
                        {
                            speed = 5;
                        }
                        else if (dis < 10)
                        {
                            speed = 10;
                        }
                    }

                    m_fCurProgress += Time.smoothDeltaTime * speed;
                    if (m_fCurProgress > m_fTarProgress)
                    {
                        m_fCurProgress = m_fTarProgress;
                    }
                    m_kSliderLoading.value = m_fCurProgress / 100f;
                }

                // onInitFinish runs only after the visible bar has actually reached 100 in the
                // finish state, and m_bFinish keeps it from running twice.
                if (m_fCurProgress >= 100 && m_nInitState == CLIENT_INIT_STATE.CIS_Init_Finish && !m_bFinish)
                {
                    onInitFinish();
                }
            }
        }
    }

    /// <summary>
    /// For channel builds, it switches between the channel choice and the normal login root
    /// according to the SDK login state. The choice root only appears after the announcement has
    /// been loaded and closed, and stays hidden while m_kAnnouncement is null.
    /// </summary>
    private void updateYingyongbao()
    {
        if (m_bIsYingyongbao)
        {
            if (Singleton<SdkInterface>.Instance().IsLogined())
            {
                if (m_kYingyongbaoRoot.activeSelf)
                {
                    m_kYingyongbaoRoot.SetActive(false);
                }

                if (!m_kLoginRoot.activeSelf)
                {
                    m_kLoginRoot.SetActive(true);
                }

                if (m_bNeedShowUserAgreement)
                {
                    OnClickUserAgreement(m_kBtnUserAgreement);
                    m_bNeedShowUserAgreement = false;
                }
            }
            else
            {
                if (!m_kYingyongbaoRoot.activeSelf && m_kAnnouncement != null && !m_kAnnouncement.activeSelf)
                {
                    m_kYingyongbaoRoot.SetActive(true);
                }

                if (m_kLoginRoot.activeSelf)
                {
                    m_kLoginRoot.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// IsAutoLogin is cleared before calling Login, so this fires once, on the first frame the SDK
    /// reports a login.
    /// </summary>
    private void updateLogin()
    {
        if (Singleton<SYSLogin>.Instance().IsAutoLogin)
        {
            if (Singleton<SdkInterface>.Instance().IsLogined())
            {
                Singleton<SYSLogin>.Instance().IsAutoLogin = false;
                Singleton<SYSLogin>.Instance().Login(0, true);
            }
        }
    }

    /// <summary>
    /// Polls the remote state only while the game is initialized, on the start scene, and the
    /// current connection is in maintenance. Once the remote JSON reports another state, it shows
    /// the reopen dialog once.
    /// </summary>
    private IEnumerator checkCmmState()
    {
        while (true)
        {
            if (Game.Instance().IsInitialized && Game.Instance().GetCurScene() == ELevel.LVL_Start && isCmmOpenDialogShowed==false )
            {
                // CMM未开放
                var _state = Singleton<SYSServerSystem>.Instance().GetConnectionInfo().state;
                // Polling happens only while the current connection state is maintenance. Any other
                // state from the remote JSON means the server is open again.
                if (_state == (int)ESErverStatusType.MAINTAIN)
                {
                    using (var hd = new HttpDownloader())
                    {
                        // The downloader is disposed when the using block ends, after the text has
                        // been read.
                        yield return hd.Download(Singleton<GameCfgManager>.Instance().getUrl("cmm_state_url"), false);
                        if (hd.IsDone == true && hd.GetDataAsText() != string.Empty)
                        {
                            var root = LitJson.JsonMapper.ToObject(hd.GetDataAsText());
                            var state = (int)root["state"];
                            if (state != (int)ESErverStatusType.MAINTAIN)
                            {
                                // The confirm button reloads the start scene. The announcement and
                                // server list are closed so the box is not hidden behind them.
                                ShowMsgBox(GetLocalString("CmmOpen"), true, GetLocalString("Confirm"), OnClickReloadScene);
                                ShowAnnoucement(false);
                                ShowSelectServers(false);

                                isCmmOpenDialogShowed = true;
                            }
                        }
                    }
                }
            }

            yield return new WaitForSeconds(10);
        }
    }

    /// <summary>
    /// Called only from _UpdateProcess when the bar reaches 100 in the finish state. It hides the
    /// progress UI and reveals the login controls.
    /// </summary>
    void onInitFinish()
    {
        m_bFinish = true;

        m_kLabInitInfo.text = string.Empty;

        var _state = Singleton<SYSServerSystem>.Instance().GetConnectionInfo().state;
        if (_state == (int)ESErverStatusType.MAINTAIN)
        {
            Singleton<SYSServerSystem>.Instance().ResetServerState((int)ESErverStatusType.MAINTAIN);
        }

        m_kSliderLoading.gameObject.SetActive(false);
        m_kLabInitInfo.text = string.Empty;
        m_kBtnLogin.SetActive(true);
        m_kBtnSelectServer.SetActive(true);
        m_kBtnAnnouncement.SetActive(true);
        m_kBtnAnnouncement2.SetActive(true);
        InitSelectedServer();

        bool isShow = true;

        // A non-zero login/hide_user_agreement ini value hides the agreement controls and cancels
        // the first-launch popup.
        int hideUserAgreement = Singleton<UT_IniConfigSystem>.Instance().GetIntValue("login", "hide_user_agreement", 0);
        if(hideUserAgreement != 0)
        {
            isShow = false;
            m_bNeedShowUserAgreement = false;
        }

        m_kRootUserAgreement.SetActive(isShow);

        m_bFinish = true;


        // Both roots are hidden here. On the next frame, updateYingyongbao shows whichever one
        // matches the SDK login state.
        if (m_bIsYingyongbao)
        {
            m_kYingyongbaoRoot.SetActive(false);
            m_kLoginRoot.SetActive(false);
            m_kLogoff.SetActive(true);
        }
    }

    /// <summary>
    /// Picks the saved server id, falls back to the default id, and otherwise shows a placeholder.
    /// SelectServerID is set only when a server is found.
    /// </summary>
    void InitSelectedServer()
    {
        // change to enter last game server
        int gameServerId = Singleton<ConfigSystem>.Instance().GetInt(ConfigSystem.ConfigType.Account_GameServerID);
        OneServerInfo tmpServerInfo = Singleton<SYSServerSystem>.Instance().GetServerInfo(gameServerId);
        if (tmpServerInfo == null)
        {
            tmpServerInfo = Singleton<SYSServerSystem>.Instance().GetServerInfo(Singleton<SYSServerSystem>.Instance().DefaultServerId);
        }

        if (tmpServerInfo != null)
        {
            m_kLabSelectServerName.text = tmpServerInfo.name;
            Singleton<SYSServerSystem>.Instance().SelectServerID = tmpServerInfo.id;
        }
        else
        {
            m_kLabSelectServerName.text = GetLocalString("SelectServer");
        }
    }

    /// <summary>
    /// 检查登录条件是否满足
    /// </summary>
    /// <returns>true:可以继续进行登录 false:不满足登录条件</returns>
    private bool _CheckCanLogin()
    {
        //------------------------------------------------
        // 所有的登陆的入口都要检查是否初始化完毕
        if (!Game.Instance().IsInitialized)
        {
            // Returns silently with no message box.
            return false;
        }

        //------------------------------------------------
        // 登陆的入口要检查是否同意协议
        if (!m_kToggleUserAgreement.value)
        {
            ShowMsgBox(GetLocalString("NeedUserAgreement"), true, GetLocalString("Confirm"), onClickConfirm);
            return false;
        }
        // Recorded only once the agreement check passes, even if the maintenance check then
        // rejects the login.
        m_fLastLoginTime = Time.time;

        // 如果被维护
        OneServerInfo selectServer = Singleton<SYSServerSystem>.Instance().GetServerInfo(Singleton<SYSServerSystem>.Instance().SelectServerID);
        // On a LAN connection (BeConnectLan), servers in maintenance can still be entered.
        if (selectServer != null && selectServer.state == (int)ESErverStatusType.MAINTAIN && !Singleton<SYSServerSystem>.Instance().BeConnectLan)
        {
            ShowMsgBox(GetLocalString("ServerMantainance"), true, GetLocalString("Confirm"), onClickConfirm);
            return false;
        }

        return true;
    }

    #region UI_CALLBACK
    /// <summary>
    /// Order: run the checks, lock the button for 2 s, start the wait effect if the SDK is already
    /// logged in, then set auto-login and log in.
    /// </summary>
    void OnLogin(GameObject go)
    {
        Debug.Log("OnLogin Click");

        // 开始登陆前的各项检查
        if (!_CheckCanLogin())
        {
            return;
        }

        // 登陆按钮禁用两秒，防止重复点击
        StartCoroutine(DisableBtnLogin());

        // SDK已登录时显示等待特效
        if (Singleton<SdkInterface>.Instance().IsLogined()) {
            // Only one WaitForLogin runs at a time, so its timeout is measured from the latest
            // click.
            if (m_kWaitCoroutine != null) {
                StopCoroutine(m_kWaitCoroutine);
            }
            m_kWaitCoroutine = StartCoroutine(WaitForLogin());
        }

        // While IsAutoLogin is set, updateLogin calls Login again on the first frame the SDK
        // reports a login, then clears the flag.
        Singleton<SYSLogin>.Instance().IsAutoLogin = true;
        Singleton<SYSLogin>.Instance().Login(0, true);
    }

    void OnClickServerList(GameObject go)
    {
        // The list also closes itself (a pick, its close button), so its shown state is read here.
        m_bShowServerList = m_kSelectServer != null && m_kSelectServer.activeSelf;
        _SetShowServerList(!m_bShowServerList);
    }

    void _SetShowServerList(bool bShow)
    {
        ShowSelectServers(bShow);
    }

    /// <summary>
    /// Hides the login button and channel root. Update restores the login button after the panel
    /// closes.
    /// </summary>
    void OnClickBtnAnnouncement(GameObject go)
    {
        ShowAnnoucement(true);
        m_kBtnLogin.SetActive(false);
        m_kYingyongbaoRoot.SetActive(false);
    }

    /// <summary>
    /// Clearing the flag stops the prompt from coming back, and hiding the box lets _UpdateProcess
    /// run again.
    /// </summary>
    void onClickConfirmToDownload(GameObject go)
    {
        Singleton<GameInit>.Instance().IsAskingToConfirmDownload = false;
        HideMsgBox();
    }

    /// <summary>
    /// The box stays up, so progress handling stays frozen.
    /// </summary>
    void onClickConfirmToUpgrade(GameObject go)
    {
		Game.Instance().RequestUpdateGame(0);
    }

    /// <summary>
    /// Resets the resource URL and error, hides the box, then restarts the server-info request, in
    /// that order.
    /// </summary>
    void onClickConfirmToInitAgain(GameObject go)
    {
        Singleton<GameInit>.Instance().ResetResourceUrl();
        Singleton<GameInit>.Instance().ErrorState = CLIENT_INIT_ERROR_STATE.None;
        HideMsgBox();

        Game.Instance().UpdateServerInfoAgain();
    }

    /// <summary>
    /// Also used for non-error boxes, such as the agreement and maintenance boxes. There, clearing
    /// ErrorState has no effect.
    /// </summary>
    void onClickConfirm(GameObject go)
    {
        Singleton<GameInit>.Instance().ErrorState = CLIENT_INIT_ERROR_STATE.None;
        HideMsgBox();
    }

    void onClickQuit(GameObject go)
    {
        Application.Quit();
    }

    // qq的渠道登录
    void OnClickQQLogin(GameObject go)
    {
        // Same checks as OnLogin, then an SDK alternative login with the argument "qq".
        if (!_CheckCanLogin())
        {
            return;
        }

        Singleton<SdkInterface>.Instance().CallSdkMethod(DebugType.LogSdkExtension.SdkExtensionMethod.LoginAlternative, "qq");
    }

    // 微信的渠道登录
    void OnClickWeiXinLogin(GameObject go)
    {
        if (!_CheckCanLogin())
        {
            return;
        }

        // As the QQ handler, but with the argument "wx".
        Singleton<SdkInterface>.Instance().CallSdkMethod(DebugType.LogSdkExtension.SdkExtensionMethod.LoginAlternative, "wx");
    }

    void OnClickLogoff(GameObject go)
    {
        // Once the SDK reports a logout, updateYingyongbao shows the channel choice root again.
        Singleton<SdkInterface>.Instance().Logout();
    }

    void OnClickReloadScene(GameObject go)
    {
        Game.Instance().LoadScene(ELevel.LVL_Start, true);
    }

    #endregion
	/// <summary>
	/// 初始化本地化字符串
	/// </summary>
	private void InitLocalStrings()
	{
		// Cleared first so a Reload does not keep stale keys. Each line is "key|text": extra
		// fields are ignored, lines without '|' are skipped, and the first occurrence of a key
		// wins. For example, "EnterGame|Start|x" maps EnterGame to "Start".
		m_kConstStrings.Clear();
		
		string strings = ResourceMgr.LoadText("Strings");
		if (!string.IsNullOrEmpty(strings))
		{
			System.IO.StringReader reader = new System.IO.StringReader(strings);
			string line = null;
			char[] arraySeparator = { '|' };
			while ((line = reader.ReadLine()) != null)
			{
				if (!string.IsNullOrEmpty(line))
				{
					string[] tokens = line.Split(arraySeparator);
					if (tokens.Length >= 2 && !m_kConstStrings.ContainsKey(tokens[0]))
					{
						m_kConstStrings.Add(tokens[0], tokens[1]);
					}
				}
			}
		}
	}

	/// <summary>
	/// 获取本地化字符串
	/// </summary>
	public string GetLocalString(string key)
	{
		if (m_kConstStrings != null && m_kConstStrings.ContainsKey(key))
		{
			// A literal backslash-n in the resource becomes a real newline. A missing key returns
			// "N/A", which Start treats as the end of the notice list.
			return m_kConstStrings[key].Replace("\\n", "\n");
		}
		return "N/A";
	}

    /// <summary>
    /// Static, so it is shared by every instance of this view. The command window is loaded only
    /// while this reference is null and a LAN connection exists.
    /// </summary>
    static GameObject m_kCommandObj = null;
    void OnConnectToLan()
    {
        // ConnectLan时打开Command窗口
        if (m_kCommandObj == null && Singleton<SYSServerSystem>.Instance().BeConnectLan)
        {
            m_kCommandObj = ResourceMgr.LoadUIResources("UI/Prefab/UI_Command_Prefab", false);
        }
    }

    #region LOGIN_COROUTINE
    IEnumerator DisableBtnLogin()
    {
        // The lock applies only when the button has both a UITexture and a BoxCollider. Otherwise
        // the coroutine ends at once.
        UITexture _btn_tex = m_kBtnLogin.GetComponent<UITexture>();
        BoxCollider _btn_collider = m_kBtnLogin.GetComponent<BoxCollider>();
        if (_btn_tex != null && _btn_collider != null)
        {
            // 设置不可点击
            _btn_collider.enabled = false;

            // 延迟2s再恢复
            yield return new WaitForSeconds(2);
            _btn_collider.enabled = true;
        }
    }

    /// <summary>
    /// Incremented on each MN_NOTIFY_UPDATE_UAB. WaitForLogin snapshots it so that any change
    /// counts as a reply from the server.
    /// </summary>
    int m_iNotifyUpdateUABTimes;

    /// <summary>
    /// 登陆验证时特效（前提：网络正常，sdk登陆正常）
    /// 如果5秒内还没有收到更新uab的通知，就弹框提示连接服务器失败
    /// </summary>
    /// <returns></returns>
    IEnumerator WaitForLogin()
    {
        // After a 0.4 s delay the spinner shows, unless a box is already up or a reply has
        // arrived. It then spins for up to 5 s. If neither happens by then, a ConnectServerFail
        // box appears, about 5.4 s after the click.
        var stamp = m_iNotifyUpdateUABTimes;

        yield return new WaitForSeconds(0.4f);
        if (m_kMsgBox.activeSelf || stamp != m_iNotifyUpdateUABTimes)
        {
            yield break;
        }
        m_kFxCircle.SetActive(true);

        var cur_time = Time.time;
        while (Time.time - cur_time < 5.0f && !m_kMsgBox.activeSelf && stamp == m_iNotifyUpdateUABTimes)
        {
            yield return null;
        }
        m_kFxCircle.SetActive(false);

        if ( stamp == m_iNotifyUpdateUABTimes && !m_kMsgBox.activeSelf)
        {
            ShowMsgBox(GetLocalString("ConnectServerFail"), true, GetLocalString("Confirm"), HideMsgBox);
        }
    }
    #endregion

    #region UI_STATE
    void HideMsgBox(GameObject go)
    {
        HideMsgBox();
    }

    /// <summary>
    /// There is one shared box. Assigning onClick with = replaces the previous handler, so only the
    /// latest confirm action fires. With bConfirm false, the button is hidden and only other code
    /// can close the box.
    /// </summary>
    void ShowMsgBox(string strContent, bool bConfirm = false, string strConfirm = "", UIEventListener.VoidDelegate confirmDelegate = null)
    {
        m_bMsgBoxHasShow = true;
        m_kLabMsgBox.text = strContent;
        if (bConfirm)
        {
            m_kLblConfirm.text = strConfirm;
            UIEventListener.Get(m_kBtnConfirm).onClick = confirmDelegate;
        }
        m_kBtnConfirm.SetActive(bConfirm);

        // 版本不匹配的时候显示体验服领取奖励的提示
        if (Singleton<GameInit>.Instance().ErrorState == CLIENT_INIT_ERROR_STATE.VersionOld)
        {
            m_kLabUpgradeRewardNum.text = GetLocalString("VersionUpgradeReward");
            m_kUpgradeReward.SetActive(true);
        }

        m_kMsgBox.SetActive(true);
    }

    void HideMsgBox()
    {
        // Clearing the flag lets _UpdateProcess resume on the next frame.
        m_bMsgBoxHasShow = false;
        m_kMsgBox.SetActive(false);
    }

    public void ShowAnnoucement(bool show)
    {
        if (show)
        {
            // Loaded lazily and reused. Reload destroys it, so it is rebuilt with fresh strings.
            if (m_kAnnouncement == null)
            {
                m_kAnnouncement = ResourceMgr.SyncLoadResource("UI/Prefab/UI_Announcement", true, false);
                var _uiAnnouncement = m_kAnnouncement.GetComponent<UIAnnouncement>();
                _uiAnnouncement.SetDefaultContent(GetLocalString("AnnoucementTitle"), GetLocalString("AnnoucementDefaultContent"));
            }

            m_kAnnouncement.SetActive(true);
        }
        else if (m_kAnnouncement != null)
        {
           
             m_kAnnouncement.SetActive(false);
        }

        // Records the requested state whether or not a panel exists.
        m_bAnnouncement = show;
    }

    public void ShowSelectServers(bool show)
    {
        if (show)
        {
            // Loaded lazily, like the announcement, and destroyed by Reload.
            if (m_kSelectServer == null)    
            {
                m_kSelectServer = ResourceMgr.SyncLoadResource("UI/Prefab/UI_Select_Server", true, false);
            }

            m_kSelectServer.SetActive(true);
        }
        else if (m_kSelectServer != null)
        {
            m_kSelectServer.SetActive(false);
        }
    }

    void OnSelectServer()
    {
        // Shows the name of the server chosen in the list. An unknown id falls back to the saved
        // or default server.
        int tmpID = Singleton<SYSServerSystem>.Instance().SelectServerID;
        OneServerInfo tmpServerInfo = Singleton<SYSServerSystem>.Instance().GetServerInfo(tmpID);
        if (tmpServerInfo != null)
        {
            m_kLabSelectServerName.text = tmpServerInfo.name;
        }
        else
        {
            InitSelectedServer();
        }
    }

    void OnServerNotifyUpdateUAB()
    {
        m_iNotifyUpdateUABTimes++;
    }

    /// <summary>
    /// Strings are parsed first because the Confirm label below needs them. Lazily loaded panels
    /// are destroyed so they rebuild with the new text, and the progress fields are reset.
    /// </summary>
    void Reload()
    {
		//字符串先解析
		InitLocalStrings();
		
        m_kMsgBox.SetActive(false);

        if (m_kSelectServer != null)
        {
            UnityEngine.Object.Destroy(m_kSelectServer);
            m_kSelectServer = null;
        }
        if (m_kAnnouncement != null)
        {
            UnityEngine.Object.Destroy(m_kAnnouncement);
            m_kAnnouncement = null;
        }

        if (m_kUserAgreement != null) {
            UnityEngine.Object.Destroy(m_kUserAgreement);
            m_kUserAgreement = null;
        }

        if (m_kWaitCoroutine != null) {
            StopCoroutine(m_kWaitCoroutine);
            m_kWaitCoroutine = null;
        }

        m_kBtnSelectServer.SetActive(false);
        m_kBtnLogin.SetActive(false);
        m_kLogoff.SetActive(false);
        m_kBtnAnnouncement.SetActive(false);
        m_kBtnAnnouncement2.SetActive(false);
        m_kSliderLoading.gameObject.SetActive(false);
        m_kSliderLoading.value = 0.0f;
        m_bIsProgressBarShowed = false;
        m_kRootUserAgreement.SetActive(false);

        var svn = ResourceMgr.LoadText("PV");

        m_kLblPkgVer.text = string.Empty;
        m_kLabInitInfo.text = string.Empty;
        m_kLblConfirm.text = GetLocalString("Confirm");

        m_bAnnouncement = false;

        // Resetting to CIS_Start makes the next _UpdateProcess treat the current GameInit state as
        // a fresh transition and set its label and target again.
        m_nInitState = CLIENT_INIT_STATE.CIS_Start;
        m_fCurProgress = 0;
        m_fTarProgress = 0;

        m_bFinish = false;

        m_bIsVersionDisplayed = false;

        m_bIsAutoAnnoucementShowed = false;

        // Reload时 先销毁Command窗口
        if (m_kCommandObj != null)
        {
            var _commandHelper = m_kCommandObj.GetComponent<CommandHelper>();
            if (_commandHelper != null)
            {
                _commandHelper.DestroyDebugPanel();
            }
            else
            {
                Debug.LogError("_commandHelper not exist");
            }
        }
    }

    void OnClickUserAgreement(GameObject go)
    {
        if (m_kUserAgreement == null) {
            m_kUserAgreement = ResourceMgr.LoadUIResources("UI/Prefab/UI_UserAgreements", false);
        }

        m_kUserAgreement.SetActive(true);
    }

    void OnUserAgreementChange()
    {
        // Greys every UIWidget under the login button while the agreement is unchecked. Clicks
        // still reach OnLogin, which rejects them through _CheckCanLogin.
        bool greyed = !m_kToggleUserAgreement.value;
        var comps = m_kBtnLogin.GetComponentsInChildren<UIWidget>();
        if (comps != null)
        {
            for (int i = 0; i < comps.Length; i++)
            {
                comps[i].Greyed = greyed;
            }
        }
    }

    void OnPhpResponseErr(int state)
    {
        // Only too many accounts is handled here. Other login failure codes show nothing.
        if(state == (int)SYSLogin.LoginResponseState.STATE_ERR_TOO_MANY_ACCOUNT)
        {
            ShowMsgBox(GetLocalString("LoginFailManyAccount"), true, GetLocalString("Confirm"), HideMsgBox);
        }
    }

    /// <summary>
    /// Set once the state passes EnterGame or reaches finish, and cleared by Reload. Until then,
    /// the bar neither shows nor advances.
    /// </summary>
    private bool m_bIsProgressBarShowed;
    /// <summary>
    /// The latest download description, refreshed each frame in the DownloadUab state.
    /// </summary>
    private DownloadDesc desc;
    #endregion

    /// <summary>
    /// Starts at -100 and is set to Time.time in _CheckCanLogin.
    /// </summary>
    private float m_fLastLoginTime = -100f;
}
