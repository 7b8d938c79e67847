using System;
using System.Collections;
using System.Text;

/// <summary>
/// Downloads a URL into memory, posting the data when there is some. IsDone is true only for a
/// download that completed.
/// </summary>
public class HttpDownloader : IDisposable
{
    HttpRequest m_request;

    public bool IsDone
    {
        get { return m_request != null && m_request.Success; }
    }

    public IEnumerator Download(string url, byte[] postData)
    {
        m_request = postData == null
            ? new HttpRequest(url, HttpRequest.RequestMethod.GET)
            : new HttpRequest(url, HttpRequest.RequestMethod.POST, Encoding.UTF8.GetString(postData));
        return m_request.Send();
    }

    public IEnumerator Download(string url, bool post)
    {
        return Download(url, post ? new byte[0] : null);
    }

    public string GetDataAsText()
    {
        return m_request == null ? string.Empty : m_request.Text;
    }

    public void Dispose()
    {
        if (m_request != null)
        {
            m_request.Dispose();
        }
    }
}
