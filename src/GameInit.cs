/*
 * Runs client start-up as a chain of coroutines driven by Init: SDK setup, server info, a version
 * check, then downloading and unpacking hot-update bundles, and finally script start-up. Each step
 * sets State on entry, and most of them park while ErrorState is not None, so whatever answers an
 * error must reset ErrorState to None for the step to go on or retry. InitCount works as a
 * generation counter: Init and the looping steps capture it and quit once IncreaseInitCount has
 * bumped it, so a restarted Init abandons the older run. Timings and failures go out through
 * SendGameInitLog.
 */
using System.Collections;
using AssetBundles;
using LitJson;
using Ionic.Zlib;
using UnityEngine;
using GameConfig;

/// <summary>
/// Phase of start-up; each step coroutine writes its own value on entry, and checkDownloadSpeed
/// reads it to tell whether downloading is still going on.
/// </summary>
public enum CLIENT_INIT_STATE
{
    CIS_Reload = -1,
    CIS_Start,
    CIS_Init_Finish,
    EnterLogin,
    EnterGame,
    GetServerInfo,
    CheckVersion,
    DownloadUabList,
    DownloadUab,
    DecompressUab,
    ExtractAssets,
    InitSystem,
    GetAnnouncement,
    End
}

/// <summary>
/// Reasons a step is parked; while ErrorState holds anything but None (0), the waiting loops in the
/// step coroutines stay suspended.
/// </summary>
public enum CLIENT_INIT_ERROR_STATE
{
    None,
    VersionNew = 1001,
    VersionOld = 1002,
    FailedToAccessEntrance = 1003,
    FailedToAccessV = 1004,
    FailedToAccessUabList = 1005,
    FailedToAccessUAB = 1006,
    FailedToOpenDownloadFile = 1007,
    WriteDownloadFileFailed = 1008,
    NotEnoughSpace = 1009,
    ZeroVersionInV = 1010,
    GetServerInfoFailed = 1011,
    MinorVersionOld = 1012,
    GetServerInfoSucceeded = 1013,
    FailedToWriteMatrixAdId = 1014,
    FailedToDownloadResList = 1015,
    FailedToDownloadRes = 1016,
    // One failure, two names: the names start-up sets are the ones the login view answers.
    DownloadFileFailed = FailedToDownloadRes,
    DownloadFileValidFailed = FailedToDownloadRes,
    /// <summary>
    /// Resolves to 9001, the same value as NotEnoughSpace_SD; C# allows this reference to a member
    /// declared further down.
    /// </summary>
    LackOfSpace = NotEnoughSpace_SD,
    FailedToAnalyzeLua = 1018,
    NotEnoughSpace_SD = 9001,
    NotEnoughSpace_Internal = 9002,
}

public class GameInit : Singleton<GameInit>
{
    public CLIENT_INIT_STATE State = CLIENT_INIT_STATE.CIS_Start;
	public CLIENT_INIT_ERROR_STATE ErrorState = CLIENT_INIT_ERROR_STATE.None;

    /// <summary>
    /// Set once per Init from GameVersion(true); it is sent to the entrance server and compared
    /// with ServerVersion in checkVersion.
    /// </summary>
    public GameVersion BuildInVersion
    {
        get;
        private set;
    }

    /// <summary>
    /// Set from GameVersion(false) in Init and again in extractAssets after V.txt is copied;
    /// checkVersion measures the patch gap against it.
    /// </summary>
    public GameVersion CurrentVersion
    {
        get;
        set;
    }

    /// <summary>
    /// Appended as the "v" query value of the version URL in checkVersion.
    /// </summary>
    public string SvnVersion
    {
        get;
        set;
    }

    public GameVersion ServerVersion
    {
        get;
        private set;
    }

    /// <summary>
    /// Progress from 0 to 100; extractAssets gives 0..30 to the copy and 30..100 to the unpack,
    /// while decompressRes mirrors the updater's value.
    /// </summary>
    public int UnpackPercent
    {
        get;
        private set;
    }

