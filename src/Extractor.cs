/*
 * Reads extraction progress from the server's extractor paths: the overall status, which can be
 * cancelled, the desktop extractor's status, and the status for a single source.
 */
using Mosaik.Core.Shared;
using Mosaik.Helpers;

namespace Mosaik.API
{
    public static class Extractor
    {
        public static Task<ExtractionStatus>        GetStatus(CancellationToken                   cancelationToken) { return REQ.New("extractor", "status").WithCancellationToken(cancelationToken).GetAsync<ExtractionStatus>(); }
        public static Task<DesktopExtractorStatus>  GetDesktopExtractorStatus() { return REQ.New("extractor", "desktop-status").GetAsync<DesktopExtractorStatus>(); }

        /// <summary>
        /// The source is sent as a parameter on a POST, unlike the two status reads above, which
        /// use GET.
        /// </summary>
        public static Task<SourceFileExtractionStatus> GetSourceStatus(string source) { return REQ.New("extractor", "status", "source").WithParameter("source", source).PostAsync<SourceFileExtractionStatus>(); }
    }
}
