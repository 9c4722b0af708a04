/*
 * Keeps one browser WebSocket to the server and dispatches its text messages to registered
 * callbacks by message type and optional scope UID. Connect opens the socket only when none is
 * open, sending is enabled and a user is known; it sends the bearer token once the socket opens
 * and can schedule itself again after a close. Subscribe and SubscribeForever fill two static
 * handler tables that the message listener reads. Handlers tied to a component fire only while
 * that component is mounted, and they are pruned lazily when a message of their key arrives.
 */
using Tesserae;
using H5;
using static H5.Core.dom;
using Mosaik.Schema;
using System;
using System.Collections.Generic;
using System.Linq;
using UID;

namespace Mosaik.API
{
    public static class Websocket
    {
        public delegate void WebSocketMessageEventHandler(MessageEvent messageEvent);

        /// <summary>
        /// Only the setter is public; while the value is false, Connect does nothing.
        /// </summary>
        public static bool IsEnabled { private get; set; } = true;
        static bool _authenticated = false;
        static WebSocket _es5WebSocket;
        /// <summary>
        /// True when no socket exists (before Connect or after Disconnect) or when it is closing or
        /// closed; Connect relies on this to avoid opening a second socket.
        /// </summary>
        public static bool IsClosed
        {
            get
            {
                if (_es5WebSocket is WebSocket es5WebSocket)
                {
                    if (_es5WebSocket.readyState == es5WebSocket.CLOSED
                        || _es5WebSocket.readyState == es5WebSocket.CLOSING)
                    {
                        return true;
                    }
                }
                else
                {
                    return true;
                }

                return false;
            }
        }

        static event WebSocketMessageEventHandler _onMessage;

        /// <summary>
        /// Dereferences _es5WebSocket without a check, so a socket must exist. The onclose handler
        /// is swapped for a no-op first so the reconnect timer set by Connect does not run for this
        /// close.
        /// </summary>
        public static void Disconnect()
        {
            _authenticated = false;
            _es5WebSocket.onclose = e => { };//Basically removeEventHandler
            _es5WebSocket.close();
            _es5WebSocket = null;
        }

        /// <summary>
        /// Ties a callback to its component's mount state. With a component, messages pass only
        /// after WhenMounted and before WhenRemoved, and the handler expires once both have fired.
        /// With a null component it is active at once and never expires.
        /// </summary>
        class ServerEventHandler
        {
            internal Tesserae.IComponent Component;
            Action<string> _onMessage;
            bool _isActive;
            bool _isUnmounted;

            public ServerEventHandler(Tesserae.IComponent component, Action<string> onMessage)
            {
                Component = component;

                if (component != null)
                {
                    component.WhenMounted(() => _isActive = true);
                    component.WhenRemoved(() => _isUnmounted = true);
                }
                else
                {
                    _isActive = true;
                }

                _onMessage = onMessage;
            }

            public void Raise(string data)
            {
                // If mounted (set by .WhenMounted()
                // and not unmounted (set by .WhenRemoved())
                if (_isActive && !_isUnmounted)
                {
                    _onMessage(data);
                }
            }

            public bool IsExpired()
            {
                return _isActive && _isUnmounted;
            }
        }

        static Dictionary<SocketMsgType, Dictionary<UID128, List<ServerEventHandler>>> _scopedEventHandlers = new Dictionary<SocketMsgType, Dictionary<UID128, List<ServerEventHandler>>>();
        static Dictionary<SocketMsgType, List<ServerEventHandler>> _eventHandlers                           = new Dictionary<SocketMsgType, List<ServerEventHandler>>();