    public string LastErrorMsg1
    {
        get;
        set;
    }

    public string LastErrorMsg2
    {
        get;
        set;
    }

	/// <summary>
	/// downloadResList sets this and then spins each frame until code outside this class clears it,
	/// which is how a download confirmation holds start-up.
	/// </summary>
	public bool IsAskingToConfirmDownload;

    /// <summary>
    /// Created in downloadResList; downloadRes and decompressRes use it afterwards, so they must
    /// run after that step.
    /// </summary>
    HotBytesUpdater _hotBytesUpdater;
    /// <summary>
    /// Snapshot of the updater's counts and sizes, filled in downloadResList and refreshed each
    /// frame in downloadRes.
    /// </summary>
    DownloadDesc _downloadDesc;
    /// <summary>
    /// Set by the unpack thread in extractAssets and polled by the coroutine on the main thread.
    /// </summary>
    bool _isAssetExtracted = false;
    /// <summary>
    /// Start time of the step that is running, reset by executeOneStep and reused by steps when
    /// they log a failure.
    /// </summary>
    float _beforeExecuteTime = Time.time;
    readonly float TEST_NETWORK_SPEED_TIME = 2.0f;
    /// <summary>
    /// checkDownloadSpeed samples progress for 2 seconds and reacts when the estimated remaining
    /// time reaches 20 seconds.
    /// </summary>
    readonly float DOWNLOAD_TOLERATION_TIME = 20.0f;

	/// <summary>
	/// Generation counter, starting at 1; coroutines compare a captured copy against it to find out
	/// whether a newer Init has begun.
	/// </summary>
	int InitCount = 1;
	public int AnalyzeError = 0;

	public DownloadDesc GetDownloadDesc() {
		return _downloadDesc;
	}

	/// <summary>
	/// Fetches LanCheckUrl, RSA-decrypts the body and sets BeConnectLan when it equals a fixed
	/// marker, turning logging on or off to match. On a request error or an empty body neither the
	/// flag nor logging is touched.
	/// </summary>
	IEnumerator checkLanEnv()
	{
		WWW www = new WWW(Singleton<GameCfgManager>.Instance().LanCheckUrl);
		
		yield return www;
		
		if (www.error == null && www.text != string.Empty) {
			Singleton<SYSServerSystem>.Instance().BeConnectLan = (RSA.RSADecrypt(www.text) == "PAPA2_DEBUG_MODE");

			if (Singleton<SYSServerSystem>.Instance().BeConnectLan)
			{
				Game.Instance().StartLog();
			}
			else
			{
				Game.Instance().EndLog();
			}
		}
	}

	/// <summary>
	/// Stops the updater only if downloadResList has created one.
	/// </summary>
	public void DoDispose()
	{
		if (_hotBytesUpdater != null)
		{
			_hotBytesUpdater.Stop();
		}
	}

	public void IncreaseInitCount()
	{
		InitCount++;
	}

	public int GetCurInitCount()
	{
		return InitCount;
	}

    /// <summary>
    /// Posts channel, version, platform and package version to the entrance URL and loops until the
    /// request succeeds and ParseServerInfo accepts the reply. Each failure sets
    /// FailedToAccessEntrance and logs; the next pass then waits for ErrorState to be cleared
    /// before retrying, and gives up silently if InitCount changed in the meantime.
    /// </summary>
    IEnumerator getServerInfo()
    {
        State = CLIENT_INIT_STATE.GetServerInfo;

		int curInitCount = InitCount;

        JsonData jd = new JsonData();
		jd["channeltype"] = (int)Singleton<SdkInterface>.Instance().Data.ChannelType;
        jd["version"] = BuildInVersion.VersionString;
        jd["os"] = ((int)Application.platform).ToString();
        jd["pkg"] = ResourceMgr.LoadText("PV");
        jd["release"] = "true";

        Debug.Log("version: " + BuildInVersion.VersionString);
        string uri = Singleton<GameCfgManager>.Instance().EntranceUrl;
        Debug.Log("svr uri: " + uri);

        while (true)
        {
            // Parks here after a failure until the error is answered; on the first pass ErrorState
            // is expected to be None.
            while (ErrorState != CLIENT_INIT_ERROR_STATE.None)
            {
                yield return 0;
            }

			if (curInitCount != InitCount)
			{
				yield break;
			}

            using (HttpRequest request = new HttpRequest(uri, HttpRequest.RequestMethod.POST, jd.ToJson(), 10))
            {
                yield return request.Send();
                if (request.Success && Singleton<SYSServerSystem>.Instance().ParseServerInfo(request.Text))
                {
                    break;
                }

                Debug.LogError("get wan server info fail!!");
                ErrorState = CLIENT_INIT_ERROR_STATE.FailedToAccessEntrance;
                SendGameInitLog(EClientDetailLogType.GetServerList, _beforeExecuteTime, false, string.Empty);
            }
        }
    }

