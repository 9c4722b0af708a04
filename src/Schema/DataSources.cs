// Mosaik.Schema: scheduled tasks, data connectors, local folders and RSS feeds.
namespace Mosaik.Schema
{
    public enum ScheduledTaskType
    {
        None
    }

    public class ScheduledTaskRunningProgress
    {
    }

    public class FolderInfo
    {
    }

    public class ExternalConnectorInfo
    {
        public string Name { get; set; }
    }

    public class UserDataConnectorTask
    {
    }

    public enum SyncFrequency
    {
    }

    public class SyncFrequencyBody
    {
    }

    public class RssFeedConfig
    {
        public string Url { get; set; }
        public string DisplayName { get; set; }
        public string Icon { get; set; }
        public SyncFrequency? SyncFrequency { get; set; }
    }

    public class DisconnectUserBody
    {
        public bool RemoveUser { get; set; }
    }
}
