// Result types of the extractor status calls (Extractor.cs).
using Mosaik.Schema;

namespace Mosaik.Core.Shared
{
    public class ExtractionStatus : PlainObject
    {
    }

    public class DesktopExtractorStatus : PlainObject
    {
    }

    public class SourceFileExtractionStatus : PlainObject
    {
    }
}
