/*
 * Checks the scheduling, data source, usage and UI wrappers. Each test registers replies through
 * the tuple form of Use, calls wrappers in a fixed order and compares Sent, which holds the method
 * plus the path and query of each request since that Use, in arrival order. Bodies are read by
 * index from Received, so those indices depend on the order of calls within each test.
 */
using Mosaik.Schema;

namespace Mosaik.API.Tests
{
    [Collection("server")]
    public class SchedulingTests
    {
        private readonly ServerFixture _fixture;

        public SchedulingTests(ServerFixture fixture)
        {
            _fixture = fixture;
            _fixture.Use();
        }

        private static Setting[] Settings => new[] { new Setting(), new Setting { IsReadOnly = true } };

        [Fact]
        public async Task Scheduled_tasks_are_listed_named_and_created()
        {
            var task = UID128.New();
            _fixture.Use(("GET scheduling/list", new { Tasks = new[] { new { UID = task, Name = "Sync", IsEnabled = true } } }),
                ("GET library/connector/info", new Dictionary<string, object> { ["Drive"] = new { }, ["Mail"] = new { } }), ("PUT scheduling/new", task));

            var existing = Assert.Single(await Scheduling.GetExisting());
            Assert.Equal((task, "Sync", true), (existing.UID, existing.Name, existing.IsEnabled));
            Assert.Equal(new[] { "Drive", "Mail" }, (await Scheduling.GetExternalConnectorsInfo()).Select(c => c.Name));
            // The task type is cast from a bare number and is sent as type=3. The spaces and
            // asterisks in the cron string are percent-encoded, so "0 * * * *" becomes
            // "0%20%2A%20%2A%20%2A%20%2A".
            Assert.Equal(task, await Scheduling.NewTask((ScheduledTaskType)3, "0 * * * *", false, "N", Settings));

            Assert.Equal(new[] { "GET /api/scheduling/list", "GET /api/library/connector/info", "PUT /api/scheduling/new?type=3&cron=0%20%2A%20%2A%20%2A%20%2A&name=N&enabled=false" }, _fixture.Sent);
            Assert.Equal("[{\"IsReadOnly\":false}]", _fixture.Received[2].Body);
        }

        [Fact]
        public async Task Data_sources_and_rss_feeds()
        {
            var task = UID128.New();
            // The new-task reply is the UID as a string, and NewTask parses it back into a UID128.
            _fixture.Use(("PUT datasources/new", (string)task), ("GET datasources/can-connect-more", new { Value = true }), ("POST datasources/rss-add", new { }));

            Assert.Equal(task, await DataSources.NewTask((ScheduledTaskType)4, Settings));
            Assert.True(await DataSources.CanConnectMore(false, true, false));
            Assert.NotNull(await DataSources.AddRssFeed("https://feed.example/rss", "Feed"));
            await DataSources.RunImmediately(task);

            // Booleans are written in .NET casing, "True" and "False". RunImmediately sends
            // cancelCurrentRun=False even though the test never passes that argument.
            Assert.Equal(new[] { "PUT /api/datasources/new?type=4", "GET /api/datasources/can-connect-more?isFolderTask=False&isRssTask=True&isPstTask=False",
                "POST /api/datasources/rss-add", $"PUT /api/datasources/run/{task}?cancelCurrentRun=False" }, _fixture.Sent);
            // Unset RSS fields are serialized as null, not left out.
            Assert.Equal("{\"Url\":\"https://feed.example/rss\",\"DisplayName\":\"Feed\",\"Icon\":null,\"SyncFrequency\":null}", _fixture.Received[2].Body);
        }

        [Fact]
        public async Task Simple_connect_throws_on_a_non_uid_answer_and_a_repeat_returns_empty_without_a_request()
        {
            var type = (ScheduledTaskType)7;
            var task = UID128.New();
            _fixture.Use(("PUT datasources/simple", "limit reached"));
            // An answer that is not a UID makes the call throw. The repeat then returns
            // UID128.Empty without a request, as the single Received entry shows.
            await Assert.ThrowsAsync<Exception>(() => DataSources.SimpleConnect(type));
            Assert.Equal(UID128.Empty, await DataSources.SimpleConnect(type));
            Assert.Single(_fixture.Received);

            // After SimpleDisconnect the same type connects again with a request. The Use on the
            // next line resets the baseline, so Sent holds only that connect.
            await DataSources.SimpleDisconnect(type);
            _fixture.Use(("PUT datasources/simple", (string)task));
            Assert.Equal(task, await DataSources.SimpleConnect(type));
            Assert.Equal(new[] { "PUT /api/datasources/simple?type=7" }, _fixture.Sent);
        }

        [Fact]
        public async Task Usage_counts_by_query_and_week()
        {
            _fixture.Use(("GET usage/searches/counts-per-query", new { cats = 3.5 }), ("GET usage/stats/opened-results/byweek", new { w1 = new { File = 2 } }));

            // The JSON number 3.5 comes back as a float count for the query string "cats".
            Assert.Equal(3.5f, (await Usage.GetQueryCounts(7))["cats"]);
            // The result is a nested lookup: the week key, then the result type, then the count.
            Assert.Equal(2, (await Usage.GetOpenedResultsByTypeByWeek())["w1"]["File"]);

            Assert.Equal(new[] { "GET /api/usage/searches/counts-per-query?days=7", "GET /api/usage/stats/opened-results/byweek" }, _fixture.Sent);
        }

        [Fact]
        public async Task UI_theme_tips_and_source_display_settings()
        {
            _fixture.Use(("GET ui/display-tips", new[] { 1, 2 }));

            // The numbers in the reply array are cast to the UserTips enum.
            Assert.Equal(new[] { (UserTips)1, (UserTips)2 }, await UI.GetUserTipsToDisplay());
            await UI.SetTheme((PreferredTheme)1);
            await UI.SetWorkspaceSourcesDisplaySettings(new Dictionary<string, SourceDisplaySetting> { ["Mail"] = new SourceDisplaySetting() });

            Assert.Equal(new[] { "GET /api/ui/display-tips", "POST /api/ui/theme/set?theme=1", "POST /api/ui/source-display-setting/set" }, _fixture.Sent);
            // An empty SourceDisplaySetting serializes to {} under its source key.
            Assert.Equal("{\"Mail\":{}}", _fixture.Received[2].Body);
        }
    }
}