        /// <summary>
        /// reconnectAfter is a base delay in milliseconds; a value of zero or less, including the
        /// default -1, installs no reconnect handler.
        /// </summary>
        public static void Connect(string serverUrl, int reconnectAfter = -1)
        {
            if (IsClosed && IsEnabled)
            {
                if (UID128.IsNull(CurrentUser.UID))
                    return; // not authorized.


                // The scheme follows the page rather than serverUrl, so an https page gives wss
                // and anything else gives ws; only the host is taken from serverUrl.
                var protocol = window.location.href.StartsWith("https", StringComparison.InvariantCultureIgnoreCase) ? "wss" : "ws";

                _es5WebSocket = new WebSocket($"{protocol}://{new URL(serverUrl).host}/api/websocket?user={CurrentUser.UID}");
                // Connection opened
                if (reconnectAfter > 0)
                {
                    _es5WebSocket.onclose = e =>
                    {
                        _authenticated = false;
                        // The delay is scaled by a random factor in [0, 15), so reconnectAfter
                        // 1000 retries after 0 to 15 seconds; the retry passes Connect's IsClosed
                        // check because the socket has closed.
                        window.setTimeout(a => Connect(serverUrl, reconnectAfter), reconnectAfter * Script.Write<int>("Math.random() * 15"));
                    };
                }
                _es5WebSocket.addEventListener("open", e => _es5WebSocket.send(CurrentUser.BearerToken));
                _es5WebSocket.addEventListener("error", e =>
                {
                    _authenticated = false;
                    console.error("ws err ", e);
                });

                // Listen for messages
                _es5WebSocket.addEventListener("message", e =>
                {
                    MessageEvent msgEvent = e.As<MessageEvent>();
                    if (msgEvent.data == "Token-Authorized")
                    {
                        _authenticated = true;
                        return;
                    }
                    // Messages take the form Type|scope|data, where Type must parse as a
                    // SocketMsgType; fewer than three fields or an unknown type are logged and
                    // dropped.
                    var splits = msgEvent.data.As<string>().Split('|');
                    if (splits.Length < 3 || !Enum.TryParse(splits[0], out SocketMsgType msgType ))
                    {
                        console.error("got malformed server msg : " + msgEvent.data);
                        return;
                    }
                    // The fields after the second are joined again so pipes inside the payload
                    // survive: "X|abc|a|b" gives data "a|b".
                    string data = string.Join("|", splits.Skip(2));
                    
                    // A valid UID in the second field sends the message only to scoped handlers
                    // for that type and UID, never to unscoped ones; if no scope matches, nothing
                    // runs.
                    if (UID128.IsValid(splits[1]))
                    {
                        if (UID128.LooksValid(splits[1]) && UID128.IsValid(splits[1]))
                        {
                            if (_scopedEventHandlers.TryGetValue(msgType, out var groupEventHandlers))
                            {
                                if (groupEventHandlers.TryGetValue(new UID128(splits[1]), out var groupUIDEvnts))
                                {
                                    // Expired handlers are removed before raising, so a removed
                                    // component's entry stays until a message for its key arrives.
                                    groupUIDEvnts.RemoveAll(h => h.IsExpired());
                                    foreach (var handler in groupUIDEvnts)
                                        handler.Raise(data);
                                }
                            }
                            else
                            {
                                // We are not listening for updates to this group
                            }
                        }
                    }
                    else if (_eventHandlers.TryGetValue(msgType, out var evnts))
                    {
                        evnts.RemoveAll(h => h.IsExpired());
                        foreach (var handler in evnts)
                            handler.Raise(data);
                    }
                });
            }
        }

        /// <summary>
        ///  Subscribes to a server-event, if there are any incoming server events they 
        ///  will call the given method with the message data.
        /// </summary>
        /// <param name="msgType"></param>
        /// <param name="onMessage"></param>
        public static void SubscribeForever(SocketMsgType msgType, Action<string> onMessage)
        {
            // With no component, the handler stays active and is never pruned, and each call adds
            // another entry, even for the same callback.
            _eventHandlers
                .GetOrAdd(msgType, type => new List<ServerEventHandler>())
                .Add(new ServerEventHandler(null, onMessage));
        }


        /// <summary>
        /// Subscribes to a server event for as long as the given component is mounted,
        /// replacing any earlier subscription of the same component to that event.
        /// </summary>
        /// <param name="container"></param>
        /// <param name="msgType"></param>
        /// <param name="onMessage"></param>
        public static void Subscribe(Tesserae.IComponent container,
                                     SocketMsgType msgType,
                                     Action<string> onMessage)
        {
            // The first pass creates the list if needed and drops this container's earlier entry,
            // leaving one handler per component; a null container also matches and removes
            // SubscribeForever entries.
            _eventHandlers
                .GetOrAdd(msgType, type => new List<ServerEventHandler>())
                .RemoveAll(c => c.Component == container);
            _eventHandlers
                .GetOrAdd(msgType, type => new List<ServerEventHandler>())
                .Add(new ServerEventHandler(container, onMessage));
        }
        public static void Subscribe(Tesserae.IComponent container,
                                     SocketMsgType msgType,
                                     UID128 scope,
                                     Action<string> onMessage)
        {
            // Same replace-then-add step within the list for this type and scope, so one component
            // can hold separate subscriptions for different scopes.
            _scopedEventHandlers
                 .GetOrAdd(msgType, type => new Dictionary<UID128, List<ServerEventHandler>>())
                 .GetOrAdd(scope, s => new List<ServerEventHandler>())
                 .RemoveAll(c => c.Component == container);
            _scopedEventHandlers
                .GetOrAdd(msgType, type => new Dictionary<UID128, List<ServerEventHandler>>())
                .GetOrAdd(scope, s => new List<ServerEventHandler>())
                .Add(new ServerEventHandler(container, onMessage));
        }
    }
}
