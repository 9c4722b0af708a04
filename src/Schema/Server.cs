// Mosaik.Schema: server administration: backups, counters, licenses, first-run status and code endpoints.
namespace Mosaik.Schema
{
    public class BackupInfo
    {
    }

    public class GraphCounters
    {
    }

    public class ExternalLicenseInfo
    {
    }

    public class LicenseData
    {
    }

    public class LicenseInfo
    {
    }

    public class OOBEStatus
    {
    }

    public class CodeEndpoint
    {
    }

    public class CodeEndpointCreateResult
    {
    }

    public class CompileError
    {
    }

    public class EndpointsResponse
    {
    }
}
