/*
 * Wraps the search service's autocomplete and synonym endpoints as static calls that each build a
 * REQ request and return its task. Lookups and edits address a token by language code and word.
 * The listing call turns a page number into skip and limit values and reshapes each returned pair
 * into a named tuple. No state is kept between calls.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mosaik.Helpers;
using Mosaik.Schema;


namespace Mosaik.API
{
    public static class Synonyms
    {
        /// <summary>
        /// Retrieves a list of autocomplete suggestions for a given query
        /// </summary>
        public static Task<List<AutocompleteSuggestion>> SearchAutocomplete(string query)
        {
            // The query goes into the path, not a parameter, and this request is built without the
            // progress bar, unlike the synonym calls below.
            return
                REQ
                    .New("search", "autocomplete", "tokens", query)
                    .WithoutProgressBar()
                    .GetAsync<List<AutocompleteSuggestion>>();
        }

        public static Task<SynonymsSettingsSerializable> SearchSynonyms(
            Language language,
            string word,
            float tolerance)
        {
            // The tolerance is formatted with two decimals, so 0.756 is sent as "0.76" and 1 as
            // "1.00".
            return
                REQ
                    .New("search", "synonyms", "for")
                    .WithParameter("lang", Languages.EnumToCode(language))
                    .WithParameter("token", word)
                    .WithParameter("tolerance", tolerance.ToString("0.00"))
                    .GetAsync<SynonymsSettingsSerializable>();
        }

        /// <summary>
        /// Changes the synonym list of the given token. The list is replaced when the word
        /// is the same as the word to link.
        /// </summary>
        /// <param name="language">The language.</param>
        /// <param name="word">The word being updated.</param>
        /// <param name="wordToLink">The token whose synonyms are changed.</param>
        /// <param name="ss">The serialized synonyms.</param>
        public static Task PutSynonyms(
            Language language,
            string word,
            string wordToLink,
            SynonymsSettingsSerializable ss)
        {
            // The token sent is wordToLink, not word. Replace is "true" only when both strings are
            // equal: word "car" and wordToLink "car" gives true, while "car" and "auto" gives
            // false.
            return
                REQ
                    .New("search", "synonyms", "for")
                    .WithParameter("lang", Languages.EnumToCode(language))
                    .WithParameter("token", wordToLink)
                    .WithParameter("replace", word == wordToLink ? "true" : "false")
                    .WithBody(ss)
                    .PutAsync();
        }

        public static async Task<SynonymsPage> FetchSynonyms(
            string existingSearchTerm, int pageNumber, int pageSize, Language language)
        {
            // The page number is treated as 1-based: page 3 with size 20 gives skip 40 and limit
            // 20.
            var request =
                REQ
                    .New("search", "synonyms", "list", "for")
                    .WithParameter("lang", Languages.EnumToCode(language))
                    .WithParameter("includeSynonyms", "1")
                    .Skip((pageNumber - 1) * pageSize)
                    .Limit(pageSize);

            // A null, empty or whitespace-only term adds no query parameter, so the whole list is
            // paged.
            if (string.IsNullOrWhiteSpace(existingSearchTerm) == false)
            {
                // The builder's return value is not used; the parameter is added on request
                // itself, which is sent below.
                request.WithParameter("query", existingSearchTerm);
            }

            var response = await request.GetAsync<SynonymsResponse>();

            // Each result is an array whose element 0 becomes word and element 1 becomes synonyms;
            // any further elements are dropped.
            return new SynonymsPage
            {
                TotalCount = response.TotalCount,
                Results = response.Results
                    .Select(tupleArray => (word: tupleArray[0], synonyms: tupleArray[1]))
                    .ToArray()
            };
        }
    }
}