    /// <summary>
    /// Compares the build with the server version. A different major or minor sets VersionOld, but
    /// only when the SDK asks for the default upgrade dialog. A built-in code newer than the
    /// server's sets ZeroVersionInV if the server code is 0, and VersionNew otherwise. Otherwise a
    /// gap over 3000 wipes persistent data, e.g. server 5200 against current 2100 gives 3100. The
    /// request is not retried: the step ends only once ErrorState is cleared.
    /// </summary>
    IEnumerator checkVersion()
    {
        State = CLIENT_INIT_STATE.CheckVersion;
        bool verMatch = false;
        
		verMatch = true;
        string uri = Singleton<GameCfgManager>.Instance().MajorVersionUrl + "?v=" + SvnVersion;
        Debug.Log(string.Format("version uri: " + uri));
        using (HttpRequest request = new HttpRequest(uri, HttpRequest.RequestMethod.GET))
        {
            yield return request.Send();
            if (request.Success)
            {
                ServerVersion = new GameVersion(request.Text);
                Debug.Log(string.Format("{0} -> {1}", BuildInVersion.VersionString, ServerVersion.VersionString));

                if (BuildInVersion.MajorVersion != ServerVersion.MajorVersion
                    || BuildInVersion.MinorVersion != ServerVersion.MinorVersion)
                {
                    if (Singleton<SdkInterface>.Instance().ShouldUseDefaultUpgradingDialog())
                    {
                        ErrorState = CLIENT_INIT_ERROR_STATE.VersionOld;
                    }
                }
                else if (BuildInVersion.VersionCode > ServerVersion.VersionCode)
                {
                    if (ServerVersion.VersionCode == 0)
                    {
                        ErrorState = CLIENT_INIT_ERROR_STATE.ZeroVersionInV;
                    }
                    else
                    {
                        ErrorState = CLIENT_INIT_ERROR_STATE.VersionNew;
                    }
                }
				else if (ServerVersion.VersionCode - CurrentVersion.VersionCode > 3000)
				{
					// 补丁差超过三千的情况下清空本地所有的数据...
					_deleteAllInDirectory(Application.persistentDataPath);
				}
				else
				{
					verMatch = true;
				}
            }
            else
            {
                ErrorState = CLIENT_INIT_ERROR_STATE.FailedToAccessV;
            }

            if (ErrorState != CLIENT_INIT_ERROR_STATE.None)
            {
                SendGameInitLog(EClientDetailLogType.CheckVersion, _beforeExecuteTime, false, string.Empty);
            }
        }

        // A forced minor update is raised only when the version check itself left no error.
        if (ErrorState == CLIENT_INIT_ERROR_STATE.None && Singleton<GameCfgManager>.Instance().MinorForceVersionUpdate)
        {
            Debug.Log ("Check Version Success, but need Minor Version Update");
            ErrorState = CLIENT_INIT_ERROR_STATE.MinorVersionOld;
        }

        while (ErrorState != CLIENT_INIT_ERROR_STATE.None)
        {
            yield return 0;
        }
    }
	
