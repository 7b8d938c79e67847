/*
 * Runs the whole download on a thread-pool task started by DownloadAsync, while the main thread
 * polls IsDone, Success, errorCode and DownloadedLength. Bytes stream into "<name>.download"
 * beside the target and are moved over the final name only after their size and md5 match.
 * DownloadedLength is changed with Interlocked so the polling side always reads a whole 64-bit
 * count. Stop cancels the shared token, which ends a pending request or read with an exception
 * that is caught and reported as DOWNLOAD_FAILED.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Downloads one file into a folder on a background task, under the URL's file name, and checks
/// its size and md5. A valid file already there is kept and not fetched again. The file gets its
/// name only once it is valid, so a name on disk always means a whole file.
/// </summary>
public class HttpDownloader2 : IDisposable
{
    public enum ErrorCode
    {
        NONE,
        DOWNLOAD_FAILED,
        FILE_VALID_FAILED
    }

    static readonly HttpClient s_client = new HttpClient();

    string m_url;
    string m_checksum;
    long m_size;
    long m_downloadedLength;
    Task m_task;
    CancellationTokenSource m_cancel = new CancellationTokenSource();

    public HttpDownloader2(string url, string checksum, long size)
    {
        m_url = url;
        m_checksum = checksum;
        m_size = size;
        // The URL's last path segment, e.g. a URL ending in /files/a.pkg gives a.pkg.
        DownloadFileName = Path.GetFileName(url);
    }

    public string DownloadFileName { get; private set; }

    public bool IsDone
    {
        // True once the task has ended in any way; Success and errorCode tell how it ended.
        get { return m_task != null && m_task.IsCompleted; }
    }

    public bool Success { get; private set; }

    public int errorCode { get; private set; }

    public long DownloadedLength
    {
        get { return Interlocked.Read(ref m_downloadedLength); }
    }

    public void DownloadAsync(string directory)
    {
        string path = Path.Combine(directory, DownloadFileName);
        m_task = Task.Run(async () =>
        {
            string tempPath = path + ".download";
            try
            {
                if (File.Exists(path) && IsValid(path))
                {
                    // A file that is already valid counts as fully downloaded, so progress shows
                    // the whole size.
                    Interlocked.Exchange(ref m_downloadedLength, m_size);
                    Success = true;
                    return;
                }
                // ResponseHeadersRead returns once the headers arrive, so the body is streamed in
                // 8 KB chunks rather than buffered whole.
                using (HttpResponseMessage response = await s_client.GetAsync(m_url, HttpCompletionOption.ResponseHeadersRead, m_cancel.Token))
                {
                    // A non-2xx status throws here and ends as DOWNLOAD_FAILED.
                    response.EnsureSuccessStatusCode();
                    using (Stream input = await response.Content.ReadAsStreamAsync(m_cancel.Token))
                    using (FileStream output = new FileStream(tempPath, FileMode.Create))
                    {
                        byte[] buffer = new byte[8192];
                        int read;
                        while ((read = await input.ReadAsync(buffer, 0, buffer.Length, m_cancel.Token)) > 0)
                        {
                            output.Write(buffer, 0, read);
                            Interlocked.Add(ref m_downloadedLength, read);
                        }
                    }
                }
                // A wrong size or md5 deletes the temp file, so the next attempt starts from
                // empty.
                if (!IsValid(tempPath))
                {
                    File.Delete(tempPath);
                    errorCode = (int)ErrorCode.FILE_VALID_FAILED;
                    return;
                }
                // Overwrite is on, so an older file already at the final name is replaced.
                File.Move(tempPath, path, true);
                Success = true;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError(string.Format("download {0} failed: {1}", m_url, e.Message));
                errorCode = (int)ErrorCode.DOWNLOAD_FAILED;
            }
        });
    }

    public void Stop()
    {
        m_cancel.Cancel();
    }

    public void Dispose()
    {
        m_cancel.Dispose();
    }

    bool IsValid(string path)
    {
        return new FileInfo(path).Length == m_size && Md5Sum.Calc(File.ReadAllBytes(path)) == m_checksum;
    }
}
