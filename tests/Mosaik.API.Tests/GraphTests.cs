/*
 * Tests graph queries, node operations, graph administration and renderer definitions against the
 * shared fixture by checking recorded requests and their JSON bodies. Two tests depend on timing.
 * View marks are sent without awaiting and must be polled for. A held reply keeps one request open
 * so two concurrent fetches can be compared. NodesDeleted is static, so its test unsubscribes in
 * finally.
 */
using Mosaik.Schema;
using Mosaik.Schema.DataImport;
using Newtonsoft.Json;

namespace Mosaik.API.Tests
{
    [Collection("server")]
    public class GraphTests
    {
        private readonly ServerFixture _fixture;

        public GraphTests(ServerFixture fixture) => _fixture = fixture;

        [Fact]
        public async Task Graph_queries_pick_the_format_and_send_the_start()
        {
            var a = UID128.New();
            var b = UID128.New();
            var index = UID64.New();
            // All three queries post to the same route, so one reply serves them all.
            _fixture.Use(new Dictionary<string, object> { ["POST query"] = new { UIDs = new[] { b } } });
            Assert.Equal(new[] { b }, (await Query.StartAt(a).GetUIDsAsync()).UIDs.ToArray());
            Assert.NotNull(await Query.StartAt("Person", "k1").Take(3).GetAsync(true));
            Assert.NotNull(await Query.StartAtTargetQuery().PredictAsync(indexUID: index, count: 2));
            var r = _fixture.Received;
            // The call decides the format: UIDS for GetUIDsAsync, MOSAIK for GetAsync and
            // PREDICTED for PredictAsync. Only prediction sends emitResults=false.
            Assert.Equal(new[] { "/api/query?format=UIDS&emitResults=true", "/api/query?format=MOSAIK&emitResults=true", "/api/query?format=PREDICTED&emitResults=false" }, r.Select(x => x.PathAndQuery));
            Assert.StartsWith($"{{\"StartAtUIDs\":[\"{a}\"],", r[0].Body);
            Assert.Contains("\"StartAtNodeType\":\"Person\",\"StartAtKeys\":[\"k1\"],\"StartAtTargetQuery\":false,\"Take\":3,", r[1].Body);
            // The unset predict options still appear as values, Cutoff 0.5 and IndexType 0, and
            // Take is serialised as null.
            Assert.EndsWith($"\"StartAtTargetQuery\":true,\"Take\":null,\"Predict\":{{\"Count\":2,\"Cutoff\":0.5,\"IndexUID\":\"{index}\",\"IndexType\":0}}}}", r[2].Body);
        }

        [Fact]
        public async Task Nodes_get_hide_page_pin_count_and_alias()
        {
            var uid = UID128.New();
            var other = UID128.New();
            var alias = UID128.New();
            _fixture.Use(new Dictionary<string, object>
            {
                [$"404 GET node/{uid}"] = "",
                ["GET node/hidden"] = new { Hidden = new[] { new { } } },
                [$"GET node/{uid}/pin"] = new { Value = true },
                ["POST node/edge-count"] = new Dictionary<string, int> { [uid] = 4 },
                [$"PUT node/{uid}/addalias"] = $"\"{alias}\"",
                [$"GET node/{other}"] = new { UID = other, Type = "Person", Label = "Ada" }
            });
            Assert.Null(await Nodes.GetAsync(uid));
            await Nodes.HideNodeAsync(uid);
            // Passing 10 yields both skip=10 and limit=10 in the query.
            Assert.Single((await Nodes.GetHiddenNodesAsync(10)).Hidden);
            Assert.True(await Nodes.IsPinned(uid));
            Assert.Equal(4, (await Nodes.GetEdgeCount(uid, other))[uid]);
            Assert.Equal(alias, await Nodes.AddAlias(uid, "Bob", Language.german_DE_de, true));
            Assert.Equal("Ada", (string)(await Nodes.GetAsync(other)).Fields["Label"]);
            Assert.Equal(new[] { $"GET /api/node/{uid}", $"POST /api/node/hide?uid={uid}", "GET /api/node/hidden?skip=10&limit=10", $"GET /api/node/{uid}/pin", "POST /api/node/edge-count", $"PUT /api/node/{uid}/addalias", $"GET /api/node/{other}" }, _fixture.Sent);
            // Edge-count posts both ids as a JSON array in argument order.
            Assert.Equal($"[\"{uid}\",\"{other}\"]", _fixture.Received[4].Body);
            // The alias body carries the language as the short code "de" and a null UID.
            Assert.Equal("{\"Value\":\"Bob\",\"UID\":null,\"Language\":\"de\",\"IgnoreCase\":true}", _fixture.Received[5].Body);
        }