	/// <summary>
	/// Empties dir but keeps the directory itself; a missing directory is a no-op.
	/// </summary>
	static private void _deleteAllInDirectory(string dir)
	{
		if (!System.IO.Directory.Exists(dir))
		{
			return;
		}

		string[] files = System.IO.Directory.GetFiles(dir);
		foreach (string file in files) {
			System.IO.File.Delete(file);
		}

		string[] subDirs = System.IO.Directory.GetDirectories(dir);
		foreach (string subDir in subDirs) {
			System.IO.Directory.Delete(subDir, true);
		}
	}

    /// <summary>
    /// Makes a fresh updater, clears it, and unless UPDATE_UAB is off fetches the resource list and
    /// copies its counts into _downloadDesc. On a failed list it parks on ErrorState without
    /// refetching.
    /// </summary>
    IEnumerator downloadResList()
    {
        State = CLIENT_INIT_STATE.DownloadUabList;

        _hotBytesUpdater = new HotBytesUpdater(Singleton<GameCfgManager>.Instance().AssetBundlesUrl);

		_hotBytesUpdater.Clear();

		if (!LocalCfgMgr.UPDATE_UAB)
		{
			yield break;
		}

        yield return _hotBytesUpdater.DownloadHotBytesList();

        if (_hotBytesUpdater.IsResListFileDownloaded)
        {
            _downloadDesc.TotalDownloadableCount = _hotBytesUpdater.TotalDownloadableCount;
            _downloadDesc.TotalDownloadableSize = _hotBytesUpdater.TotalDownloadableSize;
            _downloadDesc.DownloadedCount = _hotBytesUpdater.DownloadedCount;
            _downloadDesc.CurrentDownloadSize = _hotBytesUpdater.CurrentDownloadSize;

			// Asks only when files remain, the device is on carrier data and the config does not
			// suppress the dialog; with 10 total and 10 downloaded the difference is 0, so there
			// is no prompt.
			bool bNeedAskBeforeDownload = _downloadDesc.TotalDownloadableCount - _downloadDesc.DownloadedCount > 0 &&
                Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork &&
				!Singleton<GameCfgManager>.Instance().DontShowDownloadConfirmDialog;
			
			if (bNeedAskBeforeDownload)
			{
				IsAskingToConfirmDownload = true;
				while (IsAskingToConfirmDownload)
				{
					yield return 0;
				}
			}
        }
        else
        {
            // The updater's error text picks both the log detail ("0" for space or permission, "1"
            // otherwise) and the error code, NotEnoughSpace_SD or FailedToAccessV.
            SendGameInitLog(EClientDetailLogType.DownloadUabList, _beforeExecuteTime, false, _hotBytesUpdater.Error == "no space or no permission."?"0":"1");
            ErrorState = _hotBytesUpdater.Error == "no space or no permission." ? CLIENT_INIT_ERROR_STATE.NotEnoughSpace_SD : CLIENT_INIT_ERROR_STATE.FailedToAccessV;
            while (ErrorState != CLIENT_INIT_ERROR_STATE.None)
            {
                yield return 0;
            }
        }
    } 
    
    /// <summary>
    /// Starts the download and polls once per frame until the updater reports every file done,
    /// copying progress into _downloadDesc. The speed probe runs only when something is left to
    /// fetch, and the loop quits if InitCount changes.
    /// </summary>
    IEnumerator downloadRes()
    {
		int curInitCount = InitCount;
        State = CLIENT_INIT_STATE.DownloadUab;

        _hotBytesUpdater.DownloadHotBytes();

        if (_downloadDesc.TotalDownloadableCount - _downloadDesc.DownloadedCount > 0)
        {
            Game.Instance().StartCoroutine(checkDownloadSpeed());
        }

        while (true)
        {
            if(_hotBytesUpdater.IsResFilesDownloaded)
            {
                break;
            }

            _downloadDesc.DownloadedCount = _hotBytesUpdater.DownloadedCount;
            _downloadDesc.CurrentDownloadSize = _hotBytesUpdater.CurrentDownloadSize;

            while (ErrorState != CLIENT_INIT_ERROR_STATE.None)
            {
                yield return 0;
            }

			if (curInitCount != InitCount)
			{
				yield break;
			}

            yield return 0;
        }
    }
    
