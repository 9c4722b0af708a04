// Mosaik.Schema: server administration: backups, counters, licenses, first-run status and code endpoints.
namespace Mosaik.Schema
{
    /// <summary>
    /// Declares no properties; the backup fields are kept in the inherited Fields dictionary and
    /// sent back unchanged.
    /// </summary>
    public class BackupInfo : PlainObject
    {
    }

    public class GraphCounters : PlainObject
    {
    }

    public class ExternalLicenseInfo : PlainObject
    {
    }

    public class LicenseData : PlainObject
    {
    }

    /// <summary>
    /// Empty as well, so license details are read through Fields by their JSON names.
    /// </summary>
    public class LicenseInfo : PlainObject
    {
    }

    public class OOBEStatus : PlainObject
    {
    }

    public class CodeEndpoint : PlainObject
    {
    }

    public class CodeEndpointCreateResult : PlainObject
    {
    }

    /// <summary>
    /// Carries nothing typed; each error's fields stay in the Fields dictionary.
    /// </summary>
    public class CompileError : PlainObject
    {
    }

    public class EndpointsResponse : PlainObject
    {
    }
}
