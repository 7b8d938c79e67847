// Stand-in for Unity's WWW: a real HTTP GET started on construction; a coroutine that yields it
// resumes once it is done.
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW
    {
        static readonly HttpClient s_client = new HttpClient();
        readonly Task m_task;
        byte[] m_bytes = new byte[0];
        string m_error;

        public WWW(string url)
        {
            m_task = Task.Run(async () =>
            {
                try
                {
                    using (HttpResponseMessage response = await s_client.GetAsync(url))
                    {
                        m_bytes = await response.Content.ReadAsByteArrayAsync();
                        if (!response.IsSuccessStatusCode)
                        {
                            m_error = (int)response.StatusCode + " " + response.ReasonPhrase;
                        }
                    }
                }
                catch (Exception e)
                {
                    m_error = e.Message;
                }
            });
        }

        public bool isDone { get { return m_task.IsCompleted; } }

        public string error { get { return isDone ? m_error : null; } }

        public string text { get { return isDone ? Encoding.UTF8.GetString(m_bytes) : string.Empty; } }
    }
}