    /// <summary>
    /// Starts processing the downloaded files and mirrors the updater's UnpackPercent each frame
    /// until IsDone; it has no error or InitCount check.
    /// </summary>
    IEnumerator decompressRes()
    {
        State = CLIENT_INIT_STATE.DecompressUab;

        UnpackPercent = 0;
        _hotBytesUpdater.ProcessHotBytes();

        while (true)
        {
            if (_hotBytesUpdater.IsDone)
            {
                break;
            }

            this.UnpackPercent = _hotBytesUpdater.UnpackPercent;

            yield return 0;
        }
    }

    /// <summary>
    /// Measures bytes fetched over 2 seconds and starts NeurosismSystem when the projected time
    /// reaches 20 seconds. Example: 1,000,000 bytes in 2 s is 500,000 B/s, so 15,000,000 remaining
    /// bytes take 30 s, which is at least 20 and triggers. A zero speed counts as exactly 20 s and
    /// so triggers too. Nothing happens if downloading has ended or nothing remained at the first
    /// sample.
    /// </summary>
    IEnumerator checkDownloadSpeed()
    {
        long lDownloadSize = _downloadDesc.CurrentDownloadSize;
        long lRemainingDownloadSize = _downloadDesc.TotalDownloadableSize - _downloadDesc.CurrentDownloadSize;

        yield return new WaitForSeconds(TEST_NETWORK_SPEED_TIME);

        if (State == CLIENT_INIT_STATE.DownloadUab && lRemainingDownloadSize > 0)
        {
            double dbSpeed = ((double)_hotBytesUpdater.CurrentDownloadSize - lDownloadSize) / TEST_NETWORK_SPEED_TIME;
            double dbTime = dbSpeed == 0 ? DOWNLOAD_TOLERATION_TIME : lRemainingDownloadSize / dbSpeed;
            if (dbTime >= DOWNLOAD_TOLERATION_TIME)
            {
				NeurosismSystem.StartGame();
			}
        }
    }

    /// <summary>
    /// Runs beside Init, which waits only 0.5 s for it; on success it stores the text on
    /// SYSServerSystem, and it logs with its own start time either way.
    /// </summary>
    IEnumerator getAnnouncement()
    {
        float beginTime = Time.time;
        State = CLIENT_INIT_STATE.GetAnnouncement;
        Debug.Log("announcement uri: " + Singleton<GameCfgManager>.Instance().AnnouncementUrl + HttpRequest.TimeStamp);
        using (HttpRequest request = new HttpRequest(Singleton<GameCfgManager>.Instance().AnnouncementUrl, HttpRequest.RequestMethod.GET))
        {
            yield return request.Send();
            if (request.Success)
            {
                Singleton<SYSServerSystem>.Instance().AnnouncementContent = request.Text;
                SendGameInitLog(EClientDetailLogType.DownloadAnnouncement, beginTime);
            }
            else
            {
                SendGameInitLog(EClientDetailLogType.DownloadAnnouncement, beginTime, false);
            }
        }
    }

    /// <summary>
    /// Builds "type|success|exInfo|seconds" with success as 1 or 0 and two decimals, e.g. detail 3,
    /// success, no info, 1.234 s gives "3|1||1.23". A beginTime of 0 logs 0 seconds; useSystemTime
    /// measures wall-clock time from LoginBeginTime instead.
    /// </summary>
    public void SendGameInitLog(EClientDetailLogType detailType, float beginTime = 0, bool isSuccess = true, string exInfo = "", bool useSystemTime = false)
    {
        float executeTime = 0;
        if (useSystemTime)
        {
            executeTime = (float)System.DateTime.Now.Subtract(Singleton<SYSLogin>.Instance().LoginBeginTime).TotalMilliseconds / 1000.0f;
        }
        else if (beginTime != 0)
        {
            executeTime = Time.time - beginTime;
        }
        string strLog = string.Format("{0}|{1}|{2}|{3}", (int)detailType, System.Convert.ToInt32(isSuccess), exInfo, executeTime.ToString("F2"));
        Game.Instance().LogUploader.AddContent(EClientLogType.ECLT_GAMESTART_FLOW, detailType, strLog);
        Game.Instance().LogUploader.Upload(EClientLogType.ECLT_GAMESTART_FLOW, detailType);
    }

