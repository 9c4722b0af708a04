/*
 * These tests cover the batching client Aggregated. Lookups started within a short window must
 * leave as one POST per kind, with duplicates sent once and every caller answered. Cached labels
 * and the UID field must be served without any request. User signal counts must add up and go out
 * only after a quiet period. Requests are checked through the bodies the stub recorded, and
 * awaited tasks are time-bounded so that a lost callback fails the test instead of hanging it.
 */
using Mosaik.Backend;
using Mosaik.Helpers;
using Mosaik.Schema;
using Newtonsoft.Json;

namespace Mosaik.API.Tests
{
    [Collection("server")]
    public class AggregatedTests
    {
        private readonly ServerFixture _fixture;

        public AggregatedTests(ServerFixture fixture)
        {
            _fixture = fixture;
            _fixture.Use();
        }

        /// <summary>
        /// If a callback never fires, the five-second bound ends the wait in a TimeoutException
        /// rather than a hung run.
        /// </summary>
        private static Task<T> InTime<T>(Task<T> task) => task.WaitAsync(TimeSpan.FromSeconds(5));

        /// <summary>
        /// Builds a node/many/field reply keyed by the UID string, where each value is an object
        /// mapping field names to values.
        /// </summary>
        private static Dictionary<string, object> Labels(params (UID128 uid, object fields)[] rows) => rows.ToDictionary(r => (string)r.uid, r => r.fields);

        /// <summary>
        /// Compares the whole path and query, so only POSTs with no query string match.
        /// </summary>
        private List<Received> Posts(string path) => _fixture.Received.Where(r => r.Method == "POST" && r.PathAndQuery == "/api/" + path).ToList();

        [Fact]
        public async Task Batched_lookups_send_one_request_per_kind_and_return_the_answers()
        {
            var (n, t, f, o) = (UID128.New(), UID128.New(), UID128.New(), UID128.New());
            // Neighbour lookups are keyed by node, type and edge joined with bars. The
            // edge-of-count and out replies use this key.
            var key = $"{n}|Person|Knows";
            _fixture.Use(new Dictionary<string, object>
            {
                ["POST node/many/field"] = Labels((n, new { Name = "Ann" })),
                ["POST node/many/type"] = new Dictionary<string, string> { [n] = "Person" },
                ["POST files/many/pages"] = new Dictionary<string, object> { [f] = new { } },
                ["POST node/edge-count"] = new Dictionary<string, int> { [n] = 7 },
                ["POST node/edge-of-count"] = new Dictionary<string, int> { [key] = 2 },
                ["POST node/many/out"] = new Dictionary<string, string[]> { [key] = new[] { (string)o } },
                ["POST topic/addedby"] = new { AddedBy = new Dictionary<string, object> { [t] = new Dictionary<string, string[]> { [n] = new[] { (string)o } } } },
                ["GET files/blob"] = "bytes",
            });

            // None of these is awaited until all have started, so they share one batching window.
            // The blob call alone is a GET and must be sent exactly once.
            var label = Aggregated.GetNodeLabelAsync(n, "Name", false);
            var labels = Aggregated.GetMultipleNodeLabelsAsync(new[] { n }, "Name", false);
            var type = Aggregated.GetNodeTypeAsync(n);
            var pages = Aggregated.GetFilePagesCountAsync(f);
            var edges = Aggregated.GetNodeEdgeCountAsync(n);
            var count = Aggregated.GetNeighborCountAsync(n, "Person", "Knows");
            var neighbours = Aggregated.GetNodeNeighborsAsync(n, "Person", "Knows");
            var addedBy = Aggregated.GetAddedByAsync(t, n);
            var blob = Aggregated.GetBlobAsync("b-" + n, REQ.New("files", "blob"));

            Assert.Equal("Ann", await InTime(label));
            Assert.Equal("Ann", (await InTime(labels))[n]);
            Assert.Equal("Person", await InTime(type));
            Assert.NotNull(await InTime(pages));
            Assert.Equal(7, await InTime(edges));
            Assert.Equal(2, await InTime(count));
            Assert.Equal(new[] { o }, await InTime(neighbours));
            Assert.Equal(new[] { o }, await InTime(addedBy));
            Assert.Equal("bytes", System.Text.Encoding.UTF8.GetString((await InTime(blob)).Content));

            // The single and multiple label calls ask for the same key. Every field post must
            // therefore carry just that one key as a JSON string.
            Assert.All(Posts("node/many/field"), r => Assert.Equal($"\"{n}|Name\"", r.Body));
            Assert.Contains((string)n, Posts("node/many/type").Single().Body);
            Assert.Contains((string)f, Posts("files/many/pages").Single().Body);
            Assert.Equal($"[\"{n}\"]", Posts("node/edge-count").Single().Body);
            Assert.Contains("\"Knows\"", Posts("node/edge-of-count").Single().Body);
            Assert.Contains("\"Person\"", Posts("node/many/out").Single().Body);
            Assert.Contains($"\"{t}\":[\"{n}\"]", Posts("topic/addedby").Single().Body);
            Assert.Single(_fixture.Received, r => r.Method == "GET" && r.PathAndQuery == "/api/files/blob");
        }

