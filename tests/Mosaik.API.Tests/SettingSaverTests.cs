/*
 * Tests SettingSaver, which loads a settings value, applies queued update actions to it and saves
 * it. It does this in the background through Update or awaited through UpdateAsync. The tests show
 * that updates queued during a save are applied together to a fresh load, and that saves from
 * different savers do not overlap. They also check that the callbacks fire and that a failed load
 * keeps pending updates.
 */
using Mosaik.Schema;

namespace Mosaik.API.Tests
{
    [Collection("server")]
    public class SettingSaverTests
    {
        private readonly ServerFixture _fixture;

        public SettingSaverTests(ServerFixture fixture)
        {
            _fixture = fixture;
            _fixture.Use();
        }

        /// <summary>
        /// Each load receives its 1-based call number, so a test can tell which load a save started
        /// from, e.g. "load2". Interlocked is used because loads may run off the test thread.
        /// </summary>
        private static SettingSaver<List<string>> Saver(Func<int, Task<List<string>>> load, Func<List<string>, Task> save)
        {
            var loads = 0;
            return new SettingSaver<List<string>>(() => load(Interlocked.Increment(ref loads)), save);
        }

        [Fact]
        public async Task Savers_load_update_and_save_their_settings()
        {
            _fixture.Use(new Dictionary<string, object> { ["GET aisearch/preferences"] = new { Model = "m" }, ["GET desktop/clipboard"] = new { } });
            ClipboardOptions options = null;
            // The POST body holds the loaded Model plus the Enabled field added by the update.
            await AISearch.SettingSaver().UpdateAsync(p => p.Fields["Enabled"] = true);
            await Desktop.SettingSaverForClipboardOptions().UpdateAsync(o => options = o);
            Assert.NotNull(options);
            // The GET lines end in a space because those requests have an empty body.
            Assert.Equal(new[] { "GET /api/aisearch/preferences ", "POST /api/aisearch/preferences {\"Model\":\"m\",\"Enabled\":true}", "GET /api/desktop/clipboard ", "POST /api/desktop/clipboard {}" },
                _fixture.Received.Select(r => $"{r.Method} {r.PathAndQuery} {r.Body}"));
        }

        [Fact]
        public async Task Queued_updates_apply_in_order_to_freshly_loaded_settings()
        {
            var saved = new List<string>();
            var saving = new TaskCompletionSource();
            var gate = new TaskCompletionSource();
            var saver = Saver(n => Task.FromResult(new List<string> { "load" + n }), async s =>
            {
                lock (saved) saved.Add(string.Join(",", s));
                saving.TrySetResult();
                await gate.Task;
            });
            saver.Update(s => s.Add("a"));
            // Waits until the first save has started and is held at the gate, so "b" and "c" are
            // queued while it runs.
            await saving.Task;
            saver.Update(s => s.Add("b"));
            saver.Update(s => s.Add("c"));
            gate.SetResult();
            await ServerFixture.Eventually(() => { lock (saved) return saved.Count == 2; });
            // "b" and "c" are applied together to a second, fresh load, not to the list from the
            // first load, giving exactly two saves.
            Assert.Equal(new[] { "load1,a", "load2,b,c" }, saved);
        }

        [Fact]
        public async Task Only_one_save_runs_at_a_time_across_savers()
        {
            var order = new List<string>();
            var saving = new TaskCompletionSource();
            var gate = new TaskCompletionSource();
            var first = Saver(n => Task.FromResult(new List<string>()), async s =>
            {
                saving.SetResult();
                await gate.Task;
                lock (order) order.Add("first saved");
            });
            var second = new SettingSaver<string[]>(() =>
            {
                lock (order) order.Add("second loads");
                return Task.FromResult(new string[0]);
            }, s => Task.CompletedTask);
            first.Update(s => { });
            await saving.Task;
            var done = second.UpdateAsync(s => { });
            await Task.Delay(200);
            // After 200 ms the second saver has still not loaded, because the first saver's save
            // is held at the gate. Saves are therefore serialized across savers, not just within
            // one instance.
            lock (order) Assert.Empty(order);
            gate.SetResult();
            await done;
            Assert.Equal(new[] { "first saved", "second loads" }, order);
        }

        [Fact]
        public async Task Save_and_error_callbacks_are_called()
        {
            Exception failure = null;
            var saver = Saver(n => Task.FromResult(new List<string> { "load" + n }), s => failure is null ? Task.CompletedTask : Task.FromException(failure));
            List<string> savedWith = null;
            // The typed lambda parameter selects the overload with a success callback, which
            // receives the saved list.
            saver.Update(s => s.Add("a"), (List<string> s) => savedWith = s);
            await ServerFixture.Eventually(() => savedWith != null);
            Assert.Equal(new[] { "load1", "a" }, savedWith);

            failure = new InvalidOperationException("save failed");
            Exception error = null;
            // Here the typed parameter selects the error callback, which receives the exception
            // from save unchanged, and UpdateAsync rethrows that same instance.
            saver.Update(s => { }, (Exception e) => error = e);
            await ServerFixture.Eventually(() => error != null);
            Assert.Same(failure, error);
            Assert.Same(failure, await Assert.ThrowsAsync<InvalidOperationException>(() => saver.UpdateAsync(s => { })));
        }

        [Fact]
        public async Task A_failed_load_keeps_the_updates_for_the_next_run()
        {
            string saved = null;
            var saver = Saver(n => n == 1 ? Task.FromException<List<string>>(new InvalidOperationException("load failed")) : Task.FromResult(new List<string>()), s =>
            {
                saved = string.Join(",", s);
                return Task.CompletedTask;
            });
            // The first load throws, so save is never called and "a" stays queued. The next call
            // loads again and saves "a,b".
            await Assert.ThrowsAsync<InvalidOperationException>(() => saver.UpdateAsync(s => s.Add("a")));
            Assert.Null(saved);
            await saver.UpdateAsync(s => s.Add("b"));
            Assert.Equal("a,b", saved);
        }
    }
}
