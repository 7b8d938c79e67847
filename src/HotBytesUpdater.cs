/*
 * Downloads and applies hot-update packages. DownloadHotBytesList fetches res.list from the base
 * URL plus a version folder, reconciles it with the local copy, flags packages already on disk and
 * chooses the packages to apply. DownloadHotBytes then fetches the missing packages, with at most
 * two download coroutines at a time. ProcessHotBytes acts only on entries flagged as downloaded:
 * it joins sliced packages, unpacks each package on a worker thread and advances the saved version
 * after each one. Progress counters are shared by the chooser, the download coroutines and the
 * public properties. UabIOState, UabItem and UabInfo read, write and diff uab.list.
 */
using System;
using System.Linq;
using System.IO;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HotBytesUpdater
{
    // 热更新资源列表文件名。
    public static readonly string RES_LIST_FILENAME = "res.list";
    // uab文件扩展名。
    public static readonly string UAB_FILE_EXT = ".uab";
    // uab列表文件名。
    public static readonly string UAB_LIST_NAME = "uab.list";
    // uab根目录。
    public static readonly string UAB_ROOT_PATH = Path.Combine(Application.persistentDataPath, "uabs");

    #region Public interfaces

    /// <summary>
    /// Makes the base URL end in a slash so later concatenations such as version + "/res.list" or
    /// "files/" + name form valid paths; e.g. "base/res" becomes "base/res/". A null URL throws on
    /// EndsWith.
    /// </summary>
    public HotBytesUpdater(string resourceUrl)
    {
        if (resourceUrl.EndsWith("/"))
        {
            _baseUrl = resourceUrl;
        }
        else
        {
            _baseUrl = resourceUrl + "/";
        }
    }

    /// <summary>
    /// 本次热更新包总大小。
    /// </summary>
    public long TotalDownloadableSize { get; private set; }

    /// <summary>
    /// 本次热更新包个数。
    /// </summary>
    public int TotalDownloadableCount { get; private set; }

    /// <summary>
    /// 已下载大小。
    /// </summary>
    public long DownloadedSize { get; private set; }

    /// <summary>
    /// 已下载个数。
    /// </summary>
    public int DownloadedCount { get; private set; }

    /// <summary>
    /// 正在下载的文件大小。
    /// </summary>
    public long CurrentDownloadSize { get; private set; }

    /// <summary>
    /// 热更新是否全部完成。
    /// </summary>
    public bool IsDone { get; private set; }

    /// <summary>
    /// 资源列表文件是否已下载。
    /// </summary>
    public bool IsResListFileDownloaded { get; private set; }

    /// <summary>
    /// 资源文件是否已全部下载完成。
    /// </summary>
    public bool IsResFilesDownloaded { get; private set; }

    /// <summary>
    /// 解压进度百分比。
    /// </summary>
    public int UnpackPercent { get; private set; }

    /// <summary>
    /// 错误提示。
    /// </summary>
    public string Error { get; private set; }

    /// <summary>
    /// 清空所有记录。
    /// </summary>
    public void Clear()
    {
        TotalDownloadableSize = 0;
        TotalDownloadableCount = 0;
        DownloadedSize = 0;
        DownloadedCount = 0;
        CurrentDownloadSize = 0;
        IsDone = false;
        IsResListFileDownloaded = false;
        IsResFilesDownloaded = false;
        Error = string.Empty;
    }

    /// <summary>
    /// 下载热更新资源包列表。
    /// </summary>
    public IEnumerator DownloadHotBytesList()
    {
        // Reset first so a failed or repeated attempt never leaves the flag true from an earlier
        // run.
        IsResListFileDownloaded = false;
        // The version folder sits between the base URL and the file name.
        string url = _baseUrl + Singleton<GameInit>.Instance().SvnVersion + "/" + RES_LIST_FILENAME;
        Debug.Log(url);
        string resListFilePath = Path.Combine(_downloadPath, RES_LIST_FILENAME);
        using (HttpRequest request = new HttpRequest(url, HttpRequest.RequestMethod.GET, null, 10))
        {
            // Yielding the send lets the calling coroutine wait for the response without blocking
            // the frame.
            yield return request.Send();
            if (request.Success)
            {
                try
                {
                    // The order matters: the previous local res.list is compared with the remote
                    // data before _SaveDownloadedFile overwrites it, then the saved copy is
                    // loaded, entries are flagged from files on disk, and only then is the
                    // download list chosen.
                    _CheckLocalResList(request.Data, resListFilePath);
                    _SaveDownloadedFile(request.Data, resListFilePath);
                    _hotBytesInfo.Load(resListFilePath);
                    _ModifyDownloadedFlags();
                    _ChooseDownloadableList();
                    IsResListFileDownloaded = true;
                }
                catch (Exception excp)
                {
                    // Any exception in that chain leaves IsResListFileDownloaded false and sets
                    // this fixed message whatever the cause; the exception's own message goes only
                    // to the log.
                    Error = "no space or no permission.";
                    Debug.LogError(excp.Message);
                }
            }
            else
            {
                Error = "Failed to download file: " + RES_LIST_FILENAME;
                Debug.LogError(Error);
                yield break;
            }
        }
    }

    /// <summary>
    /// 下载热更新包。需确保热更新列表文件已成功加载。
    /// </summary>
    public void DownloadHotBytes()
    {
        // Started through Game.Instance(), because this plain class has no StartCoroutine of its
        // own; the call returns at once and completion shows in IsResFilesDownloaded.
        Game.Instance().StartCoroutine(_DownloadHotBytes());
    }

    /// <summary>
    /// 处理热更新包。
    /// </summary>
    public void ProcessHotBytes()
    {
        // Also returns at once; completion is signalled by IsDone, and a failure by an early exit
        // with ErrorState set on GameInit.
        Game.Instance().StartCoroutine(_ProcessHotBytes());
    }

    /// <summary>
    /// 停止下载。
    /// </summary>
    public void Stop()
    {
        // Asks each active downloader to stop; the list is static, so this reaches downloads
        // started by any instance of this class.
        for (int i = 0; i < DownloadingObjects.Count; i++)
        {
            DownloadingObjects[i].Stop();
        }
    }

    #endregion

    #region Private implements

    /// <summary>
    /// 资源基础URL。
    /// </summary>
    private string _baseUrl;

    /// <summary>
    /// 正在下载的资源数量。
    /// </summary>
    private int _currentDownloading = 0;

    /// <summary>
    /// _hotBytesReadBuffer的长度。
    /// </summary>
    private static readonly int BUFFER_SIZE = 2 * 1024;

    /// <summary>
    /// 最大并行下载数量。
    /// </summary>
    private static readonly int MAX_DOWNLOAD_COUNT = 2;

    /// <summary>
    /// 解压标志。
    /// </summary>
    private bool _unpacked = false;

    /// <summary>
    /// 解压异常。
    /// </summary>
    private bool _caughtUnpackingException = false;

    /// <summary>
    /// 热更新信息。
    /// </summary>
    private HotBytesInfo _hotBytesInfo = new HotBytesInfo();

    /// <summary>
    /// 从上次下载版本到最新版本间的所有热更新资源包。
    /// </summary>
    private List<HotBytesItem> _downloadableList = new List<HotBytesItem>();

    /// <summary>
    /// 当前所有正在下载的任务。
    /// </summary>
    private static List<HttpDownloader2> DownloadingObjects = new List<HttpDownloader2>();

    /// <summary>
    /// 资源文件读取缓冲区。
    /// </summary>
    private byte[] _hotBytesReadBuffer = new byte[BUFFER_SIZE];

    /// <summary>
    /// 下载目录。
    /// </summary>
    private string _downloadPath = Application.persistentDataPath;

    /// <summary>
    /// 下载单个资源文件。
    /// </summary>
    /// <returns>The download.</returns>
    /// <param name="hotBytes">Hot bytes.</param>
    private IEnumerator _Download(HotBytesItem hotBytes)
    {
        // Recorded before the download starts so the failure log call receives the attempt's start
        // time.
        float beforeExecuteTime = Time.time;
        long lastDownloadLength = 0;
        // Packages come from a "files/" folder directly under the base URL, not from the version
        // folder that res.list is read from.
        string url = _baseUrl + "files/" + hotBytes.Name;
        Debug.Log(string.Format("start download {0}, size {1}.", url, hotBytes.Size));
        // The downloader gets the expected checksum and size from the list entry; its
        // FILE_VALID_FAILED error code is mapped below to a separate error state.
        using (HttpDownloader2 downloader = new HttpDownloader2(url, hotBytes.Checksum, hotBytes.Size))
        {
            // Registered for the whole download so Stop can reach it, and removed once it ends,
            // whether it succeeded or failed.
            DownloadingObjects.Add(downloader);
            downloader.DownloadAsync(_downloadPath);
            while (!downloader.IsDone)
            {
                // Only the growth since the last poll is added, so concurrent downloads sum into
                // one shared figure; e.g. polls reading 100 and then 250 bytes add 100 and then
                // 150.
                CurrentDownloadSize += downloader.DownloadedLength - lastDownloadLength;
                lastDownloadLength = downloader.DownloadedLength;
                yield return 0;
            }
            // Success requires both the downloader's Success flag and an error code of 0.
            if (downloader.Success && downloader.errorCode == 0)
            {
                ++DownloadedCount;
                DownloadedSize += hotBytes.Size;
                // Raises CurrentDownloadSize to at least DownloadedSize, so a file whose polled
                // progress fell short of its listed size still counts in full; e.g. 480 polled
                // against 500 recorded becomes 500.
                CurrentDownloadSize = CurrentDownloadSize > DownloadedSize ? CurrentDownloadSize : DownloadedSize;
                // This flag is what lets _ProcessHotBytes handle the entry later.
                hotBytes.IsDownloaded = true; // 标记为已下载。
                _hotBytesInfo.Save(hotBytes);
                _currentDownloading--;
                Debug.Log(string.Format("download {0} success.", url));
            }
            else
            {
                // A failed download sets ErrorState on GameInit and sends the error code and file
                // name to the init log.
                Singleton<GameInit>.Instance().ErrorState = (downloader.errorCode == (int)HttpDownloader2.ErrorCode.FILE_VALID_FAILED) ? CLIENT_INIT_ERROR_STATE.DownloadFileValidFailed : CLIENT_INIT_ERROR_STATE.DownloadFileFailed;
                Singleton<GameInit>.Instance().SendGameInitLog(EClientDetailLogType.DownloadUab, beforeExecuteTime, false, string.Format("{0},{1}", downloader.errorCode, downloader.DownloadFileName));
                // Each failure overwrites Error, so after several failures the message names the
                // last one.
                Error = string.Format("download failed. file: {0}, error code: {1}", hotBytes.Name, downloader.errorCode);
                Debug.LogError(Error);
            }
            DownloadingObjects.Remove(downloader);
        }
    }

    /// <summary>
    /// 下载热更新包。
    /// </summary>
    /// <returns>The hot bytes.</returns>
    private IEnumerator _DownloadHotBytes()
    {
        // The slot counter is reset before any download starts; _Download decrements it when a
        // download succeeds.
        _currentDownloading = 0;
        foreach (HotBytesItem hotBytes in _downloadableList)
        {
            // Packages already on disk were counted as downloaded when the list was chosen.
            if (hotBytes.IsDownloaded)
            {
                continue;
            }
            // Waits one frame at a time until a slot is free, so at most MAX_DOWNLOAD_COUNT (2)
            // downloads run; e.g. with four pending packages the third starts only after one of
            // the first two has succeeded.
            while (_currentDownloading >= MAX_DOWNLOAD_COUNT)
            {
                yield return 0;
            }
            // The download runs as its own coroutine and is not awaited, so this loop moves
            // straight on to the next package.
            Game.Instance().StartCoroutine(_Download(hotBytes));
            ++_currentDownloading;
        }

        // Once every package has been started, waits until all slots are released, then sets
        // CurrentDownloadSize to the exact DownloadedSize and raises IsResFilesDownloaded.
        while (true)
        {
            if (_currentDownloading == 0)
            {
                CurrentDownloadSize = DownloadedSize;
                IsResFilesDownloaded = true;
                break;
            }
            yield return 0;
        }
    }

    /// <summary>
    /// 处理热更新包。
    /// </summary>
    /// <returns>The hot bytes.</returns>
    private IEnumerator _ProcessHotBytes()
    {
        // index walks _downloadableList. partIndex and offset carry across consecutive entries,
        // because each slice of a sliced package is its own entry, and the slices are written one
        // after another into a single combined file.
        int index = 0;
        int partIndex = 0;
        long offset = 0;
        float beforeExecuteTime = Time.time;
        // nothing to download
        if (_downloadableList.Count == 0)
        {
            // With nothing chosen, processing finishes at once and IsDone is set without any
            // unpacking.
            Debug.LogWarning("There's nothing to download.");
            IsDone = true;
            yield break;
        }

        // TotalDownloadableCount equals _downloadableList.Count, because _ChooseDownloadableList
        // increments it with each entry it adds.
        while (index < TotalDownloadableCount)
        {
            HotBytesItem hotBytes = _downloadableList[index];
            if (hotBytes.IsDownloaded)
            {
                if (hotBytes.Parts == 1) // not slice.
                {
                    // Unpacks on a worker thread, then polls the two flags every frame until one
                    // of them is set.
                    _UnpackAsync(_CombineInside(_downloadPath, hotBytes.Name));
                    while (true)
                    {
                        // The unpack thread reports failure only through this flag; the failure is
                        // reported once and processing stops.
                        if (_caughtUnpackingException)
                        {
                            Singleton<GameInit>.Instance().ErrorState = CLIENT_INIT_ERROR_STATE.WriteDownloadFileFailed;
                            Singleton<GameInit>.Instance().SendGameInitLog(EClientDetailLogType.DecompressUab, beforeExecuteTime, false, "1");
                            yield break;
                        }
                        if (_unpacked)
                        {
                            break;
                        }
                        yield return 0;
                    }
                }
                else // sliced.
                {
                    // Declared outside the try so the finally block can close whichever streams
                    // were opened.
                    FileStream srcFileStream = null, dstFileStream = null;
                    try
                    {
                        string sourceFilePath = _CombineInside(_downloadPath, hotBytes.Name);
                        // part files.
                        srcFileStream = new FileStream(sourceFilePath, FileMode.Open);

                        // composited file.
                        dstFileStream = new FileStream(Path.ChangeExtension(sourceFilePath, null), FileMode.OpenOrCreate);

                        int read = 0;
                        while (true)
                        {
                            // Copies in BUFFER_SIZE chunks, seeking to the running offset before
                            // each write. For slices of 3000 and 1000 bytes, the first writes 2048
                            // then 952 bytes and ends at offset 3000, where the second slice
                            // begins. The loop ends when Read returns 0.
                            read = srcFileStream.Read(_hotBytesReadBuffer, 0, _hotBytesReadBuffer.Length);
                            dstFileStream.Seek(offset, SeekOrigin.Begin);
                            dstFileStream.Write(_hotBytesReadBuffer, 0, read);
                            offset += read;
                            if (read == 0)
                            {
                                break;
                            }
                        }
                        srcFileStream.Flush();
                        srcFileStream.Close();
                        dstFileStream.Flush();
                        dstFileStream.Close();
                    }
                    catch (Exception excp)
                    {
                        Singleton<GameInit>.Instance().ErrorState = CLIENT_INIT_ERROR_STATE.WriteDownloadFileFailed;
                        Singleton<GameInit>.Instance().SendGameInitLog(EClientDetailLogType.DecompressUab, beforeExecuteTime, false, "0");
                        Error = "merge res file failed. message as: " + excp.Message;
					    Debug.LogError(Error);
                        // An incomplete combined file is not unpacked.
                        yield break;
                    }
                    finally
                    {
                        srcFileStream?.Close();
                        dstFileStream?.Close();
                    }

                    // Unpacking starts only after the last slice of the package (partIndex reaches
                    // Parts). The counters are reset so the next sliced package starts its
                    // combined file at offset 0.
                    ++partIndex;
                    if (hotBytes.Parts == partIndex)
                    {
                        partIndex = 0;
                        offset = 0;
                        _UnpackAsync(Path.ChangeExtension(_CombineInside(_downloadPath, hotBytes.Name), null));
                        while (true)
                        {
                            if (_caughtUnpackingException)
                            {
                                Singleton<GameInit>.Instance().ErrorState = CLIENT_INIT_ERROR_STATE.WriteDownloadFileFailed;
                                Singleton<GameInit>.Instance().SendGameInitLog(EClientDetailLogType.DecompressUab, beforeExecuteTime, false, "1");
                                yield break;
                            }
                            if (_unpacked)
                            {
                                break;
                            }
                            yield return 0;
                        }
                    }
                }
                // _unpacked is true here only when an unpack just finished, so a slice that is not
                // the last leaves the version and files alone. After a finished package, the saved
                // version moves to this entry's VersionCode, the package files are deleted and the
                // flag is cleared for the next unpack.
                if (_unpacked)
                {
                    _UpdateVersionNumber(hotBytes.VersionCode);
                    _RemoveHotBytesPackage(hotBytes);
                    _unpacked = false;
                }
                index++;
            }
            // Yields once per loop pass, so a long list is spread over frames.
            yield return 0;
        }
        if (!Game.Instance().IsResFirstDownloaded)
        {
            // Once set, this flag makes _ChooseDownloadableList skip full packages on later runs.
            Game.Instance().IsResFirstDownloaded = true;
        }
        IsDone = true;
    }

    /// <summary>
    /// 检查文件是否有效。
    /// </summary>
    /// <returns><c>true</c>, if file valid was ised, <c>false</c> otherwise.</returns>
    /// <param name="hotBytes">Hot bytes.</param>
    /// <param name="checksum">Checksum.</param>
    private bool _IsFileValid(HotBytesItem hotBytes, string checksum)
    {
        if (hotBytes == null)
        {
            return false;
        }
        // A null entry never matches; otherwise the entry's checksum must equal the given one
        // exactly.
        return hotBytes.Checksum == checksum;
    }

    /// <summary>
    /// 异步解压资源文件。
    /// </summary>
    /// <param name="hotBytesPath">Hot bytes path.</param>
    private void _UnpackAsync(string hotBytesPath)
    {
        // Unpacks off the main thread so frames keep running. Exceptions are caught inside the
        // thread and surface only through Error and _caughtUnpackingException, which
        // _ProcessHotBytes polls.
        System.Threading.Thread thread = new System.Threading.Thread(() =>
            {
                try
                {
                    _Unpack(hotBytesPath);
                }
                catch (Exception excp)
                {
                    Error = "unpack assets failed, message as: " + excp.Message;
                    Debug.LogError(Error);
                    _caughtUnpackingException = true;
                }
            });
        thread.Start();
    }

    /// <summary>
    /// 解压资源文件。
    /// </summary>
    /// <param name="hotBytesPath">Hot bytes path.</param>
    private void _Unpack(string hotBytesPath)
    {
        // Extracts into the parent of UAB_ROOT_PATH, which is persistentDataPath itself, and
        // reports progress to UnpackPercent. _unpacked is set only if Unpack returns without
        // throwing.
        UabPackTool.Unpack(hotBytesPath, Path.GetFullPath(UAB_ROOT_PATH + "/.."), _UpdateUnpackProgress);
        _unpacked = true;
    }

    /// <summary>
    /// 移除删除列表中的资源。
    /// </summary>
    private void _RemoveUnusedUabs()
    {
        // Reads uab.list from beside the uabs folder and deletes each uab whose recorded state is
        // Delete. _CombineInside throws for a listed name that resolves outside the uabs folder.
        UabInfo uabInfo = new UabInfo(Path.GetFullPath(UAB_ROOT_PATH + "/../" + UAB_LIST_NAME));
        uabInfo.LoadFromFile();
        foreach (var item in uabInfo.UabsMap)
        {
            if (item.Value.IOState == UabIOState.Delete)
            {
                File.Delete(_CombineInside(UAB_ROOT_PATH, item.Key));
            }
        }
    }

    /// <summary>
    /// 更新版本号。
    /// </summary>
    /// <param name="versionCode">Version code.</param>
    private void _UpdateVersionNumber(int versionCode)
    {
        // Replaces the in-memory current version and writes it to V.txt in the download folder.
        Singleton<GameInit>.Instance().CurrentVersion = new GameVersion(versionCode);
        Singleton<GameInit>.Instance().CurrentVersion.Save(Path.Combine(_downloadPath, "V.txt"));
    }

    /// <summary>
    /// 移除下载的热更新包。
    /// </summary>
    /// <param name="hotBytes">Hot bytes.</param>
    private void _RemoveHotBytesPackage(HotBytesItem hotBytes)
    {
        if (hotBytes.Parts == 1) // not slice.
        {
            string filepath = _CombineInside(_downloadPath, hotBytes.Name);
            if (File.Exists(filepath))
            {
                File.Delete(filepath);
            }
        }
        else // sliced;
        {
            // For a sliced package, deletes the combined file and then each slice, named with a
            // two-digit suffix; e.g. Parts 3 gives .part01, .part02 and .part03. Files that are
            // already missing are skipped.
            string compositedFilePath = Path.ChangeExtension(_CombineInside(_downloadPath, hotBytes.Name), null);
            if (File.Exists(compositedFilePath))
            {
                File.Delete(compositedFilePath);
            }
            for (int i = 0; i < hotBytes.Parts; i++)
            {
                string slicedFilePath = compositedFilePath + ".part" + (i + 1).ToString("d2");
                if (File.Exists(slicedFilePath))
                {
                    File.Delete(slicedFilePath);
                }
            }
        }
    }

    /// <summary>
    /// 选择热更新包。
    /// </summary>
    private void _ChooseDownloadableList()
    {
        // parentVersionCode holds the version of the most recent full package met while scanning
        // the list in order. An incremental entry is chosen only if it is newer than both that
        // parent and the current version. Example: [full 100, inc 101, inc 102] with current 101,
        // after the first download is done, chooses only 102.
        int parentVersionCode = 0;
        for (int i = 0; i < _hotBytesInfo.HotBytesList.Count; i++)
        {
            HotBytesItem hotBytes = _hotBytesInfo.HotBytesList[i];
            if (hotBytes.IsFullUpdate)
            {
                parentVersionCode = hotBytes.VersionCode;
                if (Game.Instance().IsResFirstDownloaded)
                {
                    continue;
                }
                GameVersion gameVersion = new GameVersion(_hotBytesInfo.HotBytesList[i].VersionCode);
                // A full package is taken only if its major.minor is not above the current
                // version's.
                if (gameVersion.MajorVersion > Singleton<GameInit>.Instance().CurrentVersion.MajorVersion
                    || gameVersion.MajorVersion == Singleton<GameInit>.Instance().CurrentVersion.MajorVersion
                    && gameVersion.MinorVersion > Singleton<GameInit>.Instance().CurrentVersion.MinorVersion)
                {
                    continue;
                }
            }
            else if (hotBytes.VersionCode > parentVersionCode)
            {
                if (_hotBytesInfo.HotBytesList[i].VersionCode <= Singleton<GameInit>.Instance().CurrentVersion.VersionCode)
                {
                    continue;
                }
            }
            else
            {
                continue;
            }
            _downloadableList.Add(hotBytes);
            TotalDownloadableCount++;
            TotalDownloadableSize += hotBytes.Size;
            // Entries already on disk count toward the downloaded progress at once, so progress
            // can start above zero.
            if (hotBytes.IsDownloaded) // download exists hotbytes. 
            {
                DownloadedCount++;
                DownloadedSize += hotBytes.Size;
                CurrentDownloadSize = DownloadedSize;
            }
        }
    }

    /// <summary>
    /// 检查本地资源列表文件是否与当前一致。
    /// </summary>
    /// <returns>The local res list.</returns>
    /// <param name="data">Data.</param>
    /// <param name="localPath">Local path.</param>
    private void _CheckLocalResList(byte[] data, string localPath)
    {
        // With no local res.list there is nothing to compare, and the version is left unchanged.
        if (!File.Exists(localPath))
        {
            return;
        }
        // if local file is same with remote, skip.
        string tempFilePath = Path.Combine(Application.temporaryCachePath, RES_LIST_FILENAME);
        using (FileStream fs = new FileStream(tempFilePath, FileMode.Create, FileAccess.ReadWrite))
        {
            fs.Write(data, 0, data.Length);
        }
        HotBytesInfo remoteHotBytesInfo = new HotBytesInfo();
        remoteHotBytesInfo.Load(tempFilePath);

        HotBytesInfo localHotBytesInfo = new HotBytesInfo();
        localHotBytesInfo.Load(localPath);
        // A local list longer than the remote one is deleted, and the version is left unchanged.
        if (localHotBytesInfo.HotBytesList.Count > remoteHotBytesInfo.HotBytesList.Count)
        {
            File.Delete(localPath);
            Debug.Log("delete local res.list.");
            return;
        }

        // Finds the first position where the two lists' checksums differ and moves the current
        // version back to one below that entry's version, so that incremental entry and later ones
        // are chosen again. Example: a mismatch at an entry with VersionCode 104 saves version
        // 103. If nothing differs, or the differing version is 0, the version stays as it is.
        int versionCode = 0;
        for (int i = 0; i < localHotBytesInfo.HotBytesList.Count; ++i)
        {
            if (localHotBytesInfo.HotBytesList[i].Checksum != remoteHotBytesInfo.HotBytesList[i].Checksum)
            {
                versionCode = localHotBytesInfo.HotBytesList[i].VersionCode;
                break;
            }
        }

        if (versionCode > 0)
        {
            _UpdateVersionNumber(versionCode - 1);
        }
    }

    /// <summary>
    /// 保存下载的文件。
    /// </summary>
    /// <param name="data">Data.</param>
    /// <param name="savedPath">Saved path.</param>
    private void _SaveDownloadedFile(byte[] data, string savedPath)
    {
        // Creates the target folder if it is missing; FileMode.Create replaces any existing file.
        string directory = Path.GetDirectoryName(savedPath);
        if (!Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }
        using (FileStream fs = new FileStream(savedPath, FileMode.Create, FileAccess.ReadWrite))
        {
            fs.Write(data, 0, data.Length);
        }
    }

    /// <summary>
    /// 修改资源包下载标志。
    /// </summary>
    private void _ModifyDownloadedFlags()
    {
        foreach (HotBytesItem item in _hotBytesInfo.HotBytesList)
        {
            // An entry counts as downloaded when a file with its name exists in the download
            // folder. The updated flags are then saved through _hotBytesInfo.
            string filepath = _CombineInside(_downloadPath, item.Name);
            if (File.Exists(filepath))
            {
                item.IsDownloaded = true;
            }
        }
        _hotBytesInfo.Save();
    }

    /// <summary>
    /// 更新解压进度。
    /// </summary>
    /// <param name="percent">Percent.</param>
    private void _UpdateUnpackProgress(int percent)
    {
        UnpackPercent = percent;
    }

    /// <summary>
    /// 组合路径并确保结果位于基础目录内。
    /// </summary>
    private static string _CombineInside(string baseDir, string name)
    {
        // Resolves both paths and requires the result to start with the base folder plus a
        // separator. Names that climb out, such as "../b", throw IOException. The comparison is
        // ordinal, so it is case-sensitive. Example: base "/data" with "a.uab" gives
        // "/data/a.uab".
        string fullBase = Path.GetFullPath(baseDir);
        string fullPath = Path.GetFullPath(Path.Combine(fullBase, name));
        string prefix = fullBase.EndsWith(Path.DirectorySeparatorChar.ToString()) ? fullBase : fullBase + Path.DirectorySeparatorChar;
        if (!fullPath.StartsWith(prefix, StringComparison.Ordinal))
        {
            throw new IOException("invalid file name: " + name);
        }
        return fullPath;
    }

    #endregion
}

