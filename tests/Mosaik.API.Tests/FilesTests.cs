/*
 * Tests file, blob, folder and extractor calls against the shared fixture, comparing the full
 * ordered list of sent requests. It also covers two Endpoints helpers. One test swaps Console.Out
 * for a writer that blocks on the slow route, so that call runs past five seconds and shows its
 * status toast. The other checks that embedded HTML reaches an iframe once it is mounted and that
 * the height follows.
 */
using System.IO;
using Mosaik.Schema;
using static H5.Core.dom;

namespace Mosaik.API.Tests
{
    [Collection("server")]
    public class FilesTests
    {
        private readonly ServerFixture _fixture;

        public FilesTests(ServerFixture fixture)
        {
            _fixture = fixture;
            // xUnit builds a new instance per test, so each test starts from Use() with no
            // replies.
            _fixture.Use();
        }

        [Fact]
        public async Task Files_blobs_folders_and_extractor_status()
        {
            var file = UID128.New(); var blob = UID128.New(); var folder = UID128.New(); var me = UID128.New();
            // The download route includes the current user's id. The test sets CurrentUser.UID and
            // restores it in finally even if the assert fails.
            var oldUid = CurrentUser.UID;
            _fixture.Use(($"GET files/file/{file}/download/{me}", "text"), ("GET files/get-file-path", new { Value = "C:/a.txt" }), ($"GET blob/{blob}", "abc"),
                ($"GET folder/path/{folder}", new[] { new { }, new { } }), ("POST extractor/status/source", new { }));
            try
            {
                CurrentUser.UID = me;
                Assert.Equal("text", await Files.DownloadString(file, 100));
            }
            finally
            {
                CurrentUser.UID = oldUid;
            }
            Assert.Equal("C:/a.txt", await Files.GetFilePath(file));
            await Files.TryOpenFile(file, reveal: true);
            var b = await Blobs.GetAsync(blob);
            // The blob body "abc" is expected back as UTF-8 bytes together with the reply's
            // text/plain content type.
            Assert.Equal(("abc", "text/plain; charset=utf-8"), (System.Text.Encoding.UTF8.GetString(b.Content), b.type));
            Assert.Equal(2, (await Folder.GetFolderPath(folder)).Length);
            Assert.NotNull(await Extractor.GetSourceStatus("mail"));

            // The 100 becomes maxLength in the query. TryOpenFile with only reveal set still sends
            // openWith and tryUseDesktopApp as False.
            Assert.Equal(new[] { $"GET /api/files/file/{file}/download/{me}?maxLength=100", $"GET /api/files/get-file-path?uid={file}",
                $"POST /api/files/open-file?uid={file}&reveal=True&openWith=False&tryUseDesktopApp=False", $"GET /api/blob/{blob}",
                $"GET /api/folder/path/{folder}", "POST /api/extractor/status/source?source=mail" }, _fixture.Sent);
        }

        /// <summary>
        /// Its WriteLine discards the text and sleeps 5.2 seconds on any line mentioning the slow
        /// route.
        /// </summary>
        private sealed class SlowOut : StringWriter
        {
            public override void WriteLine(string value)
            {
                if (value.Contains("cce/run/slow")) Thread.Sleep(5200);
            }
        }

        [Fact]
        public async Task Endpoints_show_a_status_toast_when_slow_and_write_embedded_html_into_the_mounted_iframe()
        {
            _fixture.Use(("POST cce/run/slow/q", "step 1\n{\"A\":1}"), ("POST cce/run/page", "<p>a</p>\n<p>b</p>"));
            var console = Console.Out;
            var toasts = Toast.Shown.Count;
            Console.SetOut(new SlowOut());
            try
            {
                // The reply is a progress line followed by JSON. The test expects the JSON line to
                // become the result, giving A = 1.
                Assert.Equal(1, (await Endpoints.CallWithStatusAsync<Dictionary<string, int>>("slow/q", new { X = 1 }))["A"]);
            }
            finally
            {
                // Console.Out is process-wide, so it is restored in finally.
                Console.SetOut(console);
            }
            Assert.Equal("Running query...", Toast.Shown.Skip(toasts).Single());

            var iframe = (HTMLIFrameElement)await Endpoints.GetEmbeddedHtmlAsync("page", "raw");
            // Before mounting, the iframe has no content window, so nothing has been written into
            // it yet.
            Assert.Null(iframe.contentWindow);
            Assert.Equal("allow-same-origin", iframe.getAttribute("sandbox"));
            document.body.appendChild(iframe);
            Assert.Equal("<p>a</p>\n<p>b</p>", iframe.contentDocument.body.innerHTML);
            // The height is expected to follow the two paragraphs, reaching 40px, and may be set
            // later, so the test polls with Eventually.
            await ServerFixture.Eventually(() => iframe.style.height == "40px");
            iframe.remove();

            Assert.Equal(new[] { "POST /api/cce/run/slow/q", "POST /api/cce/run/page" }, _fixture.Sent);
            // The second argument "raw" is sent unchanged as the request body.
            Assert.Equal(new[] { "{\"X\":1}", "raw" }, _fixture.Received.Select(r => r.Body));
        }
    }
}
