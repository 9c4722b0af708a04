/*
 * Runs one sequence over the space wrappers and checks the paths, query strings and create body
 * they send to the stub server.
 */
using Mosaik.Schema;

namespace Mosaik.API.Tests
{
    [Collection("server")]
    public class SpacesTests
    {
        private readonly ServerFixture _fixture;

        /// <summary>
        /// The constructor does not call Use, so the test calls it before making any requests.
        /// </summary>
        public SpacesTests(ServerFixture fixture) => _fixture = fixture;

        [Fact]
        public async Task Spaces_create_get_collect_and_search_in_a_space()
        {
            var space = UID128.New();
            var node = UID128.New();
            var hit = UID128.New();
            var request = new SearchRequest { Query = new SearchQuery { Value = "" } };
            _fixture.Use(new Dictionary<string, object>
            {
                ["POST spaces"] = $"\"{space}\"",
                [$"GET spaces/saved-search/{space}"] = new { },
                [$"POST search/spaces/{space}"] = new { Count = "2", ResultUIDs = new[] { hit } }
            });
            Assert.Equal(space, await Spaces.CreateSpace(new UserDefinedSpaceMetadata()));
            Assert.NotNull(await Spaces.GetSavedSearchSpace(space));
            await Spaces.AddToCollection(space, node);
            await Spaces.RemoveSpaceContent(space, node);
            Assert.Equal("2", (await Spaces.SearchAsync(space, request, 5, 10)).Count);
            Assert.Equal(new[] { hit }, (await Spaces.SearchAndReturnUIDsAsync(space, request)).ToArray());
            // Space searches post to search/spaces/{space}. The UID variant adds resultsMode=UIDs
            // and uses the defaults skip 0 and limit 50.
            Assert.Equal(new[] { "POST /api/spaces", $"GET /api/spaces/saved-search/{space}", $"POST /api/spaces/add?spaceUID={space}&nodeUID={node}", $"DELETE /api/spaces/{space}/delete-content/{node}", $"POST /api/search/spaces/{space}?skip=5&limit=10", $"POST /api/search/spaces/{space}?skip=0&limit=50&resultsMode=UIDs" }, _fixture.Received.Select(r => r.Method + " " + r.PathAndQuery));
            // Empty metadata serializes to {}.
            Assert.Equal("{}", _fixture.Received[0].Body);
        }
    }
}
