/*
 * Builds one HTTP request to the back-end and sends it. New starts the URL at the scheme, host and
 * port of window.location.href plus "/api". Each WithX call records parameters, headers, a body
 * factory or a flag on the instance and returns it. Every terminal call goes through
 * SendForTextAsync or SendForBlobAsync into SendAsync, which builds the message, adds the bearer
 * token from CurrentUser, links the cancellation sources, counts the request as in progress and
 * turns failing status codes into exceptions. All instances share one static HttpClient and one
 * static counter that drives the "loading" class on the body.
 */
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using H5;
using Mosaik.Schema;
using Newtonsoft.Json;
using static H5.Core.dom;
using static H5.Core.es5;

namespace Mosaik.Helpers
{
    /// <summary>
    /// Fluent builder for one request to the back-end server. Every WithX changes this builder and
    /// returns it; the terminal calls send the request and read the answer.
    /// </summary>
    public sealed class REQ
    {
        /// <summary>
        /// Thrown when the server answers 400 Bad Request.
        /// </summary>
        public sealed class BadRequestException : Exception
        {
            public BadRequestException(string message) : base(message) { }
        }

        /// <summary>
        /// With an infinite timeout a request ends only when the answer arrives or a token cancels
        /// it. The client also serves as the lock for the progress counter.
        /// </summary>
        private static readonly HttpClient _client = new HttpClient() { Timeout = Timeout.InfiniteTimeSpan };
        /// <summary>
        /// Number of requests in flight that show progress. It is changed only inside the lock in
        /// ShowProgress.
        /// </summary>
        private static int _requestsShowingProgress;

        private string _url;
        /// <summary>
        /// A list rather than a dictionary, so repeated names are all sent, in the order they were
        /// added.
        /// </summary>
        private readonly List<KeyValuePair<string, string>> _parameters = new List<KeyValuePair<string, string>>();
        private readonly Dictionary<string, string> _headers = new Dictionary<string, string>();
        /// <summary>
        /// A factory, so SendAsync builds fresh content for each send. The content it builds is
        /// disposed together with that request.
        /// </summary>
        private Func<HttpContent> _body;
        private bool _withBearerToken = true;
        private bool _withAutoLogin = true;
        private bool _withProgressBar = true;
        private bool _objectLiteralResponse;
        private CancellationToken _cancellationToken;
        private CancellationTokenSource _cancelOnUnmount;
        private Action<string> _onStatus;

        private REQ(string url)
        {
            _url = url;
        }

        public static REQ New(params string[] parts)
        {
            return new REQ(new Uri(window.location.href).GetLeftPart(UriPartial.Authority) + "/api").AppendPath(parts);
        }

        public static REQ FromURL(string url) => new REQ(url);

        public REQ AppendPath(params string[] segments)
        {
            if (segments != null)
            {
                foreach (var segment in segments)
                {
                    // Each segment is escaped as a whole, so "a/b" becomes the single segment
                    // "a%2Fb". A null segments array adds nothing, but a null segment inside it
                    // makes EscapeDataString throw.
                    _url += "/" + Uri.EscapeDataString(segment);
                }
            }
            return this;
        }

        public REQ WithParameter(string name, string value)
        {
            // A null value is sent as an empty value, as in "name=".
            _parameters.Add(new KeyValuePair<string, string>(name, value ?? ""));
            return this;
        }

        /// <summary>
        /// A null or empty value adds no parameter at all.
        /// </summary>
        public REQ WithParameterIfNotEmpty(string name, string value) => string.IsNullOrEmpty(value) ? this : WithParameter(name, value);

        public REQ Skip(int count) => WithParameter("skip", count.ToString());

        public REQ Limit(int count) => WithParameter("limit", count.ToString());

        /// <summary>
        /// The body is serialized here, at call time, so later changes to the object are not sent.
        /// Any body set earlier is replaced, because only one body factory is kept.
        /// </summary>
        public REQ WithBody<T>(T body) => WithStringBody(JsonConvert.SerializeObject(body), "application/json");

        public REQ WithObjectLiteralBody(object body) => WithBody(body);

        public REQ WithStringBody(string body) => WithStringBody(body, "text/plain");

        private REQ WithStringBody(string body, string mediaType)
        {
            _body = () => new StringContent(body, Encoding.UTF8, mediaType);
            return this;
        }

        public REQ WithBlob(Blob blob, string field)
        {
            // The request holds a single multipart part under the given field name, with the file
            // name "blob".
            _body = () => new MultipartFormDataContent() { { new ByteArrayContent(blob.Content), field, "blob" } };
            return this;
        }

        public REQ WithHeader(string name, string value)
        {
            // A repeated name replaces the earlier value.
            _headers[name] = value;
            return this;
        }

        public REQ WithHeaders(Dictionary<string, string> headers)
        {
            foreach (var kv in headers)
            {
                WithHeader(kv.Key, kv.Value);
            }
            return this;
        }

