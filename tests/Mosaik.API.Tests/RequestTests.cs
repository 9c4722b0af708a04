/*
 * Exercises the request path shared by the API wrappers against the stub server. It covers the
 * bearer header, errors on 400 and 401, null query values, cancellation through a token or a
 * removed element, and multipart upload. The bearer token is global state, so the class captures
 * it when the instance is built and restores it in Dispose.
 */
using Mosaik.Helpers;
using static H5.Core.dom;

namespace Mosaik.API.Tests
{
    [Collection("server")]
    public class RequestTests : IDisposable
    {
        private readonly ServerFixture _fixture;
        /// <summary>
        /// xUnit builds a new instance for each test, so this captures the token before that test
        /// changes it.
        /// </summary>
        private readonly string _token = CurrentUser.BearerToken;

        public RequestTests(ServerFixture fixture)
        {
            _fixture = fixture;
            _fixture.Use();
        }

        /// <summary>
        /// Restores the token so that later tests in the same collection are not sent with "tok-1".
        /// </summary>
        public void Dispose() => CurrentUser.BearerToken = _token;

        [Fact]
        public async Task Bearer_header_is_sent_unless_left_out()
        {
            CurrentUser.BearerToken = "tok-1";
            _fixture.Use(new Dictionary<string, object> { ["GET aisearch/preferences"] = new { }, ["GET login/list-sso-providers"] = new { } });
            Assert.NotNull(await AISearch.GetAISearchPreferences());
            Assert.NotNull(await Login.GetEnabledSsoProviders());
            // The second entry ends in a space: the SSO provider list is sent with an empty
            // Authorization value even though a token is set.
            Assert.Equal(new[] { "/api/aisearch/preferences Bearer tok-1", "/api/login/list-sso-providers " }, _fixture.Received.Select(r => $"{r.PathAndQuery} {r.Authorization}"));
        }

        [Fact]
        public async Task Bad_request_throws_with_the_answer()
        {
            _fixture.Use(new Dictionary<string, object> { ["400 POST login/create"] = "wrong password" });
            var e = await Assert.ThrowsAsync<REQ.BadRequestException>(() => Login.DoLogin(new Login.LoginData { Username = "ann", Password = "pw" }));
            Assert.Equal("wrong password", e.Message);
            Assert.Equal("{\"Username\":\"ann\",\"Password\":\"pw\"}", Assert.Single(_fixture.Received).Body);
        }

        [Fact]
        public async Task Unauthorized_goes_to_sign_in_unless_auto_login_is_off()
        {
            _fixture.Use(new Dictionary<string, object> { ["401 GET aisearch/preferences"] = "", ["401 GET login/list-sso-providers"] = "" });
            await Assert.ThrowsAnyAsync<Exception>(() => Login.GetEnabledSsoProviders());
            // The first 401 leaves the hash empty, so that call does not redirect, while the
            // second moves the page to "#/login". The count of 2 shows that both requests still
            // reach the server.
            Assert.Equal("", window.location.hash);
            await Assert.ThrowsAnyAsync<Exception>(() => AISearch.GetAISearchPreferences());
            Assert.Equal("#/login", window.location.hash);
            Assert.Equal(2, _fixture.Received.Count);
        }

        [Fact]
        public async Task Null_parameter_is_sent_empty_but_left_out_if_not_empty()
        {
            _fixture.Use(new Dictionary<string, object> { ["POST chatai/new-node-chat"] = new { } });
            Assert.NotNull(await ChatAI.NewChatWithNode(null, null));
            // A null uid is still sent as an empty "uid=" parameter.
            Assert.Equal("/api/chatai/new-node-chat?uid=", Assert.Single(_fixture.Received).PathAndQuery);
        }

        [Fact]
        public async Task Cancelled_token_and_unmounted_element_cancel_the_request()
        {
            // An already-cancelled token throws before anything is sent.
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => Extractor.GetStatus(new CancellationToken(true)));
            Assert.Empty(_fixture.Received);

            var uid = UID64.New();
            _fixture.Use(new Dictionary<string, object> { [$"POST index/train/{uid}"] = "a\nb\ndone" });
            var element = document.body.appendChild(new HTMLElement());
            var statuses = new List<string>();
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => Indexes.TrainIndex(uid, element, h => { }, s =>
            {
                statuses.Add(s);
                // The callback removes the element after the first streamed line, so "b" and
                // "done" are never reported and the call throws a cancellation.
                element.remove();
            }));
            Assert.Equal(new[] { "a" }, statuses);
            Assert.Single(_fixture.Received);
        }

        [Fact]
        public async Task Blob_is_uploaded_as_a_multipart_file_part()
        {
            await NLP.UploadPipeline(new Blob(new byte[] { 1, 2, 3 }, "application/zip"));
            var r = Assert.Single(_fixture.Received);
            // The stub records a multipart file part as its field name and byte length, here
            // "file(3 bytes)".
            Assert.Equal(("POST", "/api/nlp/pipelines/upload", "file(3 bytes)"), (r.Method, r.PathAndQuery, r.Body));
        }
    }
}
