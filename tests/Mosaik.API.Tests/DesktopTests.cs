/*
 * Exercises the Desktop API wrapper against the shared server fixture. Each test installs canned
 * replies keyed by verb and route, calls Desktop methods, then inspects the requests the fixture
 * recorded. The checks cover method, query string, JSON body and Authorization header, so these
 * tests pin the wire format of every call. Some tests touch static state such as the desktop
 * token, IsDesktop, Toast.Shown and window.location. Only the token test puts its value back.
 */
using Mosaik.Backend;
using Mosaik.Schema;
using static H5.Core.dom;

namespace Mosaik.API.Tests
{
    /// <summary>
    /// The "server" collection shares one ServerFixture, and xUnit does not run tests in the same
    /// collection in parallel. That matters here because Desktop, Toast and window are static.
    /// </summary>
    [Collection("server")]
    public class DesktopTests
    {
        private readonly ServerFixture _fixture;

        public DesktopTests(ServerFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Finds the single recorded request with this verb and path under /api/desktop/.
        /// Assert.Single fails on zero or several matches, so each call also proves the request was
        /// sent exactly once.
        /// </summary>
        private Received R(string method, string pathAndQuery) => Assert.Single(_fixture.Received, r => r.Method == method && r.PathAndQuery == "/api/desktop/" + pathAndQuery);

        [Fact]
        public async Task Account_plans_languages_theme_and_updates()
        {
            _fixture.Use(new Dictionary<string, object> { ["POST desktop/create-account"] = new { Value = true }, ["GET desktop/languages"] = new[] { new { Language = 6 } }, ["GET desktop/update-available"] = new { } });
            // With the session token "secret" in scope, the checks below show which calls attach
            // it as a Bearer header and which go out with none.
            using var _ = ServerFixture.Token("secret");
            Assert.True(await Desktop.CreateAccountAsync(new CreateAccountRequest(), CancellationToken.None));
            // The reply carries the language as number 6, and the test expects it read back as
            // german_DE_de. The SetLanguage check below expects english_GB_en to be written as 2
            // inside a nested Language object.
            Assert.Equal(Language.german_DE_de, (await Desktop.GetLanguages()).Single().Language);
            await Desktop.SetLanguage(new LanguageDTO { Language = Language.english_GB_en });
            await Desktop.GetPricePlans((PriceType)1);
            await Desktop.SetTheme((PreferredTheme)2);
            Assert.NotNull(await Desktop.IsUpdateAvailable());
            // create-account sends an empty JSON object and no Authorization header even though a
            // token is set. update-available also sends no header.
            Assert.Equal("{}", R("POST", "create-account").Body);
            Assert.Equal("", R("POST", "create-account").Authorization);
            Assert.Equal("Bearer secret", R("GET", "languages").Authorization);
            Assert.Equal("{\"Language\":{\"Language\":2}}", R("POST", "config/language").Body);
            // The enum casts appear as raw integers in the query, so PriceType 1 becomes
            // priceType=1.
            R("GET", "list-prices?priceType=1");
            R("POST", "theme/set?theme=2");
            Assert.Equal("", R("GET", "update-available").Authorization);
        }

        [Fact]
        public async Task Preferences_clipboard_hotkeys_checkout_and_calculator()
        {
            // Calculate replies with raw text "4". is-ocr-available replies with "true", which the
            // test expects parsed to a bool.
            _fixture.Use(new Dictionary<string, object> { ["POST desktop/calculate"] = "4", ["GET desktop/preferences/is-ocr-available"] = "true", ["POST desktop/hotkeys"] = new { }, ["GET desktop/preferences/calendar"] = new { } });
            // These two ids are sent comma-joined, with the comma escaped as %2C.
            var (a, b) = (UID128.New(), UID128.New());
            Assert.Equal("4", await Desktop.Calculate("2+2", CancellationToken.None));
            Assert.True(await Desktop.IsOCRAvailable());
            Assert.NotNull(await Desktop.SetHotkeySettings(new HotKeys()));
            var changed = false;
            // changed is set only when the callback gets a non-null preferences object. The checks
            // below expect both a GET and a POST of preferences/calendar.
            await Desktop.UpdateCalendarPreferences(p => changed = p != null, new[] { a, b });
            Assert.True(changed);
            // The null code still appears in the query as an empty code= parameter.
            await Desktop.OpenCheckout((PlanType)1, (PriceType)2, 3, null);
            await Desktop.CopyImageFromUrlToClipboard("u");
            // GetExtensionImage builds the icon URL from the base URL without a request, so it
            // adds nothing to the count below.
            Assert.Equal(_fixture.Server.BaseUrl + "api/desktop/extension-icon?extension=pdf", Desktop.GetExtensionImage("pdf"));

            // The + is escaped as %2B so the server does not read it as a space.
            R("POST", "calculate?query=2%2B2");
            Assert.Equal("{}", R("POST", "hotkeys").Body);
            R("GET", $"preferences/calendar?calendarTasks={a}%2C{b}");
            Assert.Equal("{}", R("POST", "preferences/calendar").Body);
            R("POST", "open-checkout?plan=1&priceType=2&code=&quantity=3");
            R("POST", "clipboard/copy-image-from-url?url=u&only-image=False");
            // The seven requests are calculate, OCR, hotkeys, the calendar GET and POST, checkout
            // and clipboard.
            Assert.Equal(7, _fixture.Received.Count);
        }

        [Fact]
        public async Task Emails_and_drafts()
        {
            var (draft, task, email, folder) = (UID128.New(), UID128.New(), UID128.New(), UID128.New());
            // save-draft replies with the draft id as a JSON string, which SaveDraft is expected
            // to parse into a UID128.
            _fixture.Use(new Dictionary<string, object> { ["POST desktop/emails/save-draft"] = $"\"{draft}\"", ["GET desktop/emails/drafts"] = new[] { draft.ToString() }, [$"GET desktop/emails/draft/{draft}"] = new { } });
            Assert.Equal(draft, await Desktop.SaveDraft(new DraftEmail()));
            // The arguments 20 and 10 become skip and limit in the query.
            Assert.Equal(new[] { draft }, await Desktop.FetchDrafts(task, 20, 10));
            Assert.NotNull(await Desktop.GetDraftEmail(draft));
            await Desktop.SendEmail(draft);
            await Desktop.MoveEmail(email, folder);
            await Desktop.MarkReadEmail(email, true);
            // DeleteDraft uses DELETE, with the draft id in the path and the task id as a query
            // parameter.
            await Desktop.DeleteDraft(draft, task);

            Assert.Equal("{}", R("POST", "emails/save-draft").Body);
            R("GET", $"emails/drafts?taskUID={task}&skip=20&limit=10");
            R("POST", $"emails/send/{draft}");
            R("POST", $"emails/move?emailUID={email}&to={folder}");
            R("POST", $"emails/mark-read?emailUID={email}&isAutoMarkAsRead=True");
            R("DELETE", $"emails/draft/{draft}?taskUID={task}");
        }

        [Fact]
        public async Task Search_box_web_searches_and_troubleshooting()
        {
            _fixture.Use(new Dictionary<string, object> { ["POST desktop/search-giphy"] = new[] { new { } }, ["GET desktop/empty-box-entries"] = new { Commands = new[] { new { } }, Filters = new object[0] } });
            var file = UID128.New();
            await Desktop.TriggerSearchAsync(new SearchRequest { Query = new SearchQuery { Value = "a b" } });
            Assert.Single(await Desktop.SearchGiphy("cat"));
            var entries = await Desktop.GetEmptyBoxEntries(true);
            Assert.Equal((1, 0), (entries.Commands.Length, entries.Filters.Length));
            await Desktop.BanFile(file);
            await Desktop.RecreateFilters();

            // The query is escaped twice. The space becomes %20 inside query=a%20b, and that value
            // is escaped again, so = becomes %3D and % becomes %25.
            R("POST", "trigger-search?encodedSearch=query%3Da%2520b");
            R("POST", "search-giphy?query=cat");
            R("GET", "empty-box-entries?isPopupBox=True");
            R("PUT", $"ban-file-from-extracting?fileUID={file}");
            R("POST", "troubleshooting/recreate-filters");
        }

        [Fact]
        public async Task The_desktop_token_is_fetched_once()
        {
            _fixture.Use(new Dictionary<string, object> { ["GET desktop/get-token"] = "\"tok\"" });
            // The token is static, so the test saves it and clears it to force a fetch. It
            // restores the saved value at the end.
            var before = Desktop.DesktopToken;
            Desktop.SetDesktopToken(null);
            Assert.Equal("tok", await Desktop.GetDesktopToken());
            Assert.Equal("tok", await Desktop.GetDesktopToken());
            // Two calls produce one request, so the second GetDesktopToken is expected to reuse
            // the first result.
            Assert.Single(_fixture.Received);
            Desktop.SetDesktopToken(before);
        }

        [Fact]
        public async Task The_index_queue_size_is_parsed()
        {
            _fixture.Use(new Dictionary<string, object> { ["GET desktop/indexes-queue"] = "\"42\"" });
            Assert.Equal(42, await Desktop.GetSearchIndexQueueSize());
            _fixture.Use(new Dictionary<string, object> { ["GET desktop/indexes-queue"] = "busy" });
            // Non-numeric text makes the parse throw FormatException, and the exception reaches
            // the caller.
            await Assert.ThrowsAsync<FormatException>(Desktop.GetSearchIndexQueueSize);
        }

        [Fact]
        public async Task Compose_windows_navigate_only_outside_the_desktop_app()
        {
            var (draft, email) = (UID128.New(), UID128.New());
            _fixture.Use(new Dictionary<string, object> { ["POST desktop/emails/open-compose-window-for-draft"] = "#/draft", ["POST desktop/emails/open-compose-window-for-email"] = "#/reply" });
            var start = window.location.href;
            // With IsDesktop true the browser location must not change.
            Desktop.IsDesktop = true;
            await Desktop.OpenEmailDraft(draft);
            Assert.Equal(start, window.location.href);
            Desktop.IsDesktop = false;
            await Desktop.OpenReplyOrForwardEmail((EmailAction)1, email, "");
            // Outside the desktop app, the returned route is appended to the current location.
            // IsDesktop is left false after this test.
            Assert.Equal(start + "#/reply", window.location.href);
            R("POST", $"emails/open-compose-window-for-draft?draftUID={draft}");
            R("POST", $"emails/open-compose-window-for-email?sourceEmail={email}&action=1");
        }

        [Fact]
        public async Task A_bad_request_on_a_new_email_becomes_an_error_toast()
        {
            var task = UID128.New();
            // The "400 " prefix makes the fixture answer this route with status 400 and the body
            // "no mail".
            _fixture.Use(new Dictionary<string, object> { ["400 POST desktop/emails/open-compose-window"] = "no mail" });
            // Toast.Shown is shared, so only toasts added after this point are inspected.
            var (start, shown) = (window.location.href, Toast.Shown.Count);
            await Desktop.OpenNewEmailTo(null, task);
            Assert.Equal("Sorry, sending emails is not supported for this account", Toast.Shown.Skip(shown).Single());
            Assert.Equal(start, window.location.href);
            R("POST", $"emails/open-compose-window?taskUID={task}");
            _fixture.Use(new Dictionary<string, object> { ["500 POST desktop/emails/open-compose-window"] = "down" });
            // A 500 on the same route is not turned into a toast; OpenNewEmailTo is expected to
            // throw HttpRequestException.
            await Assert.ThrowsAsync<System.Net.Http.HttpRequestException>(() => Desktop.OpenNewEmailTo(UID128.New(), task));
        }
    }
}
