using System.Threading.Tasks;
using H5;
using H5.Core;
using Mosaik.Helpers;

namespace Mosaik.API
{
    /// <summary>
    /// Used for logging in to okta via SSO and other operations.
    /// </summary>
    public static class OktaLogin
    {
        /// <summary>
        /// Using window.location, sends the user to the Okta login page. If there is a problem with the SSO setup,
        /// the user is brought back to the login page and shows the error. The user will stay in SSO login mode for
        /// all subsequent login attempts unless prompted to reset.
        /// </summary>
        /// <returns></returns>
        public static async Task StartLogin()
        {
            // This runs before sign-in, so no bearer token is attached and auto-login is off,
            // which avoids a redirect loop. The current path and hash are sent so the user can
            // come back to them.
            var loginUrl = await REQ.New("oktasso", "get-login-url")
                                    .WithParameter("comingFromPath", dom.location.pathname + dom.location.hash)
                                    .WithoutBearerToken()
                                    .WithoutAutoLogin()
                                    .GetAsync();

            // Setting href leaves the page, so no code after this call runs in the current page.
            dom.window.location.href = loginUrl;
        }

        [ObjectLiteral]
        public sealed class OktaConfiguration
        {
            public string Domain { get; set; }
            public string AuthorizationServerName { get; set; }
            public string ClientID { get; set; }
            /// <summary>
            /// Only a flag comes back showing that the server holds a client secret; the secret
            /// itself is never part of the configuration read.
            /// </summary>
            public bool ServerHasClientSecret { get; set; }
        }

        /// <summary>
        /// Returns the configuration, or null if none exists yet.
        /// </summary>
        /// <returns></returns>
        public static Task<OktaConfiguration> GetConfiguration()
        {
            return REQ.New("oktasso", "config")
                .WithObjectLiteralResponse()
                .GetAsync<OktaConfiguration>();
        }

        /// <summary>
        /// Used only on first-time configuration. Can only be set once and cannot be changed afterwards (you
        /// need to login after initial configuration). After this point, this API will throw errors.
        /// </summary>
        public static Task Configure(string domain, string authorizationServerName, string clientID, string clientSecret)
        {
            // Every value, including the client secret, is sent as a query parameter.
            return REQ.New("oktasso", "config")
                .WithParameter("domain", domain)
                .WithParameter("authorizationServerName", authorizationServerName)
                .WithParameter("clientID", clientID)
                .WithParameter("clientSecret", clientSecret)
                .PostAsync();
        }
    }
}
