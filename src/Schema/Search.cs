// Mosaik.Schema: search requests, results, facets, signals and synonyms.
namespace Mosaik.Schema
{
    public class SearchRequest : PlainObject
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

    public class SearchQuery : PlainObject
    {
        public string Value { get; set; }
    }

    public class SearchResult : PlainObject
    {
        public SearchRequest Request { get; set; }
        public string Count { get; set; }
        public ReadOnlyArray<SearchHit> Results { get; set; }
    }

    public class SearchHit : PlainObject
    {
    }

    public class ForcedSearchReplacement : PlainObject
    {
        public UID128 UID { get; set; }
    }

    public class FacetsSettings : PlainObject
    {
    }

    public class SavedFacet : PlainObject
    {
    }

    public class AutocompleteSuggestion : PlainObject
    {
    }

    public enum Signals
    {
        OpenedResult,
        Search
    }

    public class QueryStats : PlainObject
    {
    }

    public class SynonymsSettingsSerializable : PlainObject
    {
    }

    public class SynonymsResponse : PlainObject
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