        [Fact]
        public async Task Requests_within_the_debounce_go_out_as_one_post_per_kind()
        {
            var (a, b) = (UID128.New(), UID128.New());
            _fixture.Use(new Dictionary<string, object>
            {
                ["POST node/many/field"] = Labels((a, new { Name = "A" }), (b, new { Name = "B" })),
                ["POST node/many/type"] = new Dictionary<string, string> { [a] = "X", [b] = "Y" },
            });

            var la = Aggregated.GetNodeLabelAsync(a, "Name", false);
            var ta = Aggregated.GetNodeTypeAsync(a);
            var lb = Aggregated.GetNodeLabelAsync(b, "Name", false);
            // This lookup is started last but before any await, so b's type must join the same
            // type post as a's.
            var types = await InTime(Aggregated.GetNodesTypesAsync(new[] { b }));

            Assert.Equal(new[] { "A", "B" }, await InTime(Task.WhenAll(la, lb)));
            Assert.Equal(("X", "Y"), (await InTime(ta), types[b]));
            // Keys in one field post are joined with semicolons in the order the calls were made:
            // a, then b.
            Assert.Equal($"\"{a}|Name;{b}|Name\"", Posts("node/many/field").Single().Body);
            var typeBody = Posts("node/many/type").Single().Body;
            Assert.Contains((string)a, typeBody);
            Assert.Contains((string)b, typeBody);
        }

        [Fact]
        public async Task A_duplicate_request_chains_both_callbacks()
        {
            var a = UID128.New();
            _fixture.Use(new Dictionary<string, object>
            {
                ["POST node/many/field"] = Labels((a, new { Name = "A" })),
                ["POST node/edge-count"] = new Dictionary<string, int> { [a] = 4 },
            });
            var first = new TaskCompletionSource<string>();
            var second = new TaskCompletionSource<string>();

            // These are two callbacks for the same node and field. Both must receive A while the
            // post carries the key only once, and the same holds for the two edge-count tasks.
            Aggregated.GetNodeLabel(a, "Name", first.SetResult, false);
            Aggregated.GetNodeLabel(a, "Name", second.SetResult, false);
            var edges = new[] { Aggregated.GetNodeEdgeCountAsync(a), Aggregated.GetNodeEdgeCountAsync(a) };

            Assert.Equal(new[] { "A", "A" }, await InTime(Task.WhenAll(first.Task, second.Task)));
            Assert.Equal(new[] { 4, 4 }, await InTime(Task.WhenAll(edges)));
            Assert.Equal($"\"{a}|Name\"", Posts("node/many/field").Single().Body);
            Assert.Equal($"[\"{a}\"]", Posts("node/edge-count").Single().Body);
        }

