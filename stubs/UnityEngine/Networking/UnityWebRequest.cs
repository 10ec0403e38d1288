// Stand-in for UnityEngine.Networking.UnityWebRequest, its async operation and download handler:
// real HTTP through one shared HttpClient. The request is work that the host waits for; the frame
// loop takes the response in, then marks the operation done on the main thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError
        }

        private static readonly HttpClient _client = new HttpClient();
        private static readonly ConcurrentQueue<(UnityWebRequest request, byte[] data, Result result, string error)> _responses
            = new ConcurrentQueue<(UnityWebRequest, byte[], Result, string)>();
        private readonly Dictionary<string, string> _headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly CancellationTokenSource _abort = new CancellationTokenSource();
        private UnityWebRequestAsyncOperation _operation;
        private byte[] _body;
        private string _contentType;

        static UnityWebRequest()
        {
            EngineLoop.PreUpdate += TakeResponses;
        }

        private UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public string url { get; }

        public string method { get; set; }

        public DownloadHandler downloadHandler { get; private set; }

        public Result result { get; private set; } = Result.InProgress;

        public string error { get; private set; }

        public static UnityWebRequest Get(string uri)
            => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };

        /// <summary>A POST of the form (url-encoded, or multipart when it holds binary data); `method` may be changed before sending.</summary>
        public static UnityWebRequest Post(string uri, WWWForm formData)
            => new UnityWebRequest(uri, "POST")
            {
                downloadHandler = new DownloadHandlerBuffer(),
                _body = formData.Encode(out string contentType),
                _contentType = contentType
            };

        public void SetRequestHeader(string name, string value) => _headers[name] = value;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (_operation != null)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin sending the request again");
            }
            _operation = new UnityWebRequestAsyncOperation(this);
            var message = new HttpRequestMessage(new HttpMethod(method), url);
            if (_body != null)
            {
                message.Content = new ByteArrayContent(_body);
                message.Content.Headers.TryAddWithoutValidation("Content-Type", _contentType);
            }
            foreach (var (name, value) in _headers)
            {
                if (name.Equals("Content-Type", StringComparison.OrdinalIgnoreCase) && message.Content != null)
                {
                    message.Content.Headers.Remove(name);
                }
                if (!message.Headers.TryAddWithoutValidation(name, value))
                {
                    message.Content?.Headers.TryAddWithoutValidation(name, value);
                }
            }
            EngineLoop.BeginWork();
            Task.Run(() => Send(message, _abort.Token));
            return _operation;
        }

        private async Task Send(HttpRequestMessage message, CancellationToken token)
        {
            try
            {
                using var response = await _client.SendAsync(message, token);
                var data = await response.Content.ReadAsByteArrayAsync(token);
                int code = (int)response.StatusCode;
                _responses.Enqueue(code >= 400
                    ? (this, data, Result.ProtocolError, $"HTTP/1.1 {code} {response.ReasonPhrase}")
                    : (this, data, Result.Success, null));
            }
            catch (Exception)
            {
                string text = token.IsCancellationRequested ? "Request aborted" : "Cannot connect to destination host";
                _responses.Enqueue((this, Array.Empty<byte>(), Result.ConnectionError, text));
            }
        }

        /// <summary>The frame loop's step: the responses that arrived complete their operations, on the main thread.</summary>
        private static void TakeResponses()
        {
            while (_responses.TryDequeue(out var response))
            {
                var request = response.request;
                request.result = response.result;
                request.error = response.error;
                if (request.downloadHandler != null)
                {
                    request.downloadHandler.data = response.data;
                }
                request._operation.Complete();
                EngineLoop.EndWork();
            }
        }

        /// <summary>Aborts the request if it is still in flight.</summary>
        public void Dispose()
        {
            if (result == Result.InProgress && _operation != null)
            {
                _abort.Cancel();
            }
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) => webRequest = request;

        public UnityWebRequest webRequest { get; }
    }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; }

        /// <summary>
        /// Always decoded as UTF-8, where Unity takes the charset named in the response's
        /// Content-Type and falls back to UTF-8 only when none is given.
        /// </summary>
        public string text => data == null ? "" : Encoding.UTF8.GetString(data);
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }
}
