// Stand-in for Unity's AsyncOperation and UnityEngine.Networking.UnityWebRequest (DrainPlan runs without Unity).
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>Work running in the background; coroutines wait until isDone.</summary>
    public class AsyncOperation
    {
        /// <summary>
        /// In Unity, progress and isDone are read-only properties. Here they are writable fields,
        /// volatile because the background download sets them while the main thread polls them.
        /// </summary>
        public volatile float progress;
        public volatile bool isDone;
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal byte[] bytes;

        internal DownloadHandler()
        {
        }

        public byte[] data => bytes;

        public string text => bytes == null ? "" : Encoding.UTF8.GetString(bytes);
    }

    /// <summary>Keeps the whole response body in memory.</summary>
    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public DownloadHandlerBuffer()
        {
        }
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation()
        {
        }
    }

    /// <summary>
    /// A GET request sent with HttpClient in the background. The environment variable
    /// DRAINPLAN_HOSTS ("host=http://127.0.0.1:8765,other=...") sends a named host elsewhere.
    /// </summary>
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        private static readonly HttpClient client = new HttpClient();

        private readonly string url;
        private readonly CancellationTokenSource cancel = new CancellationTokenSource();
        private volatile string failure;
        private volatile int outcome = (int)Result.InProgress;

        private UnityWebRequest(string url)
        {
            this.url = url;
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerBuffer() };
        }

        public DownloadHandler downloadHandler { get; set; }

        public Result result => (Result)outcome;

        public string error => failure;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            UnityWebRequestAsyncOperation operation = new UnityWebRequestAsyncOperation();
            Task.Run(() => Download(operation));
            return operation;
        }

        public void Dispose()
        {
            cancel.Cancel();
        }

        private async Task Download(UnityWebRequestAsyncOperation operation)
        {
            try
            {
                using HttpResponseMessage response = await client.GetAsync(Redirect(url), HttpCompletionOption.ResponseHeadersRead, cancel.Token);
                long? length = response.Content.Headers.ContentLength;
                using Stream stream = await response.Content.ReadAsStreamAsync(cancel.Token);
                MemoryStream body = new MemoryStream();
                byte[] chunk = new byte[81920];
                int read;
                while ((read = await stream.ReadAsync(chunk, cancel.Token)) > 0)
                {
                    body.Write(chunk, 0, read);
                    if (length > 0)
                    {
                        operation.progress = (float)body.Length / length.Value;
                    }
                }
                if (downloadHandler != null)
                {
                    downloadHandler.bytes = body.ToArray();
                }
                int code = (int)response.StatusCode;
                if (code >= 400)
                {
                    failure = "HTTP/1.1 " + code + " " + response.ReasonPhrase;
                    outcome = (int)Result.ProtocolError;
                }
                else
                {
                    outcome = (int)Result.Success;
                }
            }
            catch (Exception e)
            {
                failure = e.Message;
                outcome = (int)Result.ConnectionError;
            }
            operation.progress = 1f;
            operation.isDone = true;
        }

        /// <summary>The url with scheme, host and port replaced when DRAINPLAN_HOSTS names its host.</summary>
        private static Uri Redirect(string url)
        {
            Uri uri = new Uri(url);
            string hosts = Environment.GetEnvironmentVariable("DRAINPLAN_HOSTS") ?? "";
            foreach (string pair in hosts.Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = pair.Trim().Split('=', 2);
                if (parts.Length == 2 && string.Equals(parts[0], uri.Host, StringComparison.OrdinalIgnoreCase))
                {
                    Uri target = new Uri(parts[1]);
                    return new UriBuilder(uri) { Scheme = target.Scheme, Host = target.Host, Port = target.Port }.Uri;
                }
            }
            return uri;
        }
    }
}
