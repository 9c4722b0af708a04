/*
 * Wraps the server's user-script endpoint API under the cce path, where a call can post a request
 * and return JSON, embedded HTML or a file download, and other methods list, fetch, delete, create
 * or compile-check endpoints. Every run-style method goes through ConfigureRequest, which builds
 * the path and attaches the body, status callback, response mode and cancellation token before the
 * caller picks PostAsync, PostAsync<T> or PostBlobFileAsync. CallWithStatusAsync adds its own
 * status callback that shows a toast with elapsed time for calls that are still running after five
 * seconds.
 */
using H5;
using H5.Core;
using static H5.Core.dom;
using Tesserae;
using Mosaik.Helpers;
using Mosaik.Schema;
using Newtonsoft.Json;
using TNT;
using static H5.Core.dom.window;
using String = System.String;

namespace Mosaik.API
{
    public static class Endpoints
    {
        static int _statusId;

        /// <summary>
        /// Runs an endpoint like CallAsync but supplies its own status callback, so the caller gets
        /// no status messages and instead sees a toast once the call is slow; the toast and its
        /// timer are torn down in the finally block whether the call succeeds, fails or is
        /// cancelled.
        /// </summary>
        public static async Task<T> CallWithStatusAsync<T>(string name, Object body = null, bool literalResponse = false, CancellationToken cancellationToken = default(CancellationToken)) where T : class
        {
            var status = Tesserae.UI.TextBlock("Running query...".t()).BreakSpaces();

            // A 24-hour duration keeps the toast open until the finally block hides it, instead of
            // letting it expire on a timer during a long run.
            var toast = Tesserae.UI.Toast()
                          .Duration(TimeSpan.FromHours(24));
            _statusId++;
            var sw = System.Diagnostics.Stopwatch.StartNew();
            // Zero means no refresh loop has started; once the loop runs it holds the handle of
            // the most recent pending setTimeout, which is the one the finally block must clear.
            var timeout   = 0.0;
            string lastMessage = "";
            // Rewrites the toast text and schedules itself again 100 ms later, so the elapsed time
            // keeps counting without further status messages; for example 5234 ms shows as
            // "Elapsed 5.2s", and the last non-empty status message is placed between the two
            // lines.
            void UpdateTimeout()
            {
                var elapsedSeconds = sw.ElapsedMilliseconds/1000.0;

                status.Text = String.IsNullOrEmpty( lastMessage ) ?
                                  $"Running query...\nElapsed {elapsedSeconds:n1}s"
                                  : $"Running query...\n{lastMessage}\nElapsed {elapsedSeconds:n1}s";

                timeout = setTimeout(_ => UpdateTimeout(), 100);
            }

            void OnStatus(String message)
            {
                // The toast only opens on a status callback that arrives after more than 5
                // seconds; a call that ends sooner or never reports status shows nothing, and the
                // non-zero timeout handle stops this block from running a second time.
                if (timeout == 0.0 && sw.ElapsedMilliseconds > 5000)
                {
                    toast.Information(status);

                    UpdateTimeout();
                }

                // An empty message can still open the toast above but does not overwrite the last
                // message shown.
                if (String.IsNullOrEmpty(message))
                    return;

                lastMessage = message;
            }

            try
            {
                return await ConfigureRequest
                             (name, body, OnStatus,
                              literalResponse,
                              cancellationToken)
                             .PostAsync<T>();
            }
            finally
            {
                // Only a call that opened the toast has a refresh loop to stop; clearing the
                // handle here halts the 100 ms rescheduling before the toast is hidden.
                if (timeout != 0.0)
                {
                    clearTimeout(timeout);
                    toast.Hide();
                }
            }
        }

        /// <summary>
        /// Same request as CallWithStatusAsync without any UI, passing the caller's own callback
        /// straight through for status updates.
        /// </summary>
        public static Task<T> CallAsync<T>(string name, Object body = null, Action<string> statusUpdateReceived = null, bool literalResponse = false, CancellationToken cancellationToken = default(CancellationToken)) where T : class
        {
            return ConfigureRequest
                     (name, body, statusUpdateReceived,
                      literalResponse,
                      cancellationToken)
                     .PostAsync<T>();
        }

        /// <summary>
        /// List all endpoints exposed by user scripts.
        /// </summary>
        public static Task<EndpointsResponse> List() => REQ.New("cce", "list").GetAsync<EndpointsResponse>();

