using System.Threading.Tasks;
using Mosaik.Helpers;
using UID;

namespace Mosaik.API
{
    public static class OAuth
    {
        /// <summary>
        /// The task type is sent as a query parameter, and the URL string comes back unmodified.
        /// </summary>
        public static Task<string> GetCuriosityAuthUrl(string taskType)
        {
            return REQ.New("curiosityoauth", "url")
                      .WithParameter("taskType", taskType)
                      .GetAsync<string>();
        }

        /// <summary>
        /// Returns an authorization URL that can be opened using window.open method.
        /// </summary>
        public static Task<string> GetAuthUrl(UID128 taskUID, string callbackURL)
        {
            // The server can answer with an empty or whitespace string; callers get null instead
            // and must check for it before calling window.open.
            return ToNullIfBlank(REQ.New("oauth", "authurl", taskUID)
                                    .WithParameter("callbackURL", callbackURL)
                                    .PostAsync<string>());
        }

        private static async Task<string> ToNullIfBlank(Task<string> work)
        {
            // Any request failure is rethrown here through the await, unchanged.
            string result = await work;
            return string.IsNullOrWhiteSpace(result) ? null : result;
        }

        /// <summary>
        /// Begins the Gmail authorization process.
        /// The flow is: POST a request to initiate the authorization on the server and then
        /// get back a URL which we can then open using window.open.
        /// The user is then prompted to sign-in to their Google account and then are directed
        /// to approve granting us Gmail access (once this is accomplished they are redirected
        /// to the callback we passed which must be a URL located in the sensor).
        /// That callback URL then will complete the OAuth process started here.
        /// </summary>
        public static Task StartGmail()
        {
            return REQ.New("gmailauth", "authorize-new").PostAsync();
        }

        /// <summary>
        /// Begins the Google calendar authorization process.
        /// The flow is: POST a request to initiate the authorization on the server and then
        /// get back a URL which we can then open using window.open.
        /// The user is then prompted to sign-in to their Google account and then are directed
        /// to approve granting us Google calendar access (once this is accomplished they are redirected
        /// back to the sensor with a URL that will complete the OAuth process).
        /// </summary>
        public static Task StartGoogleCalendar()
        {
            return REQ.New("googlecalendarauth", "authorize-new").PostAsync();
        }

        /// <summary>
        /// Begins the Google Drive authorization process.
        /// The flow is: POST a request to initiate the authorization on the server and then
        /// get back a URL which we can then open using window.open.
        /// The user is then prompted to sign-in to their Google account and then are directed
        /// to approve granting us Google Drive access (once this is accomplished they are redirected
        /// back to the sensor with a URL that will complete the OAuth process).
        /// </summary>
        public static Task StartGoogleDrive()
        {
            return REQ.New("googledriveauth", "authorize-new").PostAsync();
        }

        /// <summary>
        /// Begins the Outlook calendar authorization process.
        /// The flow is: POST a request to initiate the authorization on the server and then
        /// get back a URL which we can then open using window.open.
        /// The user is then prompted to sign-in to their Microsoft account and then are directed
        /// to approve granting us Outlook calendar access (once this is accomplished they are redirected
        /// back to the sensor with a URL that will complete the OAuth process).
        /// </summary>
        public static Task StartMicrosoftOutlookCalendar()
        {
            return REQ.New("microsoftoutlookcalendarauth", "authorize-new").PostAsync();
        }
    }
}
