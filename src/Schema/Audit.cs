// Request and result types of the audit log calls (Audit.cs).
namespace Mosaik.Schema
{
    /// <summary>
    /// Declares no members of its own, so every field of its JSON is held in the Fields dictionary
    /// inherited from PlainObject and sent back as it came.
    /// </summary>
    public class AuditActivity : PlainObject
    {
    }

    /// <summary>
    /// Declares no named members, so any value of it prints as its number.
    /// </summary>
    public enum AuditType
    {
    }

    public enum AuditLogRetention
    {
    }

    public class AuditLogRetentionResponse : PlainObject
    {
    }

    public class TimeFacetRequest : PlainObject
    {
    }

    public class TimeFacetResult : PlainObject
    {
    }

    public class AuditActivityRequest : PlainObject
    {
        public UID128[] UserUIDs { get; set; }
        public UID128[] TargetUIDs { get; set; }
        public AuditType[] Types { get; set; }
        /// <summary>
        /// From and To are nullable, so either end of the time range can be left unset.
        /// </summary>
        public DateTimeOffset? From { get; set; }
        public DateTimeOffset? To { get; set; }
    }
}
