// Stand-in for the Unity engine: web requests. A request to this machine is sent through
// System.Net.Http, and so is one to a host that NORVELIA_HOSTS maps to this machine
// ("host=127.0.0.1:port", comma-separated); this machine has no route outside, so a request to any
// other host fails at once, as it does with no network, and nothing is sent.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        private static readonly HttpClient Client = new HttpClient();

        private readonly Uri uri;
        private Task sending;
        private long responseCode;

        private UnityWebRequest(string url)
        {
            this.uri = new Uri(url);
            foreach (var entry in (Environment.GetEnvironmentVariable("NORVELIA_HOSTS") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                var pair = entry.Split('=', 2);
                if (pair.Length == 2 && string.Equals(pair[0].Trim(), this.uri.Host, StringComparison.OrdinalIgnoreCase))
                {
                    this.uri = new Uri(this.uri.Scheme + "://" + pair[1].Trim() + this.uri.PathAndQuery);
                }
            }
        }

        public static UnityWebRequest Get(string url)
        {
            return new UnityWebRequest(url);
        }

        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        public bool isNetworkError => this.sending != null && this.sending.IsFaulted;

        public bool isHttpError => this.responseCode >= 400;

        public string error => this.isNetworkError ? this.sending.Exception.InnerException.Message : this.isHttpError ? "HTTP/1.1 " + this.responseCode : null;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            this.sending = this.uri.IsLoopback ? this.Send() : Task.FromException(new HttpRequestException("Cannot resolve destination host"));
            return new UnityWebRequestAsyncOperation(this.sending);
        }

        private async Task Send()
        {
            using (var response = await Client.GetAsync(this.uri))
            {
                this.responseCode = (long)response.StatusCode;
                this.downloadHandler.text = await response.Content.ReadAsStringAsync();
            }
        }

        public void Dispose()
        {
        }
    }

    public class DownloadHandler
    {
        public string text { get; internal set; }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        private readonly Task sending;

        internal UnityWebRequestAsyncOperation(Task sending)
        {
            this.sending = sending;
        }

        public override bool isDone => this.sending.IsCompleted;
    }
}
