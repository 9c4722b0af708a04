/*
 * Wraps the server's scheduling endpoints in static calls. Each method builds a request from path
 * segments and query parameters with REQ.New, sends it with the matching HTTP verb, and returns
 * either the decoded reply or a bare Task. The methods share no state. NewTask returns a UID128,
 * and the per-task calls (GetSettings, UpdateSettings, UpdateName, UpdateSchedule, RunTaskOnce,
 * GetCurrentProgressState and DeleteTask) take such a UID to address an existing task. The
 * local-folder calls form a separate group that lists, adds and removes folders and forces them to
 * sync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using H5;
using Mosaik.Helpers;
using Mosaik.Schema;
using Newtonsoft.Json;
using Tesserae;
using UID;

namespace Mosaik.API
{
    public static class Scheduling
    {
        public static readonly UID128 FileExtractionTask = new UID128("FiLeEXtracTioN11111111");

        /// <summary>
        /// Asks the server for the initial settings of a task type, sending the enum's name as the
        /// type parameter.
        /// </summary>
        public static async Task<SettingsHolder> GetDefaultOptions( ScheduledTaskType type )
        {
            return await REQ.New("scheduling", "new", "settings")
                .WithParameter("type", type.ToString())
                .GetAsync<SettingsHolder>();
        }

        /// <summary>
        /// Matches the shape of the list reply. As an [ObjectLiteral] type it is read as a plain
        /// object, which pairs with WithObjectLiteralResponse in GetExisting.
        /// </summary>
        [ObjectLiteral]
        sealed class SchedulingResponse
        {
            public ReadOnlyArray<ScheduledTask> Tasks { get; set; }
        }

        [ObjectLiteral]
        public sealed class ScheduledTask
        {
            public UID128 UID { get; set; }
            public string TaskType { get; set; }
            public bool IsEnabled { get; set; }
            public string Schedule { get; set; }
            public string Name { get; set; }
        }

        /// <summary>
        /// Unwraps the Tasks array from the list reply, so callers get the tasks without the
        /// wrapper object.
        /// </summary>
        public static async Task<ReadOnlyArray<ScheduledTask>> GetExisting()
        {
            var response = await REQ.New("scheduling", "list")
                .WithObjectLiteralResponse()
                .GetAsync<SchedulingResponse>();

            return response.Tasks;
        }

        public static async Task<SettingsHolder> GetSettings( UID128 taskUID )
        {
            return await REQ.New("scheduling", "settings")
                .WithParameter("taskUID", taskUID.ToString())
                .GetAsync<SettingsHolder>();
        }

        public static async Task<ReadOnlyArray<ExternalConnectorInfo>> GetExternalConnectorsInfo()
        {
            // The server replies with connectors keyed by name.
            var externalConnectorDictionary = await REQ.New("library", "connector", "info")
                .GetAsync<Dictionary<string, ExternalConnectorInfo>>();

            // Each key is copied into its value's Name so the name survives once only the values
            // are returned; for example, a key "X" yields an info whose Name is "X".
            foreach (var (name, externalConnectorInfo) in externalConnectorDictionary) externalConnectorInfo.Name = name;

            return externalConnectorDictionary.Values.ToArray();
        }

        /// <summary>
        /// The server answers with a boolean wrapped in JsonValue, which is unwrapped here. Any
        /// request error propagates from the await.
        /// </summary>
        public static async Task<bool> CanCreateNewTask( ScheduledTaskType type )
        {
            return (await REQ.New("scheduling", "createable")
                .WithParameter("type", type.ToString())
                .GetAsync<JsonValue<bool>>()).Value;
        }

        public static Task<UID128> NewTask(
            ScheduledTaskType type,
            string cron,
            bool enabled,
            string name,
            IEnumerable<Setting> settings )
        {
            // Read-only settings are filtered out before the body is sent, so only values that can
            // change reach the server. The enabled flag is spelled as lowercase text. The returned
            // UID128 is the handle for the per-task calls below.
            return REQ.New("scheduling", "new")
                .WithParameter("type", type.ToString())
                .WithParameter("cron", cron)
                .WithParameter("name", name)
                .WithParameter("enabled", enabled ? "true" : "false")
                .WithBody(settings.Where( s => !s.IsReadOnly ).ToArray())
                .PutAsync<UID128>();
        }

        /// <summary>
        /// Applies the same read-only filter as NewTask, posting the remaining settings against an
        /// existing task.
        /// </summary>
        public static Task UpdateSettings( UID128 taskUID, IEnumerable<Setting> settings )
        {
            return REQ.New("scheduling", "settings")
                .WithParameter("taskUID", taskUID.ToString())
                .WithBody(settings.Where( s => !s.IsReadOnly ).ToArray())
                .PostAsync();
        }

        public static Task UpdateName( UID128 taskUID, string name )
        {
            return REQ.New("scheduling", "update", "name")
                .WithParameter("uid", taskUID)
                .WithParameter("name", name)
                .PostAsync();
        }

        /// <summary>
        /// Replaces the cron text and the enabled flag of an existing task in one post.
        /// </summary>
        public static Task UpdateSchedule( UID128 taskUID, string cron, bool enabled )
        {
            return REQ.New("scheduling", "update", "schedule")
                .WithParameter("uid", taskUID)
                .WithParameter("cron", cron)
                .WithParameter("enabled", enabled.ToString())
                .PostAsync();
        }

        public static Task DeleteTask( UID128 taskUID )
        {
            return REQ.New("scheduling", "task")
                .WithParameter("uid", taskUID)
                .DeleteAsync();
        }

        /// <summary>
        /// Asks the server to run the task now. The run's state can then be read with
        /// GetCurrentProgressState.
        /// </summary>
        public static Task RunTaskOnce( UID128 taskUID )
        {
            return REQ.New("scheduling", "run")
                .WithParameter("uid", taskUID)
                .PostAsync();
        }

        /// <summary>
        /// Puts the task UID in the path rather than in a parameter, and turns off the progress
        /// bar, which suits repeated polling.
        /// </summary>
        public static async Task<ScheduledTaskRunningProgress> GetCurrentProgressState( UID128 taskUID )
        {
            return await REQ.New("scheduling", "running", taskUID)
                .WithoutProgressBar()
                .GetAsync<ScheduledTaskRunningProgress>();
        }

        public static Task<FolderInfo[]> ListLocalFoldersFromPathAsync( string searchPath )
        {
            return REQ.New("scheduling", "local-folders", "list")
                .WithParameter("searchPath", searchPath)
                .GetAsync<FolderInfo[]>();
        }

        public static Task<FolderInfo[]> ListDefaultFoldersAsync()
            => REQ.New("scheduling", "local-folders", "defaults").GetAsync<FolderInfo[]>();

        public static Task<FolderInfo[]> ListConfiguredFoldersAsync()
            => REQ.New("scheduling", "local-folders", "list-configured").GetAsync<FolderInfo[]>();

        /// <summary>
        /// Sends the whole FolderInfo as the body of a DELETE to identify the folder to remove.
        /// </summary>
        public static Task RemoveFolderSync( FolderInfo folderInfo )
        {
            return REQ.New("scheduling", "local-folders")
                .WithBody(folderInfo)
                .DeleteAsync();
        }

        /// <summary>
        /// Posts the folder to register it and returns the FolderInfo the server sends back for it.
        /// </summary>
        public static async Task<FolderInfo> AddFolderSync( FolderInfo folderInfo )
        {
            return await REQ.New("scheduling", "local-folders")
                .WithBody(folderInfo)
                .PostAsync<FolderInfo>();
        }

        /// <summary>
        /// Without a UID the force-sync request carries no parameter; the overload below adds one
        /// to target a single folder.
        /// </summary>
        public static Task ForceFolderSync()
        {
            return REQ.New("scheduling", "local-folders", "force-sync")
                .PostAsync();
        }

        public static Task ForceFolderSync(UID128 folderUID)
        {
            return REQ.New("scheduling", "local-folders", "force-sync")
                .WithParameter("uid", folderUID)
                .PostAsync();
        }
    }
}
