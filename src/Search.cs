/*
 * Client calls for the search service. Settings, forced replacements, facet settings, pinned
 * results and saved facets are simple REQ.New round-trips, while SearchAsync and GetAsync run the
 * actual query. Both query methods return an empty result without contacting the server when the
 * request is marked as having no results. Otherwise they repeat the post while the body comes back
 * empty and deserialize the JSON text into a SearchResult. SearchAsync takes explicit skip and
 * limit and schedules a debounced search signal through a static timer handle. GetAsync converts a
 * page number to an offset, may send the cached-query header from GetSearchHeaders, and logs
 * failures before rethrowing.
 */
using Mosaik.Helpers;
using Mosaik.Schema;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using H5;
using static H5.Core.dom;
using Newtonsoft.Json;
using Tesserae;
using UID;

namespace Mosaik.API
{
    public static class Search
    {
        /// <summary>
        /// The reply is read as raw text, so surrounding quotes are trimmed before a
        /// case-insensitive compare. A body of "true" with or without quotes gives true; anything
        /// else gives false.
        /// </summary>
        public static async Task<bool> HasTimeline()
        {
            string resp = await REQ.New("search", "timeline", "any").GetAsync();
            return string.Equals( resp.Trim( '"' ), "true", StringComparison.OrdinalIgnoreCase );
        }

        /// <summary>
        /// Builds extra path segments for searching inside one space, for use as the extraEndpoint
        /// or endpointExtraPath arguments. The UID128 becomes text inside the string array.
        /// </summary>
        public static string[] SpacesSearchEndpoint( UID128 spaceUID ) => new[] {"spaces", spaceUID};

        #region Advanced Settings

        public static Task<SettingsHolder> GetSearchParameters()
        {
            return REQ.New( "search", "settings" )
                .GetAsync<SettingsHolder>();
        }

        public static Task SetSearchParameters( SettingsHolder settings )
        {
            return REQ.New( "search", "settings" )
                .WithBody( settings )
                .PostAsync();
        }
        #endregion

        #region Replacements

        public static Task<ForcedSearchReplacement[]> GetSearchReplacements()
        {
            return REQ.New( "search", "settings", "replacements" )
                .GetAsync<ForcedSearchReplacement[]>();
        }

        /// <summary>
        /// Reports that a result was opened from a given search, sending both UIDs as path
        /// segments.
        /// </summary>
        public static Task RecordView( UID128 uid, UID128 searchQueryUID )
        {
            return REQ.New("search", "clickedthrough", uid, searchQueryUID)
                .PostAsync();
        }

        public static Task AddSearchReplacement( ForcedSearchReplacement forcedSearchReplacement )
        {
            return REQ.New( "search", "settings", "replacements" )
                .WithBody( forcedSearchReplacement )
                .PutAsync();
        }

        /// <summary>
        /// Deletes by the replacement's UID in the path, so that UID must be set on the argument.
        /// </summary>
        public static Task DeleteReplacement( ForcedSearchReplacement forcedSearchReplacement )
        {
            return REQ.New( "search", "settings", "replacements", forcedSearchReplacement.UID )
                .DeleteAsync();
        }
        #endregion

        #region Facets
        public static Task<FacetsSettings> GetOnlyFacetSettings()
        {
            return REQ.New( "search", "facets", "settings" )
                .GetAsync<FacetsSettings>();
        }

        public static Task SetFacetSettings( FacetsSettings settings )
        {
            return REQ.New( "search", "facets", "settings" )
                .WithBody( settings )
                .PutAsync();
        }

        public static Task<ReadOnlyArray<string>> GetNodeTypesEnabledForInferencingForFacets()
        {
            return REQ.New( "search", "facets", "settings", "inferencing" )
                .GetAsync<ReadOnlyArray<string>>();
        }

        /// <summary>
        /// Enabling and disabling share one path and differ only by PUT versus DELETE. The node
        /// type name becomes the last path segment.
        /// </summary>
        public static Task EnableInferencingForFacetsForNodeType( string nodeType )
        {
            return REQ.New( "search", "facets", "settings", "inferencing", "nodes", nodeType )
                .PutAsync();
        }

