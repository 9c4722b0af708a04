// Result types of the extractor status calls (Extractor.cs).
namespace Mosaik.Core.Shared
{
    public class ExtractionStatus
    {
    }

    public class DesktopExtractorStatus
    {
    }

    public class SourceFileExtractionStatus
    {
    }
}
