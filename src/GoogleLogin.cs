/*
 * Handles Google sign-in: it starts the login redirect and reads or writes the server's Google
 * login settings as a plain object literal.
 */
using Mosaik.Helpers;

namespace Mosaik.API
{
    public static class GoogleLogin
    {
        public static async Task StartLogin()
        {
            #pragma warning disable CS0618 // Type or member is obsolete
            // The current path plus hash is sent as comingFromPath, and the request goes without
            // bearer token or auto-login since the user is not signed in yet; the browser is then
            // sent to the URL the server returns.
            var loginUrl = await REQ.New("googlesso", "get-login-url")
                                    .WithParameter("comingFromPath", H5.Core.dom.location.pathname+H5.Core.dom.location.hash)
                                    .WithoutBearerToken()
                                    .WithoutAutoLogin()
                                    .GetAsync();
            #pragma warning restore CS0618 // Type or member is obsolete

            H5.Core.dom.window.location.href = loginUrl;
        }

        public static Task<GoogleAuthConfiguration> GetConfiguration()
        {
            return REQ.New("googlesso", "config")
                      .WithObjectLiteralResponse()
                      .GetAsync<GoogleAuthConfiguration>();
        }

        public static Task Configure(string clientID, string clientSecret, string restrictToEmailDomain)
        {
            return REQ.New("googlesso", "config")
                      .WithParameter("clientID", clientID)
                      .WithParameter("clientSecret", clientSecret)
                      .WithParameter("restrictToEmailDomain", restrictToEmailDomain)
                      .PostAsync();
        }
    }

    /// <summary>
    /// ObjectLiteral makes this a plain JavaScript object, which fits the WithObjectLiteralResponse
    /// call in GetConfiguration.
    /// </summary>
    [H5.ObjectLiteral]
    public sealed class GoogleAuthConfiguration
    {
        public String ClientID               { get; set; }
        public Boolean ServerHasClientSecret { get; set; }
        public String RestrictToEmailDomain  { get; set; }
    }
}