        [Fact]
        public async Task The_UID_field_never_reaches_the_server()
        {
            var a = UID128.New();
            // No replies are set here. A UID field is answered from the node's own UID, so both
            // tasks must already be complete when they are returned.
            var label = Aggregated.GetNodeLabelAsync(a, "UID");
            var labels = Aggregated.GetMultipleNodeLabelsAsync(new[] { a }, "UID");

            Assert.True(label.IsCompleted && labels.IsCompleted);
            Assert.Equal((string)a, await label);
            Assert.Equal((string)a, (await labels)[a]);
            // Gives any batch that might have been scheduled time to go out before the check that
            // none did.
            await Task.Delay(400);
            Assert.Empty(_fixture.Received);
        }

        [Fact]
        public async Task A_cached_label_skips_the_server()
        {
            var (a, b) = (UID128.New(), UID128.New());
            _fixture.Use(new Dictionary<string, object> { ["POST node/many/field"] = Labels((a, new { Name = "Ann" }), (b, new { Name = "Bo" })) });

            Assert.Equal("Ann", await InTime(Aggregated.GetNodeLabelAsync(a, "Name")));
            // The cache may be filled after the awaiting caller resumes, so the test polls for it
            // before asking again.
            await ServerFixture.Eventually(() => Aggregated.TryGetCachedLabel(a, out _));
            var again = Aggregated.GetNodeLabelAsync(a, "Name");
            // a is served from the cache and only b is sent, so the second post's body holds b
            // alone.
            var both = await InTime(Aggregated.GetMultipleNodeLabelsAsync(new[] { a, b }, "Name"));

            Assert.True(again.IsCompleted);
            Assert.Equal("Ann", await again);
            Assert.Equal(("Ann", "Bo"), (both[a], both[b]));
            Assert.Equal(new[] { $"\"{a}|Name\"", $"\"{b}|Name\"" }, Posts("node/many/field").Select(r => r.Body));
        }

        [Fact]
        public async Task Fallback_fields_take_the_first_non_empty_value()
        {
            var (a, b) = (UID128.New(), UID128.New());
            _fixture.Use(new Dictionary<string, object>
            {
                ["POST node/many/field"] = Labels((a, new { Title = "", Name = "Bob" }), (b, new { Title = "Tee", Name = "N" })),
            });

            // Bar-separated fields are tried in order. a's Title is empty, so its Name value is
            // used, while b's Title, Tee, wins. The whole Title|Name string is sent as the field
            // part of the key.
            var label = Aggregated.GetNodeLabelAsync(a, "Title|Name", false);
            var labels = Aggregated.GetMultipleNodeLabelsAsync(new[] { a, b }, "Title|Name", false);

            Assert.Equal("Bob", await InTime(label));
            Assert.Equal(("Bob", "Tee"), ((await InTime(labels))[a], (await labels)[b]));
            Assert.Contains($"\"{a}|Title|Name\"", Posts("node/many/field").Select(r => r.Body));
        }

        [Fact]
        public async Task A_label_missing_or_empty_in_the_answer_still_completes_the_awaiting_caller()
        {
            var (a, b, c) = (UID128.New(), UID128.New(), UID128.New());
            _fixture.Use(new Dictionary<string, object> { ["POST node/many/field"] = Labels((a, new { Title = "T" }), (c, new { Name = "" })) });
            var multi = new List<string>();

            // a has no Name, b is absent from the reply, and c's Name is empty. The first two must
            // complete with null and c with the empty string, and the multi-label callback must
            // not be called for c's empty value.
            var noField = Aggregated.GetNodeLabelAsync(a, "Name", false);
            var noNode = Aggregated.GetNodeLabelAsync(b, "Name", false);
            var empty = Aggregated.GetNodeLabelAsync(c, "Name", false);
            Aggregated.GetMultipleNodeLabels(new[] { c }, "Name", (_, l) => multi.Add(l), false);

            Assert.Null(await InTime(noField));
            Assert.Null(await InTime(noNode));
            Assert.Equal("", await InTime(empty));
            Assert.Empty(multi);
        }