        public static Task DisableInferencingForFacetsForNodeType( string nodeType )
        {
            return REQ.New( "search", "facets", "settings", "inferencing", "nodes", nodeType )
                .DeleteAsync();
        }

        #endregion

        public static Task<SearchQuery> ParseAsync( SearchRequest request )
        {
            return REQ.New("search", "parse")
                .WithBody(request)
                .PostAsync<SearchQuery>();
        }

        /// <summary>
        /// Returns only the UIDs of matching results within the skip/limit window. A request marked
        /// as no-results yields an empty array with no request made.
        /// </summary>
        public static async Task<ReadOnlyArray<UID128>> SearchAndReturnUIDsAsync(
            SearchRequest request,
            int skip = 0,
            int limit = 50,
            CancellationToken cancellationToken = default )
        {
            if (request.IsMarkedAsNoResults)
                return new ReadOnlyArray<UID128>(Array.Empty<UID128>());

            var result = await REQ.New( "search", "uids" )
                .WithBody( request )
                .Skip( skip ).Limit( limit )
                .WithCancellationToken( cancellationToken )
                .WithObjectLiteralResponse()
                .PostAsync<dynamic>();
            // The reply is read as an untyped object literal, so ResultUIDs is fetched by key and
            // converted without checking.
            return ((object)result["ResultUIDs"]).As<ReadOnlyArray<UID128>>();
        }

        public static Task ForgetSearchQuery( UID128 uid )
            => REQ.New( "search", "forget", "searchquery", uid ).DeleteAsync();

        /// <summary>
        /// skip and limit are raw offsets. extraEndpoint, when given, is appended after "search",
        /// for example with the segments from SpacesSearchEndpoint.
        /// </summary>
        public static async Task<SearchResult> SearchAsync(
            SearchRequest request,
            int skip = 0,
            int limit = 50,
            CancellationToken cancellationToken = default,
            string[] extraEndpoint = null )
        {
            if (request.IsMarkedAsNoResults)
                return new SearchResult
                {
                    Request = request, Count = "0",
                    Results = new ReadOnlyArray<SearchHit>( Array.Empty<SearchHit>() )
                };

            string resultsJson = null;

            // An empty body is treated as a reply to retry. The counter is compared before it is
            // decremented, so the values 10 down to 0 pass and the throw comes on the twelfth pass
            // through the loop.
            var retries = 10;
            while( string.IsNullOrEmpty( resultsJson ) )
            {
                // A fresh request is built on each pass, with path, body, paging and token
                // attached again.
                var req = REQ.New( "search" );

                if( extraEndpoint != null )
                    req.AppendPath( extraEndpoint );

                resultsJson = await req
                    .WithBody( request )
                    .Skip( skip ).Limit( limit )
                    .WithCancellationToken( cancellationToken )
                    .PostAsync();

                if( retries-- < 0)
                    throw new Exception("Search returned empty response");
            }


            // Only a request with non-empty query text counts as a search for the user signal;
            // requests without query text are not logged.
            if( !string.IsNullOrEmpty( request.Query?.Value ) )
                DebounceLogSearch();

            return JsonConvert.DeserializeObject<SearchResult>( resultsJson );
        }

        /// <summary>
        /// Handle of the pending signal timer. It is shared by all searches so that each new search
        /// can cancel the previous timer.
        /// </summary>
        private static double _logSearchTimeout;

        /// <summary>
        /// Each call clears the pending timer and starts a new 3000 ms one. Searches at 0 s, 1 s
        /// and 2 s therefore log a single signal, at 5 s.
        /// </summary>
        private static void DebounceLogSearch()
        {
            window.clearTimeout( _logSearchTimeout );

            _logSearchTimeout = window.setTimeout(
                _ => Aggregated.UserSignals.LogUserSignal( Signals.Search ),
                3000 );
        }

        /// <summary>
        /// Both autocomplete overloads skip the progress bar; the second also sends a nodeType
        /// parameter with the query.
        /// </summary>
        public static Task<List<AutocompleteSuggestion>> Autocomplete( string query )
            => REQ.New( "search", "autocomplete" )
                .WithParameter( "query", query )
                .WithoutProgressBar()
                .GetAsync<List<AutocompleteSuggestion>>();