    /// <summary>
    /// Unpacks packaged bundles once per package version: it skips when the EXTRACTED preference
    /// matches PV. It copies uab.res asynchronously to the cache and V.txt synchronously, with
    /// progress 0..30, then unpacks on a background thread. The preference is written only after a
    /// successful unpack, so a failed run tries again on the next launch.
    /// </summary>
    IEnumerator extractAssets()
    {
        State = CLIENT_INIT_STATE.ExtractAssets;
        UnpackPercent = 0;

        int pkgVersion = 0;
        // An unparsable PV leaves pkgVersion at 0.
        int.TryParse(ResourceMgr.LoadText("PV"), out pkgVersion);
        if (PlayerPrefs.GetInt("EXTRACTED", -1) == pkgVersion)
        {
            yield break;
        }

        // from package
        string sourceDir = Application.streamingAssetsPath;
        // to sdcard
        string targetDir = Application.temporaryCachePath;

        NativeOs.CopyStreamingAssetToTargetDirAsync("uab.res", targetDir);
        NativeOs.CopyStreamingAssetToTargetDir("V.txt", Application.persistentDataPath);

        // read current version
        CurrentVersion = new GameVersion(false);

        while (true)
        {
            if (NativeOs.IsLastAsyncOpFinished())
            {
                // A non-zero native error code marks failure, but the code still goes on to wait
                // for the copy and unpack.
                if (NativeOs.GetErrorCode() != 0)
                {
                    SendGameInitLog(EClientDetailLogType.ExtractAssets, 0, false, "0");
                    ErrorState = CLIENT_INIT_ERROR_STATE.WriteDownloadFileFailed;
                }
                break;
            }
            UnpackPercent = (int)(0.3 * NativeOs.GetLastActionProgress());
            yield return new WaitForSeconds(1.0f);
        }

        while (true)
        {
            if (NativeOs.IsAssetsCopied())
            {
                // Unpacking runs off the main thread so frames keep coming; the callback maps p to
                // 30 + 0.7p, so p = 50 shows 65.
                var thread = new System.Threading.Thread(() =>
                {
                    try
                    {
                        UabPackTool.Unpack(targetDir + "/uab.res", System.IO.Path.GetFullPath(HotBytesUpdater.UAB_ROOT_PATH + "/.."), (int p) =>
                        {
                            UnpackPercent = 30 + (int)(0.7 * p);
                        });
                        _isAssetExtracted = true;
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogError("extract assets failed.");
                        Debug.LogError(e);
                        SendGameInitLog(EClientDetailLogType.ExtractAssets, 0, false, "1");
                        ErrorState = CLIENT_INIT_ERROR_STATE.WriteDownloadFileFailed;
                    }
                });
                thread.IsBackground = true;
                thread.Start();
                break;
            }
            yield return new WaitForSeconds(1.0f);
        }

        while (true)
        {
            if (!_isAssetExtracted)
            {
                // A failed unpack never sets the flag; it reports through ErrorState instead.
                if (ErrorState == CLIENT_INIT_ERROR_STATE.WriteDownloadFileFailed)
                {
                    yield break;
                }
                yield return null;
            }
            else
            {
                PlayerPrefs.SetInt("EXTRACTED", pkgVersion);
                break;
            }
        }
    }

    /// <summary>
    /// Waits each frame until the SDK reports itself initialised.
    /// </summary>
    IEnumerator initSdk()
    {
        Singleton<SdkInterface>.Instance().InitSdk();

        while (!Singleton<SdkInterface>.Instance().Data.IsSdkInited)
        {
            yield return 0;
        }
    }

