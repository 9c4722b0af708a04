// Stand-in for the back-end server: answers /api/ requests from a table of replies and prints each request.
using System.Collections;
using System.Net.WebSockets;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Mosaik.Backend
{
    public sealed record Received(string Method, string PathAndQuery, string Authorization, string Body)
    {
        public override string ToString() => $"{Method} {PathAndQuery} | {Authorization} | {Body}";
    }

    public sealed class StubServerHandle : IAsyncDisposable, IDisposable
    {
        private readonly WebApplication _app;
        private readonly List<Received> _received = new List<Received>();
        private volatile IDictionary<string, object> _replies;
        private bool _stopped;

        internal StubServerHandle(WebApplication app, IDictionary<string, object> replies)
        {
            _app = app;
            _replies = replies;
        }

        public string BaseUrl { get; internal set; }

        public IReadOnlyList<Received> Received
        {
            get { lock (_received) { return _received.ToList(); } }
        }

        internal IDictionary<string, object> Replies => _replies;

        internal WebApplication App => _app;

        public void SetReplies(IDictionary<string, object> replies) => _replies = new Dictionary<string, object>(replies);

        internal void Add(Received received)
        {
            lock (_received) { _received.Add(received); }
            Console.WriteLine(received);
        }

        public async Task StopAsync()
        {
            if (_stopped)
            {
                return;
            }
            _stopped = true;
            await _app.StopAsync();
            await _app.DisposeAsync();
        }

        public ValueTask DisposeAsync() => new ValueTask(StopAsync());

        public void Dispose() => StopAsync().GetAwaiter().GetResult();
    }

    public static class StubServer
    {
        public static Task<StubServerHandle> StartAsync(IDictionary<string, object> replies) => StartAsync(replies, new[] { "--urls", "http://127.0.0.1:0" });

        /// <summary>
        /// Reads a replies file: one JSON object whose properties are the replies by "METHOD route".
        /// </summary>
        public static Dictionary<string, object> ReadReplies(string file) => JObject.Parse(File.ReadAllText(file)).Properties().ToDictionary(p => p.Name, p => (object)p.Value);

        public static async Task Main(string[] args)
        {
            var file = args.SkipWhile(a => a != "--replies").Skip(1).FirstOrDefault();
            var replies = file is null ? new Dictionary<string, object>() : ReadReplies(file);
            var server = await StartAsync(replies, args);
            Console.WriteLine($"listening on {server.BaseUrl}");
            await server.App.WaitForShutdownAsync();
        }

        private static async Task<StubServerHandle> StartAsync(IDictionary<string, object> replies, string[] args)
        {
            var builder = WebApplication.CreateSlimBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var app = builder.Build();
            var server = new StubServerHandle(app, new Dictionary<string, object>(replies));
            app.UseWebSockets();
            app.Run(context => AnswerAsync(context, server));
            await app.StartAsync();
            server.BaseUrl = app.Urls.First().TrimEnd('/') + "/";
            return server;
        }

        private static async Task AnswerAsync(HttpContext context, StubServerHandle server)
        {
            var request = context.Request;
            var path = request.Path.Value ?? "";
            var route = path.StartsWith("/api/") ? path.Substring(5) : path.TrimStart('/');
            var authorization = request.Headers.Authorization.ToString();

            if (route == "websocket" && context.WebSockets.IsWebSocketRequest)
            {
                await WebSocketAsync(context, server, path, authorization);
                return;
            }

            server.Add(new Received(request.Method, path + request.QueryString, authorization, await ReadBodyAsync(request)));

            var status = 200;
            object reply = null;
            foreach (var pair in server.Replies)
            {
                var parts = pair.Key.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                var code = 200;
                if (parts.Length == 3 && int.TryParse(parts[0], out code))
                {
                    parts = parts.Skip(1).ToArray();
                }
                if (parts.Length == 2 && parts[0] == request.Method && parts[1] == route)
                {
                    status = code;
                    reply = pair.Value;
                    break;
                }
            }

            context.Response.StatusCode = status;
            if (reply is null)
            {
                return;
            }
            context.Response.ContentType = IsText(reply) ? "text/plain; charset=utf-8" : "application/json; charset=utf-8";
            await context.Response.WriteAsync(Text(reply));
        }

        private static async Task<string> ReadBodyAsync(HttpRequest request)
        {
            if (request.ContentType?.StartsWith("multipart/form-data") == true)
            {
                var form = await request.ReadFormAsync();
                return string.Join(", ", form.Select(f => $"{f.Key}={f.Value}").Concat(form.Files.Select(f => $"{f.Name}({f.Length} bytes)")));
            }
            using var reader = new StreamReader(request.Body, Encoding.UTF8);
            return await reader.ReadToEndAsync();
        }

        private static async Task WebSocketAsync(HttpContext context, StubServerHandle server, string path, string authorization)
        {
            using var socket = await context.WebSockets.AcceptWebSocketAsync();
            var lifetime = context.RequestServices.GetRequiredService<IHostApplicationLifetime>();
            using var cancel = CancellationTokenSource.CreateLinkedTokenSource(context.RequestAborted, lifetime.ApplicationStopping);
            try
            {
                var token = await ReceiveAsync(socket, cancel.Token);
                server.Add(new Received(context.Request.Method, path + context.Request.QueryString, authorization, token));
                if (token is null)
                {
                    return;
                }
                await SendAsync(socket, "Token-Authorized", cancel.Token);
                if (server.Replies.TryGetValue("WEBSOCKET", out var messages) && messages is IEnumerable list && !IsText(messages))
                {
                    foreach (var message in list)
                    {
                        await SendAsync(socket, Text(message), cancel.Token);
                    }
                }
                while (await ReceiveAsync(socket, cancel.Token) is not null)
                {
                }
                await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, cancel.Token);
            }
            catch (Exception e) when (e is OperationCanceledException || e is WebSocketException)
            {
            }
        }

        private static async Task<string> ReceiveAsync(WebSocket socket, CancellationToken token)
        {
            var buffer = new byte[4096];
            using var text = new MemoryStream();
            WebSocketReceiveResult result;
            do
            {
                result = await socket.ReceiveAsync(buffer, token);
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    return null;
                }
                text.Write(buffer, 0, result.Count);
            }
            while (!result.EndOfMessage);
            return Encoding.UTF8.GetString(text.ToArray());
        }

        private static Task SendAsync(WebSocket socket, string message, CancellationToken token)
        {
            return socket.SendAsync(Encoding.UTF8.GetBytes(message), WebSocketMessageType.Text, true, token);
        }

        private static bool IsText(object value) => value is string || value is JValue { Type: JTokenType.String };

        private static string Text(object value) => value is JValue { Type: JTokenType.String } v ? (string)v : value as string ?? JsonConvert.SerializeObject(value);
    }
}