        public REQ WithCancellationToken(CancellationToken cancellationToken)
        {
            _cancellationToken = cancellationToken;
            return this;
        }

        /// <summary>
        /// The request is cancelled when the element is removed from the page.
        /// </summary>
        public REQ CancelIfUnmount(HTMLElement element)
        {
            _cancelOnUnmount = new CancellationTokenSource();
            // The token of this source is linked into the request in SendAsync.
            element.Removed += _cancelOnUnmount.Cancel;
            return this;
        }

        /// <summary>
        /// The answer is read as it streams: every line before the last goes to onStatus, the last
        /// line is the answer.
        /// </summary>
        public REQ LongRunningStatus(Action<string> onStatus)
        {
            _onStatus = onStatus;
            return this;
        }

        public REQ WithObjectLiteralResponse()
        {
            _objectLiteralResponse = true;
            return this;
        }

        public REQ WithoutProgressBar()
        {
            _withProgressBar = false;
            return this;
        }

        public REQ WithoutBearerToken()
        {
            _withBearerToken = false;
            return this;
        }

        public REQ WithoutAutoLogin()
        {
            _withAutoLogin = false;
            return this;
        }

        public string GetURL()
        {
            if (_parameters.Count == 0) return _url;
            // Keys and values are escaped and joined in the order they were added. Example: _url
            // ".../api/search" with skip "0" and q "a b" gives ".../api/search?skip=0&q=a%20b".
            return _url + "?" + string.Join("&", _parameters.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value)));
        }

        public Task<string> GetAsync() => SendForTextAsync(HttpMethod.Get);
        public Task<string> PostAsync() => SendForTextAsync(HttpMethod.Post);
        public Task<string> PutAsync() => SendForTextAsync(HttpMethod.Put);
        public Task<string> DeleteAsync() => SendForTextAsync(HttpMethod.Delete);

        public async Task<T> GetAsync<T>() => Parse<T>(await GetAsync());
        public async Task<T> PostAsync<T>() => Parse<T>(await PostAsync());
        public async Task<T> PutAsync<T>() => Parse<T>(await PutAsync());
        public async Task<T> DeleteAsync<T>() => Parse<T>(await DeleteAsync());

        public async Task<Blob> GetBlobAsync()
        {
            // The file name worked out from the answer is dropped here.
            var (blob, _) = await SendForBlobAsync(HttpMethod.Get);
            return blob;
        }

        public Task<(Blob, string)> PostBlobFileAsync() => SendForBlobAsync(HttpMethod.Post);

        /// <summary>
        /// Saves the blob the way the page's downloads do: into the current folder under the given name.
        /// </summary>
        public static bool TryDownloadFromBlob(Blob blob, string fileName)
        {
            try
            {
                // Path.GetFileName keeps only the last part of the name, so "dir/report.pdf" is
                // written as "report.pdf" in the current directory, and an existing file with that
                // name is overwritten.
                File.WriteAllBytes(Path.Combine(Directory.GetCurrentDirectory(), Path.GetFileName(fileName)), blob.Content);
                return true;
            }
            catch (Exception e)
            {
                // A failure is logged and reported as false; it is not thrown.
                console.error("download failed", e);
                return false;
            }
        }

        public Task TryToDownloadFileViaGetAsync() => TryToDownloadAsync(HttpMethod.Get);

        public async Task TryToDownloadFileViaPostAsync(string fileName)
        {
            // The caller's name is used, and any name the server gives is ignored.
            var (blob, _) = await SendForBlobAsync(HttpMethod.Post);
            TryDownloadFromBlob(blob, fileName);
        }

        public Task TryToDownloadViaPostAsync() => TryToDownloadAsync(HttpMethod.Post);

        /// <summary>
        /// Saves the answer under the name the server or the address gives.
        /// </summary>
        private async Task TryToDownloadAsync(HttpMethod method)
        {
            var (blob, fileName) = await SendForBlobAsync(method);
            TryDownloadFromBlob(blob, fileName);
        }

        /// <summary>
        /// The node with the given UID, or null when the server has none.
        /// </summary>
        public static Task<Node> GetNodeAsync(UID128 uid) => New("node", uid).GetNodeOrNullAsync();

        /// <summary>
        /// The node with the given type and key, or null when the server has none.
        /// </summary>
        public static Task<Node> GetNodeAsync(string nodeType, string key) => New("node", "get").WithParameter("nodeType", nodeType).WithParameter("key", key).GetNodeOrNullAsync();

        private async Task<Node> GetNodeOrNullAsync()
        {
            try
            {
                return await GetAsync<Node>();
            }
            catch (HttpRequestException e) when (e.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
        }

        private T Parse<T>(string text)
        {
            // An empty or whitespace body gives default(T): null for reference types and 0 for
            // numbers.
            if (string.IsNullOrWhiteSpace(text)) return default(T);

            // For string, a body such as hello is returned raw, while "\"hello\"" still goes
            // through JSON and yields hello.
            if (typeof(T) == typeof(string) && !text.TrimStart().StartsWith("\"")) return (T)(object)text;

            // WithObjectLiteralResponse switches parsing from Newtonsoft deserialization to the
            // page's JSON.parse followed by As<T>.
            return _objectLiteralResponse ? JSON.parse(text).As<T>() : JsonConvert.DeserializeObject<T>(text);
        }

        private async Task<(Blob, string)> SendForBlobAsync(HttpMethod method)
        {
            return await SendAsync(method, async (response, token) =>
            {
                var bytes = await response.Content.ReadAsByteArrayAsync();
                var type = response.Content.Headers.ContentType?.ToString() ?? "";
                var disposition = response.Content.Headers.ContentDisposition;
                // The name comes from FileNameStar, then FileName, with quotes trimmed. Otherwise
                // it is the last path segment unescaped, so ".../files/report%20q1.pdf" gives
                // "report q1.pdf"; the query string is never part of _url.
                var fileName = (disposition?.FileNameStar ?? disposition?.FileName)?.Trim('"') ?? Uri.UnescapeDataString(_url.Split('/').Last());
                return (new Blob(bytes, type), fileName);
            });
        }

        private Task<string> SendForTextAsync(HttpMethod method)
        {
            return SendAsync(method, async (response, token) =>
            {
                // Without a status callback the whole body is read as one string.
                if (_onStatus is null) return await response.Content.ReadAsStringAsync();

                using var reader = new StreamReader(await response.Content.ReadAsStreamAsync());
                string line, last = null;
                while ((line = await reader.ReadLineAsync(token)) != null)
                {
                    token.ThrowIfCancellationRequested();
                    // Lines are held one step behind, so a line reaches onStatus only after the
                    // next one arrives. Example: "10%", "50%", "{...}" sends "10%" and "50%" to
                    // onStatus and returns "{...}". An empty body returns "".
                    if (last != null) _onStatus(last);
                    last = line;
                }
                return last ?? "";
            });
        }

        private async Task<T> SendAsync<T>(HttpMethod method, Func<HttpResponseMessage, CancellationToken, Task<T>> read)
        {
            // The URL and the body are taken at send time, so parameters added after construction
            // are still included. With no body factory, Content stays null.
            using var request = new HttpRequestMessage(method, GetURL()) { Content = _body?.Invoke() };

            foreach (var header in _headers)
            {
                // A header the request header collection refuses, such as a content header, is
                // dropped without error.
                request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }

            // Set after the header loop, so it replaces any Authorization header given through
            // WithHeader.
            if (_withBearerToken && !string.IsNullOrEmpty(CurrentUser.BearerToken))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", CurrentUser.BearerToken);
            }

            // Either the caller's token or removal of the element cancels the request. Each one
            // falls back to CancellationToken.None when it was never set.
            using var cancellation = CancellationTokenSource.CreateLinkedTokenSource(_cancellationToken, _cancelOnUnmount?.Token ?? CancellationToken.None);

            // The increment happens before the try and the decrement in finally, so the counter
            // stays balanced when sending, status checks or reading throw.
            ShowProgress(+1);
            try
            {
                // ResponseHeadersRead returns as soon as the headers arrive, which lets
                // SendForTextAsync stream status lines as they come.
                using var response = await _client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellation.Token);

                if (response.StatusCode == HttpStatusCode.Unauthorized && _withAutoLogin)
                {
                    // Navigation does not stop this call: a 401 still reaches the failure check
                    // below and throws.
                    Tesserae.Router.Navigate("#/login");
                }

                if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    // The body text of the 400 answer becomes the exception message.
                    throw new BadRequestException(await response.Content.ReadAsStringAsync());
                }

                if (!response.IsSuccessStatusCode)
                {
                    throw new HttpRequestException($"{method} {_url} failed with {(int)response.StatusCode} {response.ReasonPhrase}", null, response.StatusCode);
                }

                // Reading runs inside the try, so the page shows progress until the body has been
                // read.
                return await read(response, cancellation.Token);
            }
            finally
            {
                ShowProgress(-1);
            }
        }

        /// <summary>
        /// The page shows it is busy (the class "loading" on the body) while any request that shows
        /// progress is in flight.
        /// </summary>
        private void ShowProgress(int change)
        {
            // Requests without a progress bar skip both the increment and the decrement, so they
            // never touch the counter.
            if (!_withProgressBar) return;

            lock (_client)
            {
                _requestsShowingProgress += change;
                // Example: with two requests in flight the count goes 2, then 1, and the class
                // stays; it is removed only when the count reaches 0.
                if (_requestsShowingProgress > 0)
                {
                    document.body.classList.add("loading");
                }
                else
                {
                    document.body.classList.remove("loading");
                }
            }
        }
    }
}
