// Stand-in for the engine's UnityEngine.Networking.UnityWebRequest: sends with System.Net.Http, file:// reads the file, jar:file:// the app package's.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";

        private static readonly HttpClient s_client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        private readonly Dictionary<string, string> _requestHeaders = new Dictionary<string, string>();
        private Task<Response> _task;
        private CancellationTokenSource _cancel;
        private UnityWebRequestAsyncOperation _operation;
        private bool _done;

        private class Response
        {
            public long Code;
            public string Status;
            public byte[] Body;
        }

        public UnityWebRequest() : this(null, kHttpVerbGET)
        {
        }

        public UnityWebRequest(string url) : this(url, kHttpVerbGET)
        {
        }

        public UnityWebRequest(string url, string method) : this(url, method, null, null)
        {
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        /// <summary>
        /// url, method, handlers and timeout stay settable after SendWebRequest here, where Unity
        /// throws InvalidOperationException once the request has been sent.
        /// </summary>
        public string url { get; set; }

        public string method { get; set; }

        public DownloadHandler downloadHandler { get; set; }

        public UploadHandler uploadHandler { get; set; }

        public int timeout { get; set; }

        public long responseCode { get; private set; }

        public string error { get; private set; }

        /// <summary>
        /// responseCode, error, isNetworkError and the handler's data are filled only when this
        /// getter runs Poll, directly or through the poller SendWebRequest registers, so until then
        /// they keep their defaults even if the reply has arrived; Unity updates them between
        /// frames.
        /// </summary>
        public bool isDone
        {
            get
            {
                Poll();
                return _done;
            }
        }

        public bool isNetworkError { get; private set; }

        public bool isHttpError
        {
            get { return responseCode >= 400; }
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            UploadHandlerRaw upload = new UploadHandlerRaw(formData.data);
            UnityWebRequest request = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), upload);
            foreach (KeyValuePair<string, string> header in formData.headers)
            {
                request.SetRequestHeader(header.Key, header.Value);
            }
            return request;
        }

        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            WWWForm form = new WWWForm();
            foreach (KeyValuePair<string, string> field in formFields)
            {
                form.AddField(field.Key, field.Value);
            }
            return Post(uri, form);
        }

        /// <summary>
        /// Accepts any name and value, and silently replaces an earlier value for the same name;
        /// Unity throws ArgumentException for a null or empty name and InvalidOperationException
        /// once the request has been sent, whereas headers set after sending are simply not sent
        /// here.
        /// </summary>
        public void SetRequestHeader(string name, string value)
        {
            _requestHeaders[name] = value;
        }

        [Obsolete("Use SendWebRequest.")]
        public AsyncOperation Send()
        {
            return SendWebRequest();
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (_operation != null)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin sending the request again");
            }
            _operation = new UnityWebRequestAsyncOperation(this);
            _cancel = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
            _task = Run(_cancel.Token);
            EngineLoop.AddPoller(() => isDone);
            return _operation;
        }

        public void Abort()
        {
            if (_cancel != null && !_done)
            {
                _cancel.Cancel();
            }
        }

        private async Task<Response> Run(CancellationToken token)
        {
            // An app package's file (jar:file://<package>!/<entry>), as the engine reads one on Android.
            int entry = url.IndexOf("!/", StringComparison.Ordinal);
            if (url.StartsWith("jar:file://", StringComparison.Ordinal) && entry > 0)
            {
                using (ZipArchive package = ZipFile.OpenRead(url.Substring("jar:file://".Length, entry - "jar:file://".Length)))
                using (var body = new MemoryStream())
                {
                    ZipArchiveEntry file = package.GetEntry(url.Substring(entry + 2));
                    if (file == null)
                    {
                        throw new FileNotFoundException("No " + url);
                    }
                    using (Stream stream = file.Open())
                    {
                        await stream.CopyToAsync(body, token).ConfigureAwait(false);
                    }
                    return new Response { Code = 0, Body = body.ToArray() };
                }
            }
            Uri uri = new Uri(url);
            if (uri.IsFile)
            {
                byte[] bytes = await File.ReadAllBytesAsync(uri.LocalPath, token).ConfigureAwait(false);
                return new Response { Code = 0, Body = bytes };
            }
            using (HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method), uri))
            {
                if (uploadHandler != null && uploadHandler.data != null)
                {
                    message.Content = new ByteArrayContent(uploadHandler.data);
                    message.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType ?? "application/octet-stream");
                }
                foreach (KeyValuePair<string, string> header in _requestHeaders)
                {
                    if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value) && message.Content != null)
                    {
                        message.Content.Headers.Remove(header.Key);
                        message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }
                using (HttpResponseMessage reply = await s_client.SendAsync(message, token).ConfigureAwait(false))
                {
                    return new Response
                    {
                        Code = (long)reply.StatusCode,
                        Status = "HTTP/" + reply.Version + " " + (int)reply.StatusCode + " " + reply.ReasonPhrase,
                        Body = await reply.Content.ReadAsByteArrayAsync(token).ConfigureAwait(false)
                    };
                }
            }
        }

        // On the main thread: takes the finished task's result, like the engine does between frames.
        private void Poll()
        {
            if (_done || _task == null || !_task.IsCompleted)
            {
                return;
            }
            _done = true;
            if (_task.IsFaulted || _task.IsCanceled)
            {
                isNetworkError = true;
                Exception e = _task.Exception != null ? _task.Exception.GetBaseException() : null;
                error = _task.IsCanceled ? (_cancel.IsCancellationRequested && timeout > 0 ? "Request timeout" : "Request aborted") : "Cannot connect to destination host" + (e != null ? ": " + e.Message : string.Empty);
            }
            else
            {
                Response response = _task.Result;
                responseCode = response.Code;
                if (isHttpError)
                {
                    error = response.Status;
                }
                if (downloadHandler != null)
                {
                    downloadHandler.Receive(response.Body);
                }
            }
            _operation.Complete();
        }

        public void Dispose()
        {
            Abort();
            if (downloadHandler != null)
            {
                downloadHandler.Dispose();
            }
            if (uploadHandler != null)
            {
                uploadHandler.Dispose();
            }
        }
    }
}