        [Fact]
        public async Task No_field_values_are_returned_but_not_cached()
        {
            var (a, b) = (UID128.New(), UID128.New());
            _fixture.Use(new Dictionary<string, object>
            {
                ["POST node/many/field"] = Labels((a, new { Name = "No field Name" }), (b, new { Name = "Bee" })),
            });

            // This value is handed to the caller but never cached. b is cached from the same
            // batch, so once b appears in the cache, a's absence from it can be checked.
            var first = Aggregated.GetNodeLabelAsync(a, "Name");
            Aggregated.GetNodeLabel(b, "Name", _ => { });
            Assert.Equal("No field Name", await InTime(first));
            await ServerFixture.Eventually(() => Aggregated.TryGetCachedLabel(b, out _));

            Assert.False(Aggregated.TryGetCachedLabel(a, out _));
            Assert.Equal("No field Name", await InTime(Aggregated.GetNodeLabelAsync(a, "Name")));
            // The second request for a went back to the server, so two field posts are expected in
            // all.
            Assert.Equal(2, Posts("node/many/field").Count);
        }

        [Fact]
        public async Task A_missing_or_null_node_type_calls_the_failure_callback()
        {
            var (a, b) = (UID128.New(), UID128.New());
            // a maps to null, and b is left out of the reply. a's failure callback must run, and
            // b's task must fault with a plain Exception, since ThrowsAsync accepts only that
            // exact type.
            _fixture.Use(new Dictionary<string, object> { ["POST node/many/type"] = new Dictionary<string, string> { [a] = null } });
            var failed = new TaskCompletionSource();

            Aggregated.GetNodeType(a, _ => { }, () => failed.SetResult());
            var missing = Aggregated.GetNodeTypeAsync(b);

            await failed.Task.WaitAsync(TimeSpan.FromSeconds(5));
            await Assert.ThrowsAsync<Exception>(() => InTime(missing));
            Assert.Contains((string)b, Posts("node/many/type").Single().Body);
        }

        /// <summary>
        /// Waits for the first post to the path, then requires it to be the only one and reads its
        /// body as counts by key.
        /// </summary>
        private async Task<Dictionary<string, int>> SentAfterQuietPeriod(string path)
        {
            await ServerFixture.Eventually(() => Posts(path).Any());
            return JsonConvert.DeserializeObject<Dictionary<string, int>>(Posts(path).Single().Body);
        }

        [Fact]
        public async Task Opened_results_are_logged_as_signals_and_per_type()
        {
            // A fresh type name for each run, so this type's entry in the results post comes only
            // from the log below.
            var type = "T" + UID128.New();
            Aggregated.UserSignals.LogOpenedResult(type);
            // Nothing may have been sent within four seconds. Both the per-type results post and
            // the signal log post must follow later, each with a count of 1.
            await Task.Delay(4000);

            Assert.Empty(_fixture.Received);
            Assert.Equal(1, (await SentAfterQuietPeriod("signals/results"))[type]);
            Assert.Equal(1, (await SentAfterQuietPeriod("signals/log"))["OpenedResult"]);
        }

        [Fact]
        public async Task Signal_counts_add_up_and_go_out_in_one_post_after_the_quiet_period()
        {
            Aggregated.UserSignals.LogUserSignal(Signals.OpenedResult, 2);
            // The second log comes two seconds after the first, and still nothing may be sent
            // within four seconds of it. The counts 2 and 3 must arrive summed as 5 in a single
            // post.
            await Task.Delay(2000);
            Aggregated.UserSignals.LogUserSignal(Signals.OpenedResult, 3);
            await Task.Delay(4000);

            Assert.Empty(_fixture.Received);
            Assert.Equal(5, (await SentAfterQuietPeriod("signals/log"))["OpenedResult"]);
            // A short wait, so that a late second signal post would be caught.
            await Task.Delay(300);
            Assert.Single(Posts("signals/log"));
        }
    }
}
