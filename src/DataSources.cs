/*
 * Drives data-source tasks on the server through REQ: running, disconnecting or resetting a task,
 * reading, validating and saving settings, creating tasks, managing RSS feeds and listing a task's
 * commands and filters. NewTask and SimpleConnect expect the server to answer with a UID string
 * and throw when it is not a valid UID. SimpleConnect and SimpleDisconnect share
 * _lastSimpleTriggered, which keeps the same simple type from being connected twice in a row.
 */
using Mosaik.Helpers;
using Mosaik.Schema;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tesserae;

namespace Mosaik.API
{
    public static class DataSources
    {
        /// <summary>
        /// cancelCurrentRun.ToString() is always "True" or "False", so the parameter is never empty
        /// and is sent even for the default false.
        /// </summary>
        public static Task RunImmediately(UID.UID128 taskUID, bool cancelCurrentRun = false) =>
            REQ.New("datasources", "run", taskUID)
            .WithParameterIfNotEmpty("cancelCurrentRun", cancelCurrentRun.ToString())
            .PutAsync();
        public static Task DisconnectUser(UID.UID128 taskUID) =>
            REQ.New("datasources", "disconnect", taskUID).PostAsync();
        /// <summary>
        /// Same endpoint as DisconnectUser, which sends no body; here the body sets RemoveUser to
        /// false.
        /// </summary>
        public static Task ResetUser(UID.UID128 taskUID) =>
            REQ.New("datasources", "disconnect", taskUID).WithBody(new DisconnectUserBody{ RemoveUser = false }).PostAsync();
        public static Task<SettingsHolder> GetDefaultOptions(ScheduledTaskType type) => REQ
            .New("datasources", "new", "settings")
            .WithParameter("type", type.ToString())
            .GetAsync<SettingsHolder>();
        public static Task UpdateSettings(UID.UID128 taskUID, SettingsHolder settings) => REQ
            .New("datasources", "settings")
            .WithParameter("taskUID", taskUID.ToString())
            .WithBody(settings)
            .PostAsync();
        /// <summary>
        /// Settings marked IsReadOnly are left out of the body; the server's reply is returned as a
        /// string.
        /// </summary>
        public static Task<string> ValidateSettings(ScheduledTaskType type, IEnumerable<Setting> settings) => REQ
            .New("datasources", "validate-settings")
            .WithParameter("type", type.ToString())
            .WithBody(settings.Where(s => !s.IsReadOnly).ToArray())
            .PostAsync();
        public static Task SetSyncFrequency(UID.UID128 taskUID, SyncFrequencyBody frequency) => REQ
            .New("datasources", taskUID, "sync-frequency")
            .WithBody(frequency)
            .PostAsync();
        public static async Task<UID.UID128> NewTask(ScheduledTaskType type, IEnumerable<Setting> settings)
        {
            var response = await REQ
                .New("datasources", "new")
                .WithParameter("type", type.ToString())
                .WithBody(settings.Where(s => !s.IsReadOnly).ToArray())
                .PutAsync();

            // The response is the raw body text; any value that is not a valid UID ends in the
            // exception below.
            if (UID.UID128.IsValid(response))
            {
                return new UID.UID128(response);
            }
            else
            {
                throw new Exception("Failed to add task, probably hit a limit");
            }
        }

        /// <summary>
        /// Holds the simple type last sent by SimpleConnect, or None; SimpleDisconnect and a failed
        /// connect set it back to None.
        /// </summary>
        static ScheduledTaskType _lastSimpleTriggered;
        public static Task SimpleDisconnect(ScheduledTaskType type)
        {
            // Cleared for any type, not just the one disconnected, so the next SimpleConnect of
            // any type sends its request.
            _lastSimpleTriggered = ScheduledTaskType.None;

            return REQ
                .New("datasources", "simple")
                .WithParameter("type", type.ToString())
                .DeleteAsync();
        }
        public static async Task<UID.UID128> SimpleConnect(ScheduledTaskType type)
        {
            // Callers get UID128.Empty, not an exception, when the call is skipped: after
            // SimpleConnect(X) succeeds, a second SimpleConnect(X) returns Empty until
            // SimpleDisconnect or a connect of another type changes the field.
            if (_lastSimpleTriggered == type) return UID.UID128.Empty;

            // The type is recorded before the request, so a repeat while it runs sends nothing; a
            // failed request forgets it again, so the user can retry.
            _lastSimpleTriggered = type;

            var response = await REQ
                .New("datasources", "simple")
                .WithParameter("type", type.ToString())
                .PutAsync()
                .ContinueWith(t => { if (!t.IsCompletedSuccessfully) _lastSimpleTriggered = ScheduledTaskType.None; return t; }).Unwrap();

            // Only a failed request clears _lastSimpleTriggered, so a successful request whose
            // body is not a valid UID leaves the type recorded when the exception below is thrown.
            if (UID.UID128.IsValid(response))
            {
                return new UID.UID128(response);
            }
            else
            {
                throw new Exception("Failed to add task, probably hit a limit");
            }
        }
        public static Task RefreshPSTSources() => REQ
            .New("datasources", "refresh-pst")
            .PostAsync();
        /// <summary>
        /// Each flag goes as a "True" or "False" string parameter, and the bool is unwrapped from
        /// the JsonValue the server returns.
        /// </summary>
        public static async Task<bool> CanConnectMore(bool isFolderTask, bool isRssTask, bool isPstTask)
            => (await REQ
            .New("datasources", "can-connect-more")
            .WithParameter("isFolderTask", isFolderTask.ToString())
            .WithParameter("isRssTask", isRssTask.ToString())
            .WithParameter("isPstTask", isPstTask.ToString())
            .GetAsync<JsonValue<bool>>()).Value;
        public static Task<ReadOnlyArray<UID.UID128>> ListCommands(UID.UID128 taskUID) => REQ
            .New("datasources", taskUID, "commands")
            .GetAsync<ReadOnlyArray<UID.UID128>>();
        public static Task<ReadOnlyArray<UID.UID128>> ListFilters(UID.UID128 taskUID) => REQ
            .New("datasources", taskUID, "filters")
            .GetAsync<ReadOnlyArray<UID.UID128>>();
        public static Task<UserDataConnectorTask> AddRssFeed(string url, string name = null, string icon = null, SyncFrequency? syncFrequency = null) => REQ
            .New("datasources", "rss-add")
            .WithBody(new RssFeedConfig
            {
                Url = url,
                DisplayName = name,
                Icon = icon,
                SyncFrequency = syncFrequency
            })
            .PostAsync<UserDataConnectorTask>();
        public static Task<RssFeedConfig> GetRssFeed(UID.UID128 taskUID) => REQ
            .New("datasources", "rss-get", taskUID)
            .GetAsync<RssFeedConfig>();
        /// <summary>
        /// The body carries no Url, only the display name, icon and sync frequency, each null when
        /// not given.
        /// </summary>
        public static Task<UserDataConnectorTask> UpdateRssFeed(UID.UID128 taskUID, string name = null, string icon = null, SyncFrequency? syncFrequency = null) => REQ
            .New("datasources", "rss-update", taskUID)
            .WithBody(new RssFeedConfig
            {
                DisplayName = name,
                Icon = icon,
                SyncFrequency = syncFrequency
            })
            .PostAsync<UserDataConnectorTask>();
        public static Task<UID.UID128> GetEmailTask(UID.UID128 nodeUID) => REQ
            .New("datasources", nodeUID, "get-email-task")
            .GetAsync<UID.UID128>();
    }
}