/// <summary>
/// UAB on server's io state.
/// </summary>
public enum UabIOState
{
    /// <summary>
    /// uab.list stores these as their numbers (Keep 0, New 1, Update 2, Delete 3), so reordering
    /// them changes how existing files are read.
    /// </summary>
    Keep,
    New,
    Update,
    Delete
}

/// <summary>
/// Basic UAB item.
/// </summary>
public class UabItem
{
    public UabItem()
    {
    }

    public UabItem(uint checksum, UabIOState ioState)
    {
        Checksum = checksum;
        IOState = ioState;
    }

    /// <summary>
    /// Checksum of this Uab.
    /// </summary>
    public uint Checksum
    {
        get;
        set;
    }

    /// <summary> 
    /// New file:      not existed on local, but on server. 
    /// Update file:   exsited on local and server, but checksum is different. 
    /// Error file:    exsited on local and server, and checksum is the same, but file's size is zero. 
    /// Delete file:   existed on local, but not existed in server. 
    /// Keep file:     existed on local and server, and checksum is the same. No need any action. 
    /// </summary> 
    public UabIOState IOState
    {
        get;
        set;
    }
}

/// <summary>
/// UAB list info. This stores all UAB files info, including not necessary files.
/// </summary>
public class UabInfo
{
    /// <summary>
    /// Path of uab.list file.
    /// </summary>
    private string _filePath;

