// Stand-in for the browser's network objects of H5.Core.dom: WebSocket, URL and Blob.
#pragma warning disable CS8981 // lower-case names are the page's own names
using System.Net.WebSockets;
using System.Text;

namespace H5.Core
{
    public static partial class dom
    {
        public class WebSocket
        {
            private readonly ClientWebSocket _socket = new ClientWebSocket();
            private readonly CancellationTokenSource _cts = new CancellationTokenSource();
            private readonly Dictionary<string, List<Action<Event>>> _listeners = new Dictionary<string, List<Action<Event>>>();
            private readonly object _sendLock = new object();
            private Task _lastSend;
            private volatile int _readyState;

            public readonly int CONNECTING = 0;
            public readonly int OPEN = 1;
            public readonly int CLOSING = 2;
            public readonly int CLOSED = 3;

            /// <summary>
            /// Starts connecting in the background; events are raised one at a time from a background loop.
            /// </summary>
            public WebSocket(string url)
            {
                // An address that is not absolute throws UriFormatException here, while a browser
                // throws a SyntaxError DOMException.
                var connect = _socket.ConnectAsync(new Uri(url), _cts.Token);
                _lastSend = connect;
                // Events are raised on a background thread, not on the page's event loop as in a
                // browser.
                Task.Run(() => RunAsync(connect));
            }

            public int readyState => _readyState;

            public Action<Event> onclose { get; set; }

            public void addEventListener(string type, Action<Event> listener)
            {
                lock (_listeners)
                {
                    if (!_listeners.TryGetValue(type, out var list))
                    {
                        _listeners[type] = list = new List<Action<Event>>();
                    }
                    list.Add(listener);
                }
            }

            /// <summary>
            /// Sends the text once the socket is open; sends go out in call order.
            /// </summary>
            public void send(string data)
            {
                // A send made while the socket is still connecting waits for the connection here,
                // whereas a browser throws an InvalidStateError.
                Chain(() => _socket.SendAsync(Encoding.UTF8.GetBytes(data), WebSocketMessageType.Text, true, _cts.Token));
            }

            /// <summary>
            /// Starts the closing handshake (after the pending sends); the close event follows when it ends.
            /// </summary>
            public void close()
            {
                if (_readyState == CLOSED)
                {
                    return;
                }
                if (_readyState == CONNECTING)
                {
                    _cts.Cancel();
                    return;
                }
                _readyState = CLOSING;
                Chain(async () =>
                {
                    _cts.CancelAfter(TimeSpan.FromSeconds(5));
                    await _socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", _cts.Token);
                });
            }

            private void Chain(Func<Task> action)
            {
                lock (_sendLock)
                {
                    var previous = _lastSend;
                    _lastSend = Task.Run(async () =>
                    {
                        try
                        {
                            await previous;
                        }
                        catch
                        {
                        }
                        if (_socket.State != WebSocketState.Open)
                        {
                            return;
                        }
                        try
                        {
                            await action();
                        }
                        catch (Exception e)
                        {
                            console.error("WebSocket send failed", e);
                        }
                    });
                }
            }

            private async Task RunAsync(Task connect)
            {
                try
                {
                    await connect;
                }
                catch
                {
                    _readyState = CLOSED;
                    Raise(new Event("error"));
                    RaiseClose();
                    return;
                }

                _readyState = OPEN;
                Raise(new Event("open"));

                var buffer = new byte[8192];
                var message = new MemoryStream();
                try
                {
                    while (true)
                    {
                        var result = await _socket.ReceiveAsync(buffer, _cts.Token);
                        if (result.MessageType == WebSocketMessageType.Close)
                        {
                            if (_socket.State == WebSocketState.CloseReceived)
                            {
                                _readyState = CLOSING;
                                await _socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", _cts.Token);
                            }
                            break;
                        }
                        message.Write(buffer, 0, result.Count);
                        if (result.EndOfMessage)
                        {
                            // Binary frames are decoded as UTF-8 text too, unlike a browser, which
                            // delivers them as a Blob or ArrayBuffer.
                            Raise(new MessageEvent("message", Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length)));
                            message.SetLength(0);
                        }
                    }
                }
                catch
                {
                    _readyState = CLOSED;
                    if (!_cts.IsCancellationRequested)
                    {
                        Raise(new Event("error"));
                    }
                }

                _readyState = CLOSED;
                _socket.Dispose();
                RaiseClose();
            }

            private void RaiseClose()
            {
                // A plain Event without code, reason or wasClean, unlike the browser's CloseEvent.
                var e = new Event("close");
                Raise(e);
                Invoke(onclose, e);
            }

            private void Raise(Event e)
            {
                Action<Event>[] listeners;
                lock (_listeners)
                {
                    listeners = _listeners.TryGetValue(e.type, out var list) ? list.ToArray() : Array.Empty<Action<Event>>();
                }
                foreach (var listener in listeners)
                {
                    Invoke(listener, e);
                }
            }

            private static void Invoke(Action<Event> listener, Event e)
            {
                try
                {
                    listener?.Invoke(e);
                }
                catch (Exception ex)
                {
                    console.error("WebSocket " + e.type + " listener failed", ex);
                }
            }
        }

        public class URL
        {
            private readonly Uri _uri;

            /// <summary>
            /// Throws UriFormatException for an address that is not absolute.
            /// </summary>
            public URL(string url)
            {
                _uri = new Uri(url, UriKind.Absolute);
                if (_uri.IsFile && !url.TrimStart().StartsWith("file:", StringComparison.OrdinalIgnoreCase))
                {
                    throw new UriFormatException("Not an absolute URL: " + url);
                }
            }

            public string host => _uri.Authority;
        }

        public class Blob
        {
            public Blob(byte[] content, string type)
            {
                Content = content ?? Array.Empty<byte>();
                // The type is kept as given, while a browser lowercases it.
                this.type = type ?? "";
            }

            public byte[] Content { get; }

            public string type { get; }
        }
    }
}
