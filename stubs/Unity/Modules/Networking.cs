// Stand-in for UnityEngine.Networking: UnityWebRequest does real HTTP through HttpClient and reads file:// URLs;
// WWWForm posts as a form, or multipart when it holds binary data; for https the certificateHandler decides, as in Unity.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<(string name, string value)> Fields = new List<(string, string)>();
        internal readonly List<(string name, byte[] data, string fileName, string mimeType)> Files = new List<(string, byte[], string, string)>();
        public void AddField(string fieldName, string value) => Fields.Add((fieldName, value ?? ""));
        public void AddField(string fieldName, int i) => Fields.Add((fieldName, i.ToString()));
        public void AddBinaryData(string fieldName, byte[] contents) => AddBinaryData(fieldName, contents, "file.dat", "application/octet-stream");
        public void AddBinaryData(string fieldName, byte[] contents, string fileName) => AddBinaryData(fieldName, contents, fileName, "application/octet-stream");
        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType) => Files.Add((fieldName, contents, fileName ?? "file.dat", mimeType ?? "application/octet-stream"));

        internal HttpContent ToContent()
        {
            if (Files.Count == 0) return new FormUrlEncodedContent(Fields.Select(f => new KeyValuePair<string, string>(f.name, f.value)));
            var multipart = new MultipartFormDataContent();
            foreach (var (name, value) in Fields) multipart.Add(new StringContent(value), name);
            foreach (var (name, data, fileName, mimeType) in Files)
            {
                var file = new ByteArrayContent(data);
                file.Headers.ContentType = MediaTypeHeaderValue.Parse(mimeType);
                multipart.Add(file, name, fileName);
            }
            return multipart;
        }
    }
}

namespace UnityEngine.Networking
{
    public abstract class CertificateHandler : IDisposable
    {
        protected virtual bool ValidateCertificate(byte[] certificateData) => false;
        internal bool Validate(byte[] certificateData) => ValidateCertificate(certificateData);
        public void Dispose() { }
    }

