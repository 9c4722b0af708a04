// Mosaik.Schema: search requests, results, facets, signals and synonyms.
namespace Mosaik.Schema
{
    public class SearchRequest
    {
        public SearchQuery Query { get; set; }
        public bool IsMarkedAsNoResults { get; set; }

        /// <summary>
        /// The request as a URI query string, e.g. "query=hello%20world".
        /// </summary>
        public string ToURIQuery()
        {
            return "query=" + Uri.EscapeDataString(Query?.Value ?? "");
        }
    }

    public class SearchQuery
    {
        public string Value { get; set; }
    }

    public class SearchResult
    {
        public SearchRequest Request { get; set; }
        public string Count { get; set; }
        public ReadOnlyArray<SearchHit> Results { get; set; }
    }

    public class SearchHit
    {
    }

    public class ForcedSearchReplacement
    {
        public UID128 UID { get; set; }
    }

    public class FacetsSettings
    {
    }

    public class SavedFacet
    {
    }

    public class AutocompleteSuggestion
    {
    }

    public enum Signals
    {
        OpenedResult,
        Search
    }

    public class QueryStats
    {
    }

    public class SynonymsSettingsSerializable
    {
    }

    public class SynonymsResponse
    {
        public int TotalCount { get; set; }

        /// <summary>
        /// One row per word: the word at index 0, its synonyms at index 1.
        /// </summary>
        public string[][] Results { get; set; }
    }

    public class SynonymsPage
    {
        public int TotalCount { get; set; }
        public (string word, string synonyms)[] Results { get; set; }
    }
}
