/*
 * Starts Auth0 single sign-on and reads or writes the server's SSO settings; StartLogin asks the
 * server for a login address, then sends the browser there.
 */
using H5;
using H5.Core;
using Mosaik.Helpers;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Mosaik.API
{
    public static class Auth0Login
    {
        public static async Task StartLogin()
        {
            // Sends the current path plus hash so the login round trip can come back to the same
            // view. It is built without a bearer token or auto login so it can run before the user
            // is signed in.
            var loginUrl = await REQ.New("auth0sso", "get-login-url")
                .WithParameter("comingFromPath", dom.location.pathname + dom.location.hash)
                .WithoutBearerToken()
                .WithoutAutoLogin()
                .GetAsync();

            dom.window.location.href = loginUrl;
        }

        [ObjectLiteral]
        public sealed class AuthSSOConfiguration
        {
            public string Domain { get; set; }
            public string AuthorizationServerName { get; set; }
            public string ClientID { get; set; }
            public bool ServerHasClientSecret { get; set; }
        }

        /// <summary>
        /// Reads the reply as an object literal, matching the ObjectLiteral attribute on
        /// AuthSSOConfiguration.
        /// </summary>
        public static Task<AuthSSOConfiguration> GetConfiguration()
        {
            var req = REQ.New("auth0sso", "config").WithObjectLiteralResponse();

            return req.GetAsync<AuthSSOConfiguration>();
        }

        public static Task Configure(string domain, string authorizationServerName, string clientID, string clientSecret)
        {
            return REQ.New("auth0sso", "config")
                .WithParameter("domain", domain)
                .WithParameter("authorizationServerName", authorizationServerName)
                .WithParameter("clientID", clientID)
                .WithParameter("clientSecret", clientSecret)
                .PostAsync();
        }
    }
}