        [Fact]
        public async Task MarkNodeAsViewedFor_sends_only_inside_its_bounds()
        {
            var uid = UID128.New();
            _fixture.Use();
            // Of 5, 3600, 6 and 3599 seconds, only 6 and 3599 are expected to be sent, so 5 and
            // 3600 fall outside the accepted range.
            foreach (var seconds in new uint[] { 5, 3600, 6, 3599 })
            {
                Nodes.MarkNodeAsViewedFor(uid, seconds);
            }
            // MarkNodeAsViewedFor returns nothing to await. The test polls for two requests, then
            // waits 200 ms more so any extra request would show up.
            await ServerFixture.Eventually(() => _fixture.Received.Count >= 2);
            await Task.Delay(200);
            // Sorting makes the check ignore the order in which the background sends finished.
            Assert.Equal(new[] { $"PUT /api/node/viewed-for/{uid}?d=3599", $"PUT /api/node/viewed-for/{uid}?d=6" }, _fixture.Sent.OrderBy(s => s));
        }

        [Fact]
        public async Task NodesDeleted_is_raised_only_after_a_successful_delete()
        {
            var uids = new[] { UID128.New(), UID128.New() };
            var raised = new List<UID128[]>();
            Nodes.NodesDeletedEventHandler handler = u => raised.Add(u.ToArray());
            Nodes.NodesDeleted += handler;
            try
            {
                // Both delete and merge are answered with 500. The empty raised list below shows
                // neither failure raises NodesDeleted.
                _fixture.Use(new Dictionary<string, object> { ["500 DELETE node"] = "", ["500 POST node/merge"] = "" });
                await Assert.ThrowsAnyAsync<Exception>(() => Nodes.Delete(uids));
                await Assert.ThrowsAnyAsync<Exception>(() => Nodes.MergeAsAliases(new MergeNodesRequest { ToMergeAndDelete = uids }));
                Assert.Empty(raised);
                _fixture.Use();
                await Nodes.Delete(uids);
                Assert.Equal(uids, raised.Single());
                // Use() cleared the recorded requests, so the single one left is the successful
                // delete, with the ids as a JSON array.
                Assert.Equal(JsonConvert.SerializeObject(uids), _fixture.Received.Single().Body);
            }
            finally
            {
                Nodes.NodesDeleted -= handler;
            }
        }

        [Fact]
        public async Task Graph_administration_and_relay_without_an_outside_host()
        {
            // With a token set, ping goes without Authorization while SetExtraCSS sends the Bearer
            // header.
            using var _ = ServerFixture.Token("tok");
            _fixture.Use(new Dictionary<string, object>
            {
                ["GET ping"] = "pong",
                ["GET graph/extra-css"] = "body{}",
                ["GET graph/encrypted"] = new { Value = true },
                ["GET graph/estimate/sizeof"] = new { a = 1.5 }
            });
            Assert.Equal("pong", await Graph.Ping(default));
            // A null CSS is posted with an empty body.
            await Graph.SetExtraCSS(null);
            Assert.Equal("body{}", await Graph.GetExtraCSS());
            Assert.True(await Graph.IsEncrypted());
            Assert.Equal(1.5f, (await Graph.EstimateSizesFor("Person"))["a"]);
            await Graph.RestoreToIndex(2);
            // Relay reads the relay status and then deletes it, seen as a GET followed by a DELETE
            // on the same route.
            await Graph.Relay();
            Assert.Equal(new[] { "GET /api/ping", "POST /api/graph/extra-css", "GET /api/graph/extra-css", "GET /api/graph/encrypted", "GET /api/graph/estimate/sizeof?nodeType=Person", "POST /api/graph/restore?backupIndex=2", "GET /api/graph/relay/status", "DELETE /api/graph/relay/status" }, _fixture.Sent);
            var r = _fixture.Received;
            Assert.Equal("", r[0].Authorization);
            Assert.Equal("Bearer tok", r[1].Authorization);
            Assert.Equal("", r[1].Body);
        }

        /// <summary>
        /// A renderer definition the stand-in cannot write until the test releases its title.
        /// </summary>
        private sealed class HeldDefinition
        {
            /// <summary>
            /// Title reads Task.Result, blocking the reader until Release completes the source.
            /// SetResult throws if Release is called a second time.
            /// </summary>
            private readonly TaskCompletionSource<string> _title = new();

            public string Title => _title.Task.Result;

            public void Release(string title) => _title.SetResult(title);
        }

        [Fact]
        public async Task Concurrent_renderer_definition_fetches_share_one_request()
        {
            // A fresh type name per run keeps an earlier fetched definition from answering this
            // one.
            var type = "T" + UID128.New();
            var reply = new HeldDefinition();
            _fixture.Use(new Dictionary<string, object> { ["GET graph/noderenderer"] = reply });
            // Both calls start before the reply is released, so the second call can only join the
            // first pending fetch.
            var both = new[] { Graph.GetNodeRendererDefinition(type), Graph.GetNodeRendererDefinition(type) };
            reply.Release("x");
            Assert.Same(await both[0], await both[1]);
            Assert.Equal("x", (string)(await both[0]).Fields["Title"]);
            // A single recorded request together with the same returned instance shows the two
            // calls shared one fetch.
            Assert.Equal($"/api/graph/noderenderer?nodeType={type}", _fixture.Received.Single().PathAndQuery);
        }
    }
}