        public static Task<List<AutocompleteSuggestion>> Autocomplete( string query, string nodeType )
            => REQ.New( "search", "autocomplete" )
                .WithParameter( "nodeType", nodeType )
                .WithParameter( "query", query)
                .WithoutProgressBar()
                .GetAsync<List<AutocompleteSuggestion>>();

        /// <summary>
        /// Returns an empty dictionary when no cached query UID is given. Otherwise it returns one
        /// entry holding the UID under query-cache, so the header is sent only in that case.
        /// </summary>
        public static Dictionary<string, string> GetSearchHeaders( UID128 cachedQuery )
        {
            var headers = new Dictionary<string, string>();

            if( cachedQuery != null )
                headers["query-cache"] = cachedQuery;

            return headers;
        }

        /// <summary>
        /// pageNumber is 1-based and converted to an offset: page 3 with pageSize 20 skips 40 and
        /// takes 20.
        /// </summary>
        public static async Task<SearchResult> GetAsync(
            SearchRequest request,
            int pageNumber,
            int pageSize,
            UID128 cachedUID = null,
            string[] endpointExtraPath = null,
            CancellationToken cancellationToken = default )
        {
            if (request.IsMarkedAsNoResults)
                return new SearchResult
                {
                    Request = request, Count = "0",
                    Results = new ReadOnlyArray<SearchHit>( Array.Empty<SearchHit>() )
                };

            // Captured before the request so the error log can name the query text; a missing
            // query logs as an empty string.
            var currentSearch = request.Query?.Value ?? "";

            SearchResult results;

            try
            {
                string resultsJson = null;

                var retries = 10;
                // Same retry rule as SearchAsync: the twelfth pass throws.
                while( string.IsNullOrEmpty( resultsJson ) )
                {
                    resultsJson = await REQ.New( "search" )
                        .AppendPath( endpointExtraPath )
                        .WithBody( request )
                        .WithCancellationToken(cancellationToken)
                        .WithHeaders( GetSearchHeaders( cachedUID ) )
                        .Skip( (pageNumber - 1) * pageSize ).Limit( pageSize )
                        .PostAsync();

                    if( retries-- < 0 )
                        throw new Exception( "Search returned empty response" );
                }

                results = JsonConvert.DeserializeObject<SearchResult>( resultsJson );
            }
            catch( OperationCanceledException )
            {
                throw;
            }
            catch( Exception E )
            {
                console.log( "Error searching for " + currentSearch );
                console.log( E );
                throw;
            }

            return results;
        }

        /// <summary>
        /// Pins target to a search term through query parameters. DeletePinnedResult removes one
        /// pin by its own UID.
        /// </summary>
        public static Task PinResult( string searchTerm, UID128 target )
            => REQ.New( "search", "pin-result" )
                .WithParameter( "searchTerm", searchTerm )
                .WithParameter( "target", target )
                .PutAsync();

        public static Task DeletePinnedResult( UID128 uid ) => REQ.New( "search", "pin-result" )
            .WithParameter( "uid", uid )
            .DeleteAsync();

        /// <summary>
        /// Reads the pins through a query starting from "_PinnedResult", taking up to 100000 of
        /// them.
        /// </summary>
        public static Task<Results> GetPinnedResults()
            => Query.StartAt( "_PinnedResult" ).Take( 100000 ).GetAsync( false );

        public static Task<ReadOnlyArray<SavedFacet>> ListSavedFacets()
            => REQ.New( "search", "saved-facet" ).GetAsync<ReadOnlyArray<SavedFacet>>();

        /// <summary>
        /// The facet definition is sent as the raw JSON string body, not re-serialized, under the
        /// given name.
        /// </summary>
        public static Task SaveFacet( string name, string json )
            => REQ.New( "search", "saved-facet" )
                .WithParameter( "name", name )
                .WithStringBody( json )
                .PutAsync();

        public static Task DeleteSavedFacet( UID128 uid )
            => REQ.New( "search", "saved-facet" )
                .WithParameter( "uid", uid )
                .DeleteAsync();
    }
}