    public class DownloadHandler : IDisposable
    {
        internal byte[] Bytes = Array.Empty<byte>();
        public byte[] data => Bytes;
        public string text => Bytes.Length == 0 ? "" : Encoding.UTF8.GetString(Bytes);
        public string error { get; internal set; }
        public bool isDone { get; internal set; }
        internal virtual void Received(byte[] bytes) { Bytes = bytes; }
        public void Dispose() { }
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        readonly string _url;
        AudioClip _clip;
        public DownloadHandlerAudioClip(string url, AudioType audioType) { _url = url; }
        public AudioClip audioClip => _clip;
        internal override void Received(byte[] bytes)
        {
            base.Received(bytes);
            // Nothing is decoded and audioType is ignored: the clip takes the URL's file name and
            // one sample per downloaded byte, unlike Unity, which decodes the audio.
            _clip = new AudioClip { name = Path.GetFileNameWithoutExtension(new Uri(_url, UriKind.RelativeOrAbsolute).IsAbsoluteUri ? new Uri(_url).AbsolutePath : _url), samples = bytes.Length };
        }
        public static AudioClip GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerAudioClip)?.audioClip;
    }

    public class UploadHandler : IDisposable
    {
        public byte[] data { get; internal set; }
        public void Dispose() { }
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
        public string contentType { get; set; }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress = 0, Success = 1, ConnectionError = 2, ProtocolError = 3, DataProcessingError = 4 }
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";

        readonly Dictionary<string, string> _headers = new Dictionary<string, string>();
        HttpContent _content;
        volatile bool _isDone;

        public UnityWebRequest() { downloadHandler = new DownloadHandlerBuffer(); }
        public UnityWebRequest(string url, string method) : this() { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method)
        {
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }
        public string method { get; set; } = kHttpVerbGET;
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public CertificateHandler certificateHandler { get; set; }
        public int timeout { get; set; }
        public bool disposeCertificateHandlerOnDispose { get; set; } = true;
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public Result result { get; private set; } = Result.InProgress;
        public bool isDone => _isDone;
        public bool isNetworkError => result == Result.ConnectionError;
        public bool isHttpError => result == Result.ProtocolError;
        public float uploadProgress { get; private set; }
        public float downloadProgress { get; private set; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET);
        public static UnityWebRequest Post(string uri, WWWForm formData) => new UnityWebRequest(uri, kHttpVerbPOST) { _content = formData.ToContent() };
        public static UnityWebRequest Post(string uri, string postData) => new UnityWebRequest(uri, kHttpVerbPOST)
        {
            _content = new StringContent(postData ?? "", Encoding.UTF8, "application/x-www-form-urlencoded")
        };

        public void SetRequestHeader(string name, string value) => _headers[name] = value;
        public string GetResponseHeader(string name) => ResponseHeaders.TryGetValue(name, out string v) ? v : null;
        Dictionary<string, string> ResponseHeaders { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var operation = new UnityWebRequestAsyncOperation { webRequest = this };
            Task.Run(async () =>
            {
                try { await Perform(); }
                catch (Exception e) { Fail(Result.ConnectionError, Describe(e)); }
                downloadHandler.isDone = true;
                // Progress jumps to 1 only at the end, while Unity's request reports progress as
                // it runs.
                uploadProgress = 1f;
                downloadProgress = 1f;
                _isDone = true;
                operation.Complete();
            });
            return operation;
        }

        async Task Perform()
        {
            var uri = new Uri(url, UriKind.Absolute);
            if (uri.IsFile)
            {
                if (!File.Exists(uri.LocalPath)) { Fail(Result.ConnectionError, "Cannot connect to destination host"); return; }
                responseCode = 200;
                downloadHandler.Received(await File.ReadAllBytesAsync(uri.LocalPath));
                result = Result.Success;
                return;
            }

            using var handler = new HttpClientHandler();
            if (uri.Scheme == "https")
                handler.ServerCertificateCustomValidationCallback = (message, cert, chain, errors) =>
                    certificateHandler != null ? certificateHandler.Validate(cert.GetRawCertData()) : errors == System.Net.Security.SslPolicyErrors.None;
            // A timeout of 0 falls back to five minutes here, where Unity applies no timeout.
            using var client = new HttpClient(handler) { Timeout = timeout > 0 ? TimeSpan.FromSeconds(timeout) : TimeSpan.FromMinutes(5) };
            using var request = new HttpRequestMessage(new HttpMethod(method), uri);
            // The raw handler's contentType is not sent as a header here, unlike Unity.
            if (uploadHandler?.data != null) request.Content = new ByteArrayContent(uploadHandler.data);
            else if (_content != null) request.Content = _content;
            foreach (var header in _headers)
                if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value)) request.Content?.Headers.TryAddWithoutValidation(header.Key, header.Value);

            using HttpResponseMessage response = await client.SendAsync(request);
            uploadProgress = 1f;
            responseCode = (long)response.StatusCode;
            foreach (var header in response.Headers.Concat(response.Content.Headers)) ResponseHeaders[header.Key] = string.Join(",", header.Value);
            downloadHandler.Received(await response.Content.ReadAsByteArrayAsync());
            if (response.IsSuccessStatusCode) result = Result.Success;
            else Fail(Result.ProtocolError, $"HTTP/1.1 {responseCode} {response.ReasonPhrase}");
        }

        void Fail(Result kind, string message)
        {
            result = kind;
            error = message;
            downloadHandler.error = message;
        }

        static string Describe(Exception e)
        {
            if (e is HttpRequestException { InnerException: System.Security.Authentication.AuthenticationException }) return "Unable to complete SSL connection";
            if (e is TaskCanceledException) return "Request timeout";
            return "Cannot connect to destination host";
        }

        /// <summary>
        /// Does nothing here, so a running request still completes, while Unity cancels it.
        /// </summary>
        public void Abort() { }
        /// <summary>
        /// Releases nothing and ignores disposeCertificateHandlerOnDispose, which in Unity decides
        /// whether the certificate handler is disposed too.
        /// </summary>
        public void Dispose() { }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) =>
            new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAudioClip(uri, audioType), null);
    }

    public static class UnityWebRequestTexture
    {
        /// <summary>
        /// Gives a plain buffered GET here, not a request with Unity's texture download handler, so
        /// no texture is made.
        /// </summary>
        public static UnityWebRequest GetTexture(string uri) => UnityWebRequest.Get(uri);
    }
}
