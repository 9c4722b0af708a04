using System.Linq;
using System.Threading.Tasks;
using static H5.Core.dom;
using Mosaik.Helpers;
using Mosaik.Schema;

namespace Mosaik.API
{
    /// <summary>
    /// Out-of-box experience related web API calls.
    /// </summary>
    public static class OOBE
    {
        /// <summary>
        /// Called on page load to determine whether we should show the OOBE wizard.
        /// </summary>
        public static async Task<bool> IsCompleted()
        {
            var resp = await REQ.New("oobe", "completed").GetAsync();
            // The body may be a JSON-quoted string, so quotes are stripped first. Both "\"true\""
            // and "TRUE" count as completed, and anything else counts as not completed.
            return resp.Trim('"').Equals("true", System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Used to disable the OOBE on first run.
        /// </summary>
        public static Task MarkAsCompleted()
        {
            return REQ.New("oobe", "completed").PostAsync();
        }

        /// <summary>
        /// Called after signing in as the Wizard from the license signup page. Will return
        /// the current step client needs to be in.
        /// </summary>
        public static Task<OOBEStatus> GetStatus()
        {
            return REQ.New("oobe", "status").GetAsync<OOBEStatus>();
        }

        /// <summary>
        /// Creates a new user. If action URI is set, redirects them with the registration token as a query parameter.
        ///
        /// Only callable by wizard.
        /// </summary>
        public static Task<string> CreateUserInviteRequest(string firstName, string lastName, string email)
        {
            return REQ.New("oobe", "create-invite")
                      .WithParameter("firstName", firstName)
                      .WithParameter("lastName", lastName)
                      .WithParameter("email", email)
                      .WithParameter("appUrl", window.location.href.Split('#').First())
                      .PostAsync();
        }

        /// <summary>
        /// Creates a new "pre-created" user. If action URI is set, redirects them with the registration token as a query parameter.
        ///
        /// Provides a Sign-up style invite (first name, lastname, and email can be changed by the user) but only enabled if
        /// RegistrationMode is set to PreCreatedUsers.
        /// </summary>
        public static Task<string> CreateSignUpRequest(string firstName, string lastName, string email)
        {
            // No bearer token is sent, so this call works for people who have not signed in yet.
            return REQ.New("oobe", "create-sign-up-invite")
                      .WithoutBearerToken()
                      .WithParameter("firstName", firstName)
                      .WithParameter("lastName", lastName)
                      .WithParameter("email", email)
                      .WithParameter("appUrl", window.location.href.Split('#').First())
                      .PostAsync();
        }

        /// <summary>
        /// Shared by both "create" methods above which returns a JSON string.
        ///
        /// The actionURI questions appear only when running HTTP (we don't have that question
        /// when they are running locally or when HTTPS is enabled since some URI's are auto-generated then.)
        /// </summary>
        public static async Task<string> SendInviteRequest(string requestAsJson)
        {
            // This targets a fixed external host rather than the app's own server, so no bearer
            // token or auto-login goes with it; the JSON is sent as is.
            return await REQ.FromURL("https://license.vendor.example/api/mailing/invite-user")
                            .WithoutBearerToken()
                            .WithoutAutoLogin()
                            .WithStringBody(requestAsJson)
                            .PostAsync();
        }
    }
}
