// Mosaik.Schema: scheduled tasks, data connectors, local folders and RSS feeds.
namespace Mosaik.Schema
{
    public enum ScheduledTaskType
    {
        /// <summary>
        /// None is the only member and has the value 0, so a default ScheduledTaskType is None.
        /// </summary>
        None
    }

    public class ScheduledTaskRunningProgress : PlainObject
    {
    }

    public class FolderInfo : PlainObject
    {
    }

    public class ExternalConnectorInfo : PlainObject
    {
        public string Name { get; set; }
    }

    public class UserDataConnectorTask : PlainObject
    {
    }

    /// <summary>
    /// Declares no named members, so any value read into it prints as its number.
    /// </summary>
    public enum SyncFrequency
    {
    }

    public class SyncFrequencyBody : PlainObject
    {
    }

    public class RssFeedConfig : PlainObject
    {
        public string Url { get; set; }
        public string DisplayName { get; set; }
        public string Icon { get; set; }
        /// <summary>
        /// Nullable, so a feed can omit a sync frequency entirely.
        /// </summary>
        public SyncFrequency? SyncFrequency { get; set; }
    }

    public class DisconnectUserBody : PlainObject
    {
        /// <summary>
        /// Defaults to false when the field is absent.
        /// </summary>
        public bool RemoveUser { get; set; }
    }
}