    /// <summary>
    /// Default construcitor
    /// </summary>
    private UabInfo()
    {
        // Used by Diff for its result list, which has no file path of its own.
        UabsMap = new Dictionary<string, UabItem>();
    }

    /// <summary>
    /// Construcitor with uab.list file path.
    /// </summary>
    public UabInfo(string filePath)
    {
        UabsMap = new Dictionary<string, UabItem>();
        _filePath = filePath;
    }

    /// <summary>
    /// Uabs.
    /// </summary>
    public Dictionary<string, UabItem> UabsMap
    {
        get;
        set;
    }

    /// <summary>
    /// Diff the specified local and remote.
    /// </summary>
    /// <returns>The diff.</returns>
    /// <param name="local">Local.</param>
    /// <param name="remote">Remote.</param>
    public static UabInfo Diff(UabInfo local, UabInfo remote)
    {
        // Returns null if either list is null. Local entries missing remotely become Delete;
        // entries in both become Update if the checksums differ, otherwise Keep, and all of these
        // keep the local checksum. Remote-only entries not marked Delete become New with the
        // remote checksum. Example: local {a:1, b:2} and remote {b:3, c:4} give a Delete, b Update
        // (checksum 2) and c New (4).
        if (local == null || remote == null)
        {
            return null;
        }
        Dictionary<string, UabItem> localMap = local.UabsMap;
        Dictionary<string, UabItem> remoteMap = remote.UabsMap;
        UabInfo resultUabInfo = new UabInfo();
        foreach (var item in localMap) // 删除本地多余的Uab文件，或更新checksum不匹配的Uab文件，或无改变的Uab文件。
        {
            if (!remoteMap.ContainsKey(item.Key))
            {
                resultUabInfo.UabsMap.Add(item.Key, new UabItem(item.Value.Checksum, UabIOState.Delete));
            }
            else
            {
                UabIOState ioState = (remoteMap[item.Key].Checksum != item.Value.Checksum) ? UabIOState.Update : UabIOState.Keep;
                resultUabInfo.UabsMap.Add(item.Key, new UabItem(item.Value.Checksum, ioState));
            }
        }

        foreach (var item in remoteMap) // 增加Uab文件。
        {
            if (!localMap.ContainsKey(item.Key) && item.Value.IOState != UabIOState.Delete)
            {
                resultUabInfo.UabsMap.Add(item.Key, new UabItem(item.Value.Checksum, UabIOState.New));
            }
        }

        return resultUabInfo;
    }

