/*
 * Send starts Run on a task, and the returned enumerator yields once a frame until it ends, so the
 * caller reads Success, Data and Text after the yield. The timeout is set on the cancellation
 * source in the constructor, so it counts from construction, not from Send. Any exception, a
 * timeout included, is logged and leaves Success false.
 */
using System;
using System.Collections;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// One HTTP request, sent on a worker task; a coroutine yields Send() until the answer is in.
/// Success means a 2xx answer within the timeout (seconds).
/// </summary>
public class HttpRequest : IDisposable
{
    public enum RequestMethod
    {
        GET,
        POST,
    }

    static readonly HttpClient s_client = new HttpClient();

    string m_url;
    RequestMethod m_method;
    string m_body;
    CancellationTokenSource m_cancel;

    public HttpRequest(string url, RequestMethod method, string body = null, int timeout = 30)
    {
        m_url = url;
        m_method = method;
        m_body = body;
        m_cancel = new CancellationTokenSource(TimeSpan.FromSeconds(timeout));
    }

    public static string TimeStamp
    {
        // The current Unix time in seconds, as "?t=<seconds>", to append to a URL.
        get { return "?t=" + DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }
    }

    public bool Success { get; private set; }

    public byte[] Data { get; private set; }

    public string Text
    {
        get { return Data == null ? string.Empty : Encoding.UTF8.GetString(Data); }
    }

    public IEnumerator Send()
    {
        Task task = Run();
        while (!task.IsCompleted)
        {
            yield return null;
        }
    }

    async Task Run()
    {
        try
        {
            using (HttpRequestMessage message = new HttpRequestMessage(m_method == RequestMethod.POST ? HttpMethod.Post : HttpMethod.Get, m_url))
            {
                if (m_body != null)
                {
                    // A body is always sent as UTF-8 JSON, whatever the method.
                    message.Content = new StringContent(m_body, Encoding.UTF8, "application/json");
                }
                using (HttpResponseMessage response = await s_client.SendAsync(message, m_cancel.Token))
                {
                    Data = await response.Content.ReadAsByteArrayAsync(m_cancel.Token);
                    // An error status still keeps its body in Data, with Success false.
                    Success = response.IsSuccessStatusCode;
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError("http request failed: " + m_url + ", " + e.Message);
        }
    }

    public void Dispose()
    {
        // Cancelling first stops a request still in flight before the token source is released.
        m_cancel.Cancel();
        m_cancel.Dispose();
    }
}
