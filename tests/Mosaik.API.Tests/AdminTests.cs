/*
 * Each test gives the stub server canned replies, calls one part of the admin client (audit log,
 * licence, event counters, first-run setup, AI search), and then checks both the returned values
 * and the recorded requests by their position. A reply key names a method and the route after
 * /api/. The stub matches only the path, so query strings never appear in keys.
 */
using System.IO;
using Mosaik.Schema;
using static H5.Core.dom;

namespace Mosaik.API.Tests
{
    [Collection("server")]
    public class AdminTests
    {
        private readonly ServerFixture _fixture;

        public AdminTests(ServerFixture fixture)
        {
            _fixture = fixture;
            // xUnit makes a new instance for every test, so this runs before each one. The At
            // checks below count requests from zero and rely on each test starting with an empty
            // record.
            _fixture.Use();
        }

        [Fact]
        public async Task Audit_log_is_listed_and_downloaded_to_a_file()
        {
            var user = UID128.New();
            _fixture.Use(new Dictionary<string, object> { ["POST audit/list"] = new[] { new { }, new { } }, ["POST audit/download"] = "xlsx" });
            // Taken before the hash is set, because the download request must carry this earlier
            // address, escaped, as its baseURL.
            var baseUrl = window.location.href;
            window.location.href = "#/audit";
            // The downloaded file is looked for in the current directory. A temporary folder is
            // therefore made current, and the old directory is restored in finally even if a call
            // throws.
            var folder = Directory.CreateTempSubdirectory().FullName;
            var current = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(folder);
            try
            {
                Assert.Equal(2, (await Audit.List(new[] { user }, skip: 100)).Length);
                await Audit.Download(types: new[] { (AuditType)3 });
            }
            finally
            {
                Directory.SetCurrentDirectory(current);
            }

            // No limit was passed, so limit=50 is expected alongside skip=100. The body lists the
            // user and an empty TargetUIDs array.
            Assert.Contains($"\"UserUIDs\":[\"{user}\"],\"TargetUIDs\":[]", _fixture.At(0, "POST audit/list?skip=100&limit=50").Body);
            Assert.Contains("\"Types\":[3]", _fixture.At(1, "POST audit/download?baseURL=" + Uri.EscapeDataString(baseUrl)).Body);
            var file = Assert.Single(Directory.GetFiles(folder));
            Assert.EndsWith(" Audit Log.xlsx", file);
            Assert.Equal("xlsx", File.ReadAllText(file));
            Directory.Delete(folder, true);
        }

        [Fact]
        public async Task Licence_is_set_checked_and_reset()
        {
            _fixture.Use(new Dictionary<string, object> { ["POST graph/license/check"] = new { } });

            await License.SetLicense(new LicenseData());
            Assert.NotNull(await License.CheckLicense(new LicenseData()));
            // Set and reset have no reply, so the stub answers each of them with 200 and an empty
            // body.
            await License.ResetLicense();

            Assert.Equal("{}", _fixture.At(0, "POST graph/license").Body);
            _fixture.At(1, "POST graph/license/check");
            _fixture.At(2, "DELETE graph/license");
        }

        [Fact]
        public async Task Event_counters_are_read_as_rows_of_numbers()
        {
            _fixture.Use(new Dictionary<string, object> { ["GET graph/events/keys"] = new[] { "a", "b" }, ["GET graph/events/counter"] = "1;2.5\n\n3;4\n" });

            Assert.Equal(new[] { "a", "b" }, await Maintenance.EventCounterKeys());
            // The counter reply is a plain-text string. Rows are split on newlines with the blank
            // one dropped, and values on semicolons, giving [[1, 2.5], [3, 4]].
            Assert.Equal(new[] { new[] { 1, 2.5 }, new[] { 3.0, 4 } }, await Maintenance.EventCounter("ev", 5, 10));

            _fixture.At(1, "GET graph/events/counter?time=5&key=ev&limitLogs=10");
        }

        [Fact]
        public async Task Out_of_box_experience()
        {
            // String replies are written verbatim as text. The completed check therefore receives
            // the quoted JSON string TRUE, which must read as true.
            _fixture.Use(new Dictionary<string, object> { ["GET oobe/completed"] = "\"TRUE\"", ["POST oobe/create-sign-up-invite"] = "{\"invite\":1}" });
            using var _ = ServerFixture.Token("secret");
            Assert.True(await OOBE.IsCompleted());
            Assert.Equal("{\"invite\":1}", await OOBE.CreateSignUpRequest("A", "B", "a@b.c"));

            Assert.Equal("Bearer secret", _fixture.At(0, "GET oobe/completed").Authorization);
            var r = _fixture.At(1, "POST oobe/create-sign-up-invite?firstName=A&lastName=B&email=a%40b.c&appUrl=" + Uri.EscapeDataString(window.location.href));
            // The stub records an empty string when no Authorization header is sent. The invite
            // request must therefore go out without the token set above.
            Assert.Equal("", r.Authorization);
        }

        [Fact]
        public async Task AI_search_preferences_and_status()
        {
            _fixture.Use(new Dictionary<string, object> { ["GET aisearch/preferences"] = new { }, ["GET aisearch/get-ai-status"] = new { } });

            Assert.NotNull(await AISearch.GetAISearchPreferences());
            await AISearch.SetAISearchPreferences(new AISearchPreferences());
            Assert.NotNull(await AISearch.GetAIIndexingStatus());

            _fixture.At(0, "GET aisearch/preferences");
            Assert.Equal("{}", _fixture.At(1, "POST aisearch/preferences").Body);
            _fixture.At(2, "GET aisearch/get-ai-status");
        }
    }
}
