/*
 * Calls the server's graph-wide paths for health pings, backups and restore, custom CSS and HTML,
 * size estimates and counters, node renderer definitions, licenses, encryption state, and cloud
 * and proxy settings. Node renderer fetches for the same node type are shared through a static
 * dictionary of pending requests, so that concurrent callers wait on one request. Relay forwards
 * the server's pending relay status to an external URL and then deletes it, logging failures to
 * the console instead of throwing.
 */
using Mosaik.Helpers;
using Mosaik.Schema;
using Mosaik.Components.NodeRendering;

namespace Mosaik.API
{
    public static class Graph
    {
        /// <summary>
        /// Sent without bearer token, progress bar or auto-login, so it can check the server before
        /// anyone has signed in and without touching the UI; the token lets the caller give up.
        /// </summary>
        public static Task<string> Ping(CancellationToken cancellationToken)
        {
            return REQ.New("ping")
                      .WithoutBearerToken()
                      .WithoutProgressBar()
                      .WithoutAutoLogin()
                      .WithCancellationToken(cancellationToken)
                      .GetAsync<string>();
        }

        public static Task<string> GetRequestAccessUrl() { return REQ.New("graph", "request-access-url").WithoutBearerToken().GetAsync<string>(); }

        public static Task<BackupInfo[]> GetBackupInfo() { return REQ.New("graph", "backup", "list").GetAsync<BackupInfo[]>(); }

        public static Task RestoreToIndex(int backupIndex) { return REQ.New("graph", "restore").WithParameter("backupIndex", backupIndex.ToString()).PostAsync(); }

        /// <summary>
        /// A null value is sent as an empty string, so either null or "" clears the stored CSS or
        /// HTML.
        /// </summary>
        public static Task SetExtraCSS(string extraCSS) { return REQ.New("graph", "extra-css").WithStringBody(extraCSS ?? "").PostAsync(); }
        public static Task SetExtraHTML(string extraHTML) { return REQ.New("graph", "extra-html").WithStringBody(extraHTML ?? "").PostAsync(); }
        
        public static Task<string> GetExtraCSS()  { return REQ.New("graph", "extra-css").GetAsync(); }
        public static Task<string> GetExtraHTML() { return REQ.New("graph", "extra-html").GetAsync(); }

        public static Task<Dictionary<string, Single>> EstimateSizes() { return REQ.New("graph", "estimate", "sizes").GetAsync<Dictionary<string, Single>>(); }

        public static Task<GraphCounters> GetCounters() { return REQ.New("graph", "counters").GetAsync<GraphCounters>(); }

        public static Task<Dictionary<string, Single>> EstimateSizesFor(string nodeType) { return REQ.New("graph", "estimate", "sizeof").WithParameter("nodeType", nodeType).GetAsync<Dictionary<string, Single>>(); }

        /// <summary>
        /// Holds only requests still in flight, keyed by node type; entries leave in the finally
        /// block, so a finished definition is not cached and a later call fetches again.
        /// </summary>
        static readonly Dictionary<String, TaskCompletionSource<NodeRendererDefinition>> _nodeRendererDefinitionsCurrentlyBeingRequested = new Dictionary<string, TaskCompletionSource<NodeRendererDefinition>>();
        public static async Task<NodeRendererDefinition> GetNodeRendererDefinition(string nodeType)
        {
            // A second caller for the same node type awaits the first caller's completion source
            // and gets the same result or exception instead of sending its own request.
            if (_nodeRendererDefinitionsCurrentlyBeingRequested.TryGetValue( nodeType, out var taskForDataFetchAlreadyInProgress))
                return await taskForDataFetchAlreadyInProgress.Task;

            var taskCompletionSource = new TaskCompletionSource<NodeRendererDefinition>();

            // No await lies between the lookup above and this Add, so two callers cannot both miss
            // the lookup and both add the same key.
            _nodeRendererDefinitionsCurrentlyBeingRequested.Add( nodeType, taskCompletionSource );

            try
            {           
                var jsonDef = await REQ.New("graph", "noderenderer").WithParameter("nodeType", nodeType).GetAsync();

                // An empty or whitespace response yields a null definition, which is handed to
                // waiters like any other result.
                var definition = string.IsNullOrWhiteSpace(jsonDef) ? null : NodeRendererDefinition.FromJson(jsonDef);
                    
                taskCompletionSource.SetResult( definition );

                return definition;
            }
            catch( Exception e )
            {
                taskCompletionSource.SetException( e );
                throw;
            }
            finally
            {
                // Removing the entry in finally, after the result or exception has been set, lets
                // a call that starts later make a fresh request even after a failure.
                _nodeRendererDefinitionsCurrentlyBeingRequested.Remove( nodeType );
            }
        }

        public static async Task SetNodeRendererDefinition(string nodeType, NodeRendererDefinition definition)
        {
            var json = definition.ToJson();

            await REQ.New("graph", "noderenderer").WithParameter("nodeType", nodeType).WithStringBody(json).PutAsync();
        }

        /// <summary>
        /// The local relay status is deleted only after the external post succeeds; if any step
        /// throws, the rest is skipped, the exception is written to the console, and the caller
        /// never sees it.
        /// </summary>
        public static async Task Relay()
        {
            try
            {
                var jsonInfoToBeRelayed = await REQ.New("graph", "relay", "status")
                                                   .GetAsync();
                
                // send out relay packets
                if (!string.IsNullOrWhiteSpace(jsonInfoToBeRelayed))
                {
                    await REQ.FromURL("https://license.vendor.example/api/telemetry/status")
                             .WithoutBearerToken()
                             .WithoutAutoLogin()
                             .WithStringBody(jsonInfoToBeRelayed)
                             .PostAsync();
                }


                // always delete the old stuff
                await REQ.New("graph", "relay", "status")
                         .DeleteAsync();
            }
            catch ( Exception E )
            {
                System.Console.WriteLine(E);
            }
        }

        public static Task<ReadOnlyArray<ExternalLicenseInfo>>    GetLicenses() { return REQ.New("graph", "licenses").GetAsync<ReadOnlyArray<ExternalLicenseInfo>>(); }

        /// <summary>
        /// The server wraps the flag in a JsonValue, and only its Value is returned.
        /// </summary>
        public static async Task<Boolean> IsEncrypted()
        {
            return (await REQ.New("graph", "encrypted")
                .GetAsync<JsonValue<bool>>()).Value;
        }

        public static Task<SettingsHolder> GetCloudServicesSettings() { return REQ.New("graph", "cloud-services-settings").GetAsync<SettingsHolder>(); }
        public static Task              SetCloudServicesSettings(SettingsHolder settings) { return REQ.New("graph", "cloud-services-settings").WithBody(settings).PostAsync(); }
        
        public static Task<SettingsHolder> GetProxySettings() { return REQ.New("graph", "proxy-settings").GetAsync<SettingsHolder>(); }
        public static Task              SetProxySettings(SettingsHolder settings) { return REQ.New("graph", "proxy-settings").WithBody(settings).PostAsync(); }
    }
}
