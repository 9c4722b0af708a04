// Request and result types of the audit log calls (Audit.cs).
namespace Mosaik.Schema
{
    public class AuditActivity
    {
    }

    public enum AuditType
    {
    }

    public enum AuditLogRetention
    {
    }

    public class AuditLogRetentionResponse
    {
    }

    public class TimeFacetRequest
    {
    }

    public class TimeFacetResult
    {
    }

    public class AuditActivityRequest
    {
        public UID128[] UserUIDs { get; set; }
        public UID128[] TargetUIDs { get; set; }
        public AuditType[] Types { get; set; }
        public DateTimeOffset? From { get; set; }
        public DateTimeOffset? To { get; set; }
    }
}