        /// <summary>
        /// Runs the given endpoint with the given body and returns the embedded HTML result in a fully contained and size auto-configured iframe.
        /// </summary>
        public static async Task<HTMLElement> GetEmbeddedHtmlAsync(string name, Object body = null, Action<string> statusUpdateReceived = null, CancellationToken cancellationToken = default)
        {
            // The response is kept as raw text and written verbatim into the iframe below.
            var response = await ConfigureRequest
                                 (name, body, statusUpdateReceived,
                                  false,
                                  cancellationToken)
                                 .PostAsync();
            
            var iframe = new HTMLIFrameElement();
            iframe.classList.add("border-0", "w-100");
            // With only allow-same-origin, scripts in the returned HTML do not run, yet the parent
            // page can still read contentDocument to measure the height.
            iframe.setAttribute("sandbox", "allow-same-origin");
            iframe.style.minHeight = "100px";
            iframe.setAttribute("scrolling", "no");

            // The HTML is written when the frame's initial empty document loads, so the returned
            // element has to be attached to the page before any content appears.
            iframe.onload = e =>
                            {
                                iframe.contentWindow.document.write(response);

                                iframe.contentWindow.onload = e2 =>
                                                              {
                                                                  // Sizing the frame to the body's scrollHeight, with
                                                                  // scrolling turned off, makes the embedded result
                                                                  // grow with its content instead of showing an inner
                                                                  // scrollbar.
                                                                  iframe.style.height = iframe.contentDocument.body.scrollHeight + "px";
                                                              };

                                // Focusing the frame measures again, picking up any height change
                                // since the last pass.
                                iframe.contentWindow.onfocus = e2 =>
                                                               {
                                                                   iframe.style.height = iframe.contentDocument.body.scrollHeight + "px";
                                                               };
                                
                                // fail safe in case late content (images, styles) changes the height
                                setTimeout(_ => iframe.style.height = iframe.contentDocument.body.scrollHeight + "px", 300);
                                setTimeout(_ => iframe.style.height = iframe.contentDocument.body.scrollHeight + "px", 600);
                                setTimeout(_ => iframe.style.height = iframe.contentDocument.body.scrollHeight + "px", 900);
                            };

            return iframe;
        }

        /// <summary>
        /// Posts to the endpoint and hands both parts of the PostBlobFileAsync result to
        /// REQ.TryDownloadFromBlob, whose boolean becomes this task's result.
        /// </summary>
        public static Task<bool> DownloadAsync(string name, Object body = null, Action<string> statusUpdateReceived = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            return ConfigureRequest
                       (name, body, statusUpdateReceived,
                        false,
                        cancellationToken)
                  .PostBlobFileAsync()
                  .ContinueWith(t => REQ.TryDownloadFromBlob(t.Result.Item1, t.Result.Item2));
        }


        /// <summary>
        /// Builds the request path as cce/run followed by each segment of name split on '/':
        /// "reports/monthly" becomes cce, run, reports, monthly.
        /// </summary>
        static REQ ConfigureRequest(string name, Object body = null, Action<string> statusUpdateReceived = null, bool literalResponse = false, CancellationToken cancellationToken = default)
        {
            var req = REQ.New(new[]
                              {
                                  "cce", "run"
                              }.Concat(name.Split('/'))
                              .ToArray());

            // A string body is passed through WithStringBody and any other non-null object through
            // WithBody; a null body attaches nothing.
            if (body is String strBody)
            {
                req = req.WithStringBody(strBody);
            }
            else if (body != null)
            {
                req = req.WithBody(body);
            }

            // Status updates and literal-object responses are each attached only when asked for,
            // so a plain call adds neither.
            if (statusUpdateReceived != null)
                req = req.LongRunningStatus(statusUpdateReceived);

            if (literalResponse)
                req = req.WithObjectLiteralResponse();

            return req.WithCancellationToken(cancellationToken);
        }

        public static Task<CodeEndpoint> Get(UID128            endpointUID) { return REQ.New("cce", "get",    endpointUID).GetAsync<CodeEndpoint>(); }
        public static Task              Delete(UID128          endpointUID) { return REQ.New("cce", "delete", endpointUID).DeleteAsync(); }
        public static Task<CodeEndpointCreateResult> CreateCodeEndpointAsync(bool restrictToAdmin, uint cacheDuration, string endpointName, bool useSimpleInterface,string code, bool allowUnauthenticatedAccess, bool runSyncWithRequest)
        {
            // restrictToAdmin maps to the mode value "adminonly" or "users", and the flags and
            // cache duration are sent as strings from ToString while the script code goes in the
            // body.
            return REQ.New("cce", "create").WithParameter("mode", restrictToAdmin ? "adminonly" : "users")
                      .WithParameter("cacheDuration", cacheDuration          .ToString())
                      .WithParameter("endpointName", endpointName)
                      .WithParameter("useSimpleInterface", useSimpleInterface.ToString())
                      .WithParameter("allowUnauthenticatedAccess", allowUnauthenticatedAccess.ToString())
                      .WithParameter("runSyncWithRequest", runSyncWithRequest.ToString())
                      .WithStringBody(code)
                      .PostAsync<CodeEndpointCreateResult>();
        }

        /// <summary>
        /// Posts code to cce/create/geterrors together with the simple-interface flag and returns
        /// the list of compile errors.
        /// </summary>
        public static Task<ReadOnlyArray<CompileError>> GetErrors(string code, bool useSimpleInterface) {return REQ.New("cce", "create", "geterrors").WithStringBody(code).WithParameter("useSimpleInterface", useSimpleInterface.ToString()).PostAsync<ReadOnlyArray<CompileError>>(); }
    } 
}
