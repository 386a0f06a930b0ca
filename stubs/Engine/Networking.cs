// Stand-in for UnityEngine.Networking over real HTTP (HttpClient). Setting: when STUB_SERVER is
// set (e.g. http://127.0.0.1:5080), every request goes to that address instead of its URL's
// scheme, host and port, keeping path and query.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly MultipartFormDataContent content = new();

        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            var part = new ByteArrayContent(contents);
            part.Headers.ContentType = MediaTypeHeaderValue.Parse(mimeType);
            content.Add(part, fieldName, fileName);
        }
    }
}

namespace UnityEngine.Networking
{
    public class UploadHandler
    {
        internal byte[] data;
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) => this.data = data;
    }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? null : System.Text.Encoding.UTF8.GetString(data);
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequest request;
        public override bool isDone => request.isDone;
    }

    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbHEAD = "HEAD";
        public const string kHttpVerbPOST = "POST";
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        private static readonly HttpClient Client = new() { Timeout = TimeSpan.FromSeconds(30) };
        private readonly Dictionary<string, string> _headers = new();
        private HttpContent _form;
        private volatile bool _done;

        public string url { get; set; }
        public string method { get; set; } = kHttpVerbGET;
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public bool isDone => _done;
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }

        public UnityWebRequest(string url) => this.url = url;
        public UnityWebRequest(string url, string method) : this(url) => this.method = method;

        public static UnityWebRequest Get(string uri) => new(uri) { downloadHandler = new DownloadHandlerBuffer() };

        public static UnityWebRequest Post(string uri, WWWForm formData) =>
            new(uri, kHttpVerbPOST) { downloadHandler = new DownloadHandlerBuffer(), _form = formData.content };

        public void SetRequestHeader(string name, string value) => _headers[name] = value;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            Task.Run(Send);
            return new UnityWebRequestAsyncOperation { request = this };
        }

        /// <summary>The address the request really goes to, after the STUB_SERVER setting.</summary>
        internal static string Route(string address)
        {
            var server = Environment.GetEnvironmentVariable("STUB_SERVER");
            return string.IsNullOrEmpty(server) ? address : server.TrimEnd('/') + new Uri(address).PathAndQuery;
        }

        private async Task Send()
        {
            try
            {
                using var message = new HttpRequestMessage(new HttpMethod(method), Route(url));
                var content = _form ?? (uploadHandler == null ? null : new ByteArrayContent(uploadHandler.data));
                foreach (var (name, value) in _headers)
                {
                    if (name.Equals("Content-Type", StringComparison.OrdinalIgnoreCase) && content != null)
                        content.Headers.ContentType = MediaTypeHeaderValue.Parse(value);
                    else message.Headers.TryAddWithoutValidation(name, value);
                }
                message.Content = content;
                using var response = await Client.SendAsync(message);
                var body = await response.Content.ReadAsByteArrayAsync();
                if (downloadHandler != null) downloadHandler.data = body;
                if (response.IsSuccessStatusCode) result = Result.Success;
                else
                {
                    result = Result.ProtocolError;
                    error = $"HTTP/1.1 {(int)response.StatusCode} {response.ReasonPhrase}";
                }
            }
            catch (Exception e)
            {
                result = Result.ConnectionError;
                error = e.Message;
            }
            _done = true;
        }

        public void Dispose() { }
    }
}
