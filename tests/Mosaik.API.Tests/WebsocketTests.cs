/*
 * Tests the Websocket client against the shared server fixture, which replays a configured list of
 * "Type|scope|payload" lines to each socket it accepts and records the requests it gets. Each test
 * swaps in a fresh user and token, subscribes handlers (tied to components, scoped by UID or
 * unscoped), then calls Run, which connects, waits for a trailing end marker and disconnects.
 * Assertions check the connect request, delivery by scope and mount state, handler replacement,
 * logging of bad lines and that Disconnect stops reconnects.
 */
using System.Text.RegularExpressions;
using Mosaik.Schema;
using static H5.Core.dom;

namespace Mosaik.API.Tests
{
    [Collection("server")]
    public class WebsocketTests : IDisposable
    {
        private const SocketMsgType Note = SocketMsgType.Notification;
        private readonly ServerFixture _fixture;
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the user that was
        /// current before the test replaced it, and Dispose restores it.
        /// </summary>
        private readonly (UID128, string) _user = (CurrentUser.UID, CurrentUser.BearerToken);

        public WebsocketTests(ServerFixture fixture)
        {
            _fixture = fixture;
            (CurrentUser.UID, CurrentUser.BearerToken) = (UID128.New(), "socket-token");
        }

        public void Dispose() => (CurrentUser.UID, CurrentUser.BearerToken) = _user;

        /// <summary>
        /// Render returns the same element every time, so removing it detaches the element that was
        /// mounted.
        /// </summary>
        private sealed class Component : IComponent
        {
            private readonly HTMLElement _element = new HTMLElement();

            public HTMLElement Render() => _element;
        }

        private static Component Mounted()
        {
            var component = new Component();
            document.body.appendChild(component.Render());
            return component;
        }

        // Connects, lets the stand-in send the messages and a last one on a fresh scope, and disconnects once that one arrived.
        private async Task Run(params string[] messages)
        {
            // The probe has to stay mounted, or its end handler would not run and Eventually would
            // never succeed.
            var probe = Mounted();
            var end = UID128.New();
            var ended = false;
            Websocket.Subscribe(probe, Note, end, d => ended = true);
            // The end marker is appended last, so once it arrives every earlier message has been
            // handled.
            _fixture.Use(new Dictionary<string, object> { ["WEBSOCKET"] = messages.Append($"Notification|{end}|end").ToList() });
            Websocket.Connect(_fixture.Server.BaseUrl);
            try
            {
                await ServerFixture.Eventually(() => ended);
            }
            finally
            {
                // Runs even if Eventually throws, so no connection or probe element leaks into the
                // next test.
                Websocket.Disconnect();
                probe.Render().remove();
            }
        }

        [Fact]
        public async Task Connects_as_the_user_with_the_token_and_delivers_messages()
        {
            var got = new List<string>();
            Websocket.SubscribeForever(Note, got.Add);
            // The payload keeps its inner separator: only the first two fields are split off.
            await Run("Notification|-|hello|there");
            var socket = Assert.Single(_fixture.Received);
            // The fixture records the token in Body, so this checks the path, the user query and
            // the token together.
            Assert.Equal(("GET", $"/api/websocket?user={CurrentUser.UID}", "socket-token"), (socket.Method, socket.PathAndQuery, socket.Body));
            Assert.Equal(new[] { "hello|there" }, got);
        }

        [Fact]
        public async Task Token_Authorized_and_malformed_messages_are_not_delivered()
        {
            var component = Mounted();
            var got = new List<string>();
            Websocket.Subscribe(component, Note, got.Add);
            var log = new System.IO.StringWriter();
            var stderr = Console.Error;
            Console.SetError(log);
            try
            {
                // Three lines are malformed: no fields, an unknown type, and a missing payload;
                // only the last is delivered.
                await Run("garbage", "Unknown|-|x", "Notification|-", "Notification|-|ok");
            }
            finally
            {
                Console.SetError(stderr);
                component.Render().remove();
            }
            Assert.Equal(new[] { "ok" }, got);
            // Each of the three bad lines logs one "malformed" entry to standard error.
            Assert.Equal(3, Regex.Matches(log.ToString(), "malformed").Count);
            Assert.DoesNotContain("Token-Authorized", log.ToString());
        }

        [Fact]
        public async Task A_UID_scope_goes_only_to_handlers_of_that_scope()
        {
            var component = Mounted();
            var (scope, other) = (UID128.New(), UID128.New());
            var (scoped, elsewhere, unscoped) = (new List<string>(), new List<string>(), new List<string>());
            Websocket.Subscribe(component, Note, scope, scoped.Add);
            Websocket.Subscribe(component, Note, other, elsewhere.Add);
            Websocket.Subscribe(component, Note, unscoped.Add);
            // A UID nobody subscribed to reaches no one, not even the unscoped handler, while a
            // scope that is not a UID goes to the unscoped handler.
            await Run($"Notification|{scope}|s", $"Notification|{UID128.New()}|nobody", "Notification|not-a-uid|u");
            component.Render().remove();
            Assert.Equal(new[] { "s" }, scoped);
            Assert.Empty(elsewhere);
            Assert.Equal(new[] { "u" }, unscoped);
        }

        [Fact]
        public async Task A_handler_runs_only_while_its_component_is_mounted()
        {
            var component = new Component();
            var got = new List<string>();
            Websocket.Subscribe(component, Note, got.Add);
            // The component is not mounted yet, so "before" is dropped; after removal "removed" is
            // dropped as well.
            await Run("Notification|-|before");
            document.body.appendChild(component.Render());
            await Run("Notification|-|mounted");
            component.Render().remove();
            await Run("Notification|-|removed");
            Assert.Equal(new[] { "mounted" }, got);
        }

        [Fact]
        public async Task Subscribing_again_replaces_the_handler()
        {
            var component = Mounted();
            var scope = UID128.New();
            var (first, second, firstScoped, secondScoped) = (new List<string>(), new List<string>(), new List<string>(), new List<string>());
            Websocket.Subscribe(component, Note, first.Add);
            // A second subscription for the same component, type and scope replaces the first;
            // scoped and unscoped subscriptions are kept separately.
            Websocket.Subscribe(component, Note, second.Add);
            Websocket.Subscribe(component, Note, scope, firstScoped.Add);
            Websocket.Subscribe(component, Note, scope, secondScoped.Add);
            await Run("Notification|-|x", $"Notification|{scope}|y");
            component.Render().remove();
            Assert.Empty(first.Concat(firstScoped));
            Assert.Equal(new[] { "x", "y" }, second.Concat(secondScoped));
        }

        [Fact]
        public async Task Disconnect_does_not_reconnect()
        {
            _fixture.Use();
            Websocket.Connect(_fixture.Server.BaseUrl, 1);
            await ServerFixture.Eventually(() => _fixture.Received.Count == 1);
            Websocket.Disconnect();
            await Task.Delay(2000); // the close event comes about a second after Disconnect
            // Still one request after the delay, so Disconnect did not trigger a reconnect.
            Assert.Single(_fixture.Received);
            Assert.True(Websocket.IsClosed);
        }
    }
}
