/*
 * Covers the search wrappers: paging, results, UIDs, parsing, autocomplete, timeline, settings,
 * pins, saved facets, requests marked as having no results, and retries on an empty answer. Unlike
 * most classes here, the constructor does not call Use, so each test calls it before reading
 * Received.
 */
using Mosaik.Schema;

namespace Mosaik.API.Tests
{
    [Collection("server")]
    public class SearchTests
    {
        private readonly ServerFixture _fixture;

        public SearchTests(ServerFixture fixture) => _fixture = fixture;

        // An empty query keeps the debounced search signal from reaching other tests.
        private static SearchRequest Req(bool none = false) => new SearchRequest { Query = new SearchQuery { Value = "" }, IsMarkedAsNoResults = none };

        [Fact]
        public async Task Results_uids_parse_autocomplete_and_timeline()
        {
            var hit = UID128.New();
            _fixture.Use(new Dictionary<string, object>
            {
                ["POST search"] = new { Count = "1", Results = new[] { new { } } },
                ["POST search/uids"] = new { ResultUIDs = new[] { hit } },
                ["POST search/parse"] = new { Value = "parsed" },
                ["GET search/autocomplete"] = new[] { new { }, new { } },
                ["GET search/timeline/any"] = "\"True\""
            });
            // skip and limit are sent in the query as given, here 10 and 5.
            var result = await Search.SearchAsync(Req(), 10, 5);
            Assert.Equal("1", result.Count);
            Assert.Single(result.Results);
            Assert.Equal(new[] { hit }, (await Search.SearchAndReturnUIDsAsync(Req(), 0, 3)).ToArray());
            Assert.Equal("parsed", (await Search.ParseAsync(Req())).Value);
            Assert.Equal(2, (await Search.Autocomplete("ab c", "Person")).Count);
            // The reply is the quoted string "True", which HasTimeline reads as true.
            Assert.True(await Search.HasTimeline());
            // With no paging arguments the defaults are skip=0 and limit=50, as the last entry of
            // Sent shows.
            Assert.Equal("1", (await Search.SearchAsync(new SearchRequest())).Count);
            Assert.Equal(new[] { "POST /api/search?skip=10&limit=5", "POST /api/search/uids?skip=0&limit=3", "POST /api/search/parse", "GET /api/search/autocomplete?nodeType=Person&query=ab%20c", "GET /api/search/timeline/any", "POST /api/search?skip=0&limit=50" }, _fixture.Sent);
            // The first body carries the empty query value and the IsMarkedAsNoResults flag set to
            // false.
            Assert.Equal("{\"Query\":{\"Value\":\"\"},\"IsMarkedAsNoResults\":false}", _fixture.Received[0].Body);
        }

        [Fact]
        public async Task Settings_replacements_facets_pins_and_saved_facets()
        {
            var rep = new ForcedSearchReplacement { UID = UID128.New() };
            var target = UID128.New();
            var facet = UID128.New();
            _fixture.Use(new Dictionary<string, object>
            {
                ["GET search/settings/replacements"] = new[] { rep },
                ["GET search/facets/settings/inferencing"] = new[] { "Person" },
                ["POST query"] = new { },
                ["GET search/saved-facet"] = new[] { new { }, new { } }
            });
            await Search.SetSearchParameters(new SettingsHolder());
            Assert.Equal(rep.UID, (await Search.GetSearchReplacements()).Single().UID);
            await Search.DeleteReplacement(rep);
            Assert.Equal(new[] { "Person" }, (await Search.GetNodeTypesEnabledForInferencingForFacets()).ToArray());
            await Search.DisableInferencingForFacetsForNodeType("Person");
            await Search.PinResult("my term", target);
            Assert.NotNull(await Search.GetPinnedResults());
            Assert.Equal(2, (await Search.ListSavedFacets()).Length);
            await Search.SaveFacet("f 1", "{\"a\":1}");
            await Search.DeleteSavedFacet(facet);
            // Delete calls put the UID or node type in the path, except the saved-facet delete,
            // which puts the UID in the query.
            Assert.Equal(new[] { "POST /api/search/settings", "GET /api/search/settings/replacements", $"DELETE /api/search/settings/replacements/{rep.UID}", "GET /api/search/facets/settings/inferencing", "DELETE /api/search/facets/settings/inferencing/nodes/Person", $"PUT /api/search/pin-result?searchTerm=my%20term&target={target}", "POST /api/query?format=WM_UIDS&emitResults=true", "GET /api/search/saved-facet", "PUT /api/search/saved-facet?name=f%201", $"DELETE /api/search/saved-facet?uid={facet}" }, _fixture.Sent);
            Assert.Equal("{\"StartAtUIDs\":null,\"StartAtNodeType\":\"_PinnedResult\",\"StartAtKeys\":[],\"StartAtTargetQuery\":false,\"Take\":100000,\"Predict\":null}", _fixture.Received[6].Body);
            // SaveFacet sends the facet JSON as the raw body rather than as a quoted string.
            Assert.Equal("{\"a\":1}", _fixture.Received[8].Body);
        }

        [Fact]
        public async Task A_request_marked_as_no_results_sends_nothing()
        {
            _fixture.Use();
            var request = Req(true);
            // A request flagged as having no results short-circuits every call. SearchAsync
            // returns a result holding the same request object, GetAsync reports "0", and both UID
            // searches come back empty, with no request sent.
            Assert.Same(request, (await Search.SearchAsync(request)).Request);
            Assert.Equal("0", (await Search.GetAsync(request, 1, 10)).Count);
            Assert.Empty(await Search.SearchAndReturnUIDsAsync(request));
            Assert.Empty(await Spaces.SearchAndReturnUIDsAsync(UID128.New(), request));
            Assert.Empty(_fixture.Received);
        }

        [Fact]
        public async Task An_empty_answer_is_retried_then_throws()
        {
            _fixture.Use();
            var e = await Assert.ThrowsAsync<Exception>(() => Search.SearchAsync(Req()));
            Assert.Equal("Search returned empty response", e.Message);
            // With no reply registered, every search answer is empty. The wrapper sends 12
            // requests in all before throwing with this message.
            Assert.Equal(12, _fixture.Received.Count);
        }

        [Fact]
        public async Task Page_numbers_become_skip_and_a_cached_query_becomes_the_header()
        {
            var cached = UID128.New();
            _fixture.Use(new Dictionary<string, object> { ["POST search"] = new { Count = "7" } });
            // Pages count from 1: page 3 at 20 per page gives skip = (3 - 1) * 20 = 40.
            Assert.Equal("7", (await Search.GetAsync(Req(), 3, 20, cached)).Count);
            Assert.Equal("POST /api/search?skip=40&limit=20", _fixture.Sent.Single());
            // A cached query UID is sent in the "query-cache" header, and null yields no headers.
            Assert.Equal(cached.ToString(), Search.GetSearchHeaders(cached)["query-cache"]);
            Assert.Empty(Search.GetSearchHeaders(null));
        }
    }
}
