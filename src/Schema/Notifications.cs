// Mosaik.Schema: notifications, suggestions and the message types sent over the web socket.
namespace Mosaik.Schema
{
    public class Notification : PlainObject
    {
        public string Title { get; set; }
        public string HtmlContent { get; set; }
        public string JsonContent { get; set; }
        public NotificationAccess Access { get; set; }
        public DateTimeOffset? ExpiresAtUtc { get; set; }
        public HashSet<UID128> UsersToRestrictTo { get; set; }
        public HashSet<UID128> GroupsToRestrictTo { get; set; }
    }

    public enum NotificationAccess
    {
    }

    public class NotificationList : PlainObject
    {
    }

    public class SuggestionData : PlainObject
    {
    }

    /// <summary>
    /// The type named in the first field of a socket message ("type|scope|data").
    /// </summary>
    public enum SocketMsgType
    {
        Notification
    }
}
