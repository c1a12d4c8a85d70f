// Stand-in for Unity: UnityWebRequest, handing the request on to HttpClient.
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text = "";
    }

    public class UnityWebRequest : IDisposable
    {
        static HttpClient client = new HttpClient();
        string url;
        Task task;

        public DownloadHandler downloadHandler = new DownloadHandler();
        public string error;
        public bool isNetworkError;
        public bool isHttpError;
        public long responseCode;
        // seconds; 0: none but HttpClient's own
        public int timeout;

        public bool isDone => task != null && task.IsCompleted;

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest { url = uri };
        }

        /// <summary>
        /// Unity's EscapeURL writes a space as '+', whereas Uri.EscapeDataString here writes %20.
        /// </summary>
        public static string EscapeURL(string s)
        {
            return Uri.EscapeDataString(s);
        }

        /// <summary>
        /// Returns nothing, whereas Unity's SendWebRequest returns an operation that can be awaited
        /// or polled.
        /// </summary>
        public void SendWebRequest()
        {
            task = Task.Run(async () =>
            {
                try
                {
                    using CancellationTokenSource cts = timeout > 0 ? new CancellationTokenSource(timeout * 1000) : new CancellationTokenSource();
                    HttpResponseMessage response = await client.GetAsync(url, cts.Token);
                    responseCode = (long)response.StatusCode;
                    downloadHandler.text = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        isHttpError = true;
                        error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                    }
                }
                catch (Exception e)
                {
                    isNetworkError = true;
                    error = e.Message;
                }
            });
        }

        // Unity frees the request's native buffers here; this one holds none
        public void Dispose()
        {
        }
    }
}
