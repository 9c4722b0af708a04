using Mosaik.Backend;
using static H5.Core.dom;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Mosaik.API.Tests
{
    /// <summary>
    /// Starts the back-end stand-in once on a free loopback port and points the page's address at it.
    /// Each test gives its replies with Use and reads what the stand-in received since then.
    /// </summary>
    public sealed class ServerFixture : IAsyncLifetime
    {
        private int _seen;

        public StubServerHandle Server { get; private set; }

        public async Task InitializeAsync()
        {
            Server = await StubServer.StartAsync(new Dictionary<string, object>());
            window.location.href = Server.BaseUrl;
        }

        public Task DisposeAsync() => Server.StopAsync();

        /// <summary>
        /// Sets the replies for one test, points the page back at the stand-in and forgets the requests seen so far.
        /// </summary>
        public void Use(IDictionary<string, object> replies = null)
        {
            Server.SetReplies(replies ?? new Dictionary<string, object>());
            window.location.href = Server.BaseUrl;
            _seen = Server.Received.Count;
        }

        public void Use(params (string, object)[] replies) => Use(replies.ToDictionary(r => r.Item1, r => r.Item2));

        /// <summary>
        /// What the stand-in received since the last Use.
        /// </summary>
        public IReadOnlyList<Received> Received => Server.Received.Skip(_seen).ToList();

        /// <summary>
        /// Method, path and query of each request since the last Use.
        /// </summary>
        public string[] Sent => Received.Select(r => r.Method + " " + r.PathAndQuery).ToArray();

        /// <summary>
        /// Asserts that request i since the last Use was this method and path after /api/ (with its query), and returns it.
        /// </summary>
        public Received At(int i, string request)
        {
            var received = Received[i];
            Assert.Equal(request, received.Method + " " + received.PathAndQuery.Substring(5));
            return received;
        }

        /// <summary>
        /// Signs the page in with the token until the returned scope is disposed, then puts the earlier one back.
        /// </summary>
        public static IDisposable Token(string token)
        {
            var previous = CurrentUser.BearerToken;
            CurrentUser.BearerToken = token;
            return new Scope(() => CurrentUser.BearerToken = previous);
        }

        private sealed class Scope(Action end) : IDisposable
        {
            public void Dispose() => end();
        }

        /// <summary>
        /// Waits up to five seconds for a condition that timers or background work make true.
        /// </summary>
        public static async Task Eventually(Func<bool> condition)
        {
            for (var waited = 0; !condition(); waited += 20)
            {
                Assert.True(waited < 5000, "condition not met in time");
                await Task.Delay(20);
            }
        }
    }

    [CollectionDefinition("server")]
    public sealed class ServerCollection : ICollectionFixture<ServerFixture> { }
}
