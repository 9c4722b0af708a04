/*
 * Tests login, SSO, SAML and OAuth calls, checking each request by its position via _fixture.At
 * and, where it matters, its Authorization header and body. Login, password reset and SAML-free
 * calls are checked for leaving off the session token. The invitation check sends the invitation
 * token in its place. SSO starts are judged by whether the browser location moves to the URL the
 * server returns.
 */
using System.Text;
using static H5.Core.dom;

namespace Mosaik.API.Tests
{
    [Collection("server")]
    public class LoginTests
    {
        private readonly ServerFixture _fixture;

        public LoginTests(ServerFixture fixture)
        {
            _fixture = fixture;
            _fixture.Use();
        }

        [Fact]
        public async Task Login_and_invitation_go_without_the_session_token()
        {
            _fixture.Use(new Dictionary<string, object> { ["POST login/create"] = "session", ["POST login/check-invitation"] = "ok" });
            // The old token is set only to show that these calls leave it off.
            using var _ = ServerFixture.Token("old");
            Assert.Equal("session", await Login.DoLogin(new Login.LoginData { Username = "u", Password = "p" }));
            Assert.Equal("ok", await Login.CheckInvitationToken("invite-1"));
            await Login.RequestPasswordReset("u@x.y");

            var login = _fixture.At(0, "POST login/create");
            // Login sends the credentials as a JSON body with an empty Authorization header.
            Assert.Equal(("", "{\"Username\":\"u\",\"Password\":\"p\"}"), (login.Authorization, login.Body));
            Assert.Equal("invite-1", _fixture.At(1, "POST login/check-invitation").Authorization);
            // The @ in the address is escaped as %40, and the current page URL is passed as
            // appUrl.
            Assert.Equal("", _fixture.At(2, "POST login/password/reset?userNameOrEmail=u%40x.y&appUrl=" + Uri.EscapeDataString(window.location.href)).Authorization);
        }

        [Fact]
        public async Task SSO_start_pages_send_the_page_to_the_login_url()
        {
            // Each pair ties an SSO route to its start method, and the loop runs the same checks
            // for all four.
            var starts = new (string Route, Func<Task> Start)[] { ("googlesso", GoogleLogin.StartLogin), ("microsoftsso", MicrosoftLogin.StartLogin), ("auth0sso", Auth0Login.StartLogin), ("oktasso", OktaLogin.StartLogin) };
            foreach (var (route, start) in starts)
            {
                var target = _fixture.Server.BaseUrl + "sso/" + route;
                _fixture.Use(new Dictionary<string, object> { [$"GET {route}/get-login-url"] = target });
                // Setting a known page lets comingFromPath be matched exactly, escaped as
                // %2Fapp%23%2Fhere.
                window.location.href = "/app#/here";

                await start();

                _fixture.At(0, $"GET {route}/get-login-url?comingFromPath=%2Fapp%23%2Fhere");
                Assert.Equal(target, window.location.href);
            }
        }

        [Fact]
        public async Task SSO_configuration_is_read_and_set()
        {
            _fixture.Use(new Dictionary<string, object> { ["GET microsoftsso/config"] = new { TenantID = "t", ServerHasClientSecret = true } });

            var microsoft = await MicrosoftLogin.GetConfiguration();
            Assert.Equal(("t", true), (microsoft.TenantID, microsoft.ServerHasClientSecret));
            // No reply is set for Okta, and GetConfiguration is expected to return null.
            Assert.Null(await OktaLogin.GetConfiguration());
            await GoogleLogin.Configure("id", "secret", "x.y");
            await Auth0Login.Configure("d", "s", "id", "secret");

            // Index 0 is the Microsoft read, so the positional checks start at 1.
            _fixture.At(1, "GET oktasso/config");
            _fixture.At(2, "POST googlesso/config?clientID=id&clientSecret=secret&restrictToEmailDomain=x.y");
            _fixture.At(3, "POST auth0sso/config?domain=d&authorizationServerName=s&clientID=id&clientSecret=secret");
        }

        [Fact]
        public async Task SAML_request_status_and_certificate()
        {
            // The destination URL is Base64-encoded into the route, keeping its slashes and colon
            // out of the path segments.
            var destination = Convert.ToBase64String(Encoding.UTF8.GetBytes("https://idp/login"));
            _fixture.Use(new Dictionary<string, object> { [$"GET saml/createrequest/okta/app/{destination}"] = "request", ["GET saml/is-enabled"] = new { Destination = "d", Payload = "p" } });

            Assert.Equal("request", await SAML.CreateRequestAsync("okta", "app", "https://idp/login"));
            Assert.Equal((true, "d", "p"), await SAML.IsEnabled());
            _fixture.Use();
            // After Use() with no replies, IsEnabled is expected to return (false, null, null).
            Assert.Equal((false, null, null), await SAML.IsEnabled());
            await SAML.UploadCertificate(new Blob(new byte[5], "application/x-x509-ca-cert"));

            // The upload is the second request after the reset. The fixture records the 5-byte
            // blob body as "file(5 bytes)".
            Assert.Equal("file(5 bytes)", _fixture.At(1, "PUT saml/certificate").Body);
        }

        [Fact]
        public async Task OAuth_urls_and_authorization_starts()
        {
            var task = UID128.New();
            // The auth-URL reply is a single space, which GetAuthUrl is expected to turn into
            // null.
            _fixture.Use(new Dictionary<string, object> { ["GET curiosityoauth/url"] = "\"https://auth/x\"", [$"POST oauth/authurl/{task}"] = " " });

            Assert.Equal("https://auth/x", await OAuth.GetCuriosityAuthUrl("mail"));
            Assert.Null(await OAuth.GetAuthUrl(task, "cb"));
            await OAuth.StartGmail();

            _fixture.At(0, "GET curiosityoauth/url?taskType=mail");
            _fixture.At(1, $"POST oauth/authurl/{task}?callbackURL=cb");
            // StartGmail posts to a fixed route with no parameters.
            _fixture.At(2, "POST gmailauth/authorize-new");
        }
    }
}