    /// <summary>
    /// Boots scripts from "bootstrap_game" and waits for ScriptMgr to finish before touching the
    /// quality and debug singletons and loading the depended bundles.
    /// </summary>
    IEnumerator initSystem()
    {
        State = CLIENT_INIT_STATE.InitSystem;
        Singleton<ScriptMgr>.Instance().Init("bootstrap_game");

        while (!Singleton<ScriptMgr>.Instance().initialized)
        {
            yield return 0;
        }

		Singleton<QualityManager>.Instance();
		Singleton<DebugOutput>.Instance();

        // 游戏启动. 1.1.5版本开始, 游戏启动时加载所有被打包的资源.
        ResourceMgr.LoadDependedBundle();
    }
    
    delegate IEnumerator delegateStep();
    /// <summary>
    /// Resets the step clock, runs the step to its end and logs it as a success with the elapsed
    /// time; failures are logged separately inside the steps.
    /// </summary>
    IEnumerator executeOneStep(delegateStep step, EClientDetailLogType detailType)
    {
        _beforeExecuteTime = Time.time;
        Debug.Log(string.Format("start step: {0} at time {1}", step.Method.Name, Time.time));
        yield return step();
        Debug.Log(string.Format("end step: {0} at time {1}", step.Method.Name, Time.time));
        SendGameInitLog(detailType, _beforeExecuteTime);
    }

    /// <summary>
    /// Runs the steps in a fixed order and checks InitCount after server info and after each
    /// download step, so a superseded run stops without finishing.
    /// </summary>
    public IEnumerator Init()
    {
        State = CLIENT_INIT_STATE.CIS_Start;
        BuildInVersion = new GameVersion(true);
        CurrentVersion = new GameVersion(false);

		int curInitCount = InitCount;

		Debug.Log("Game init: " + InitCount);
		Game.Instance().StartCoroutine(checkLanEnv());

		yield return executeOneStep(initSdk, EClientDetailLogType.InitSdk);
        yield return executeOneStep(getServerInfo, EClientDetailLogType.GetServerList);
        // 退出这次init.
        if (curInitCount != InitCount)
        {
            yield break;
        }
		// 拉公告
		Game.Instance().StartCoroutine(getAnnouncement());
		// Wait for a while to download announcement
		yield return new WaitForSeconds(0.5f);
		// 版本检查
        yield return executeOneStep(checkVersion, EClientDetailLogType.CheckVersion);
        // 退出这次init.
        if (curInitCount != InitCount)
        {
            yield break;
        }
        yield return executeOneStep(downloadResList, EClientDetailLogType.DownloadUabList);
        // 退出这次init.
        if (curInitCount != InitCount)
        {
            yield break;
        }
		
		// 下载进度条
        yield return executeOneStep(downloadRes, EClientDetailLogType.DownloadUab);
        // 退出这次init.
        if (curInitCount != InitCount)
        {
            yield break;
        }
		// 解压进度条
        yield return executeOneStep(decompressRes, EClientDetailLogType.DecompressUab);

        // 退出这次init.
        if (curInitCount != InitCount)
        {
            yield break;
        }
        // 加载scriptMgr
        yield return executeOneStep(initSystem, EClientDetailLogType.InitSystem);

        // Reached only when every step has completed within the same generation.
        State = CLIENT_INIT_STATE.CIS_Init_Finish;
    }

    /// <summary>
    ///切换cdn域名
    /// </summary>
    public void ResetResourceUrl()
    {
        // Logs the outgoing root URL, then replaces it with the one CdnStrategy picks.
        SendGameInitLog(EClientDetailLogType.SwitchCdn, 0, true, Singleton<GameCfgManager>.Instance().ResourceRootUrl);
        Singleton<GameCfgManager>.Instance().ResourceRootUrl = CdnStrategy.SwitchCdn();
    }

}