    /// <summary>
    /// Loads the file.
    /// </summary>
    public void LoadFromFile()
    {
        // A missing file only logs an error and leaves the map as it was.
        if (!File.Exists(_filePath))
        {
            Debug.LogError(string.Format("Load uab info list failed, file {0} doesn't exist.", _filePath));
            return;
        }
        using (StreamReader reader = new StreamReader(_filePath))
        {
            string line;
            // Entries are added to the existing map; if a name appears twice, the later line wins.
            while ((line = reader.ReadLine()) != null)
            {
                _ParseLine(line);
            }
        }
    }

    /// <summary>
    /// Save to the specified filePath.
    /// </summary>
    /// <param name="filePath">File path.</param>
    public void Save(string filePath = null)
    {
        // Falls back to the path given to the constructor when no path is passed.
        string path = filePath ?? _filePath;
		string directory = Path.GetDirectoryName(path);
		if (!Directory.Exists(directory))
		{
			Directory.CreateDirectory(directory);
		}
		// Sorting by name keeps the output order stable between saves.
		var orderedMap = from u in UabsMap
						 orderby u.Key
						 select u;
		using (StreamWriter writer = new StreamWriter(path))
		{
			foreach (var item in orderedMap)
			{
				// Each line is the checksum as 8 lowercase hex digits, the state number and the
				// name; e.g. checksum 255 with New for "x.uab" is written as "000000ff|1|x.uab".
				writer.WriteLine("{0}|{1}|{2}", item.Value.Checksum.ToString("x8"), (int)item.Value.IOState, item.Key);
			}
		}
    }

    /// <summary>
    /// Parses the line.
    /// </summary>
    /// <param name="line">Line.</param>
    private void _ParseLine(string line)
    {
        // Lines with fewer than three fields are ignored, and fields after the third are not read.
        // A malformed number makes uint.Parse or int.Parse throw, which ends LoadFromFile.
        string[] fields = line.Split(new char[] { '|' });
        if (fields.Length >= 3)
        {
            UabItem uab = new UabItem();
            uab.Checksum = uint.Parse(fields[0], NumberStyles.HexNumber);
            uab.IOState = (UabIOState)int.Parse(fields[1]);
            UabsMap[fields[2]] = uab;
        }
    }
}
