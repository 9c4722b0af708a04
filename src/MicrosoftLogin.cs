/*
 * Starts single sign-on by asking the server for a login address and then navigating the browser
 * to it. It also reads and writes the sign-on configuration. The read configuration only reports
 * whether the server holds a client secret, not the secret itself.
 */
using Mosaik.Helpers;
using System;
using System.Threading.Tasks;
using H5;
using static H5.Core.dom;

namespace Mosaik.API
{
    public static class MicrosoftLogin
    {
        public async static Task StartLogin()
        {
            var loginUrl = await REQ.New("microsoftsso", "get-login-url").WithParameter("comingFromPath", location.pathname + location.hash).WithoutBearerToken().WithoutAutoLogin().GetAsync();
            // Assigning the address leaves the current page, so nothing after this line in the
            // caller's flow can rely on the page staying loaded.
            window.location.href = loginUrl;
        }

        public static Task<MicrosoftLoginConfiguration> GetConfiguration() => REQ.New("microsoftsso", "config").WithObjectLiteralResponse().GetAsync<MicrosoftLoginConfiguration>();

        /// <summary>
        /// All three values, including the secret, are sent as query parameters of a post with no
        /// body.
        /// </summary>
        public static Task Configure(string tenantID, string clientID, string clientSecret) => REQ.New("microsoftsso", "config").WithParameter("tenantID", tenantID)
        .WithParameter("clientID", clientID)
        .WithParameter("clientSecret", clientSecret)
        .PostAsync();
    }
    [H5.ObjectLiteral]
    public sealed class MicrosoftLoginConfiguration
    {
        public string TenantID { get; set; }

        public string ClientID { get; set; }

        public bool ServerHasClientSecret { get; set; }
    }
}
