/*
 * Checks two client helpers that send no request: URL builders that prefix the page origin, which
 * the fixture points at the stub server, and the suggestion of a name for a new pipeline from an
 * existing list.
 */
using Mosaik.Schema;
using static H5.Core.dom;

namespace Mosaik.API.Tests
{
    [Collection("server")]
    public class PageAddressTests
    {
        private readonly ServerFixture _fixture;

        public PageAddressTests(ServerFixture fixture)
        {
            _fixture = fixture;
            _fixture.Use();
        }

        [Fact]
        public void Addresses_are_built_from_the_page_origin_without_a_request()
        {
            var node = UID128.New();
            var file = UID128.New();
            var user = UID128.New();
            // TrimEnd stops a trailing slash in BaseUrl from doubling the separator in the
            // expected URLs.
            var origin = _fixture.Server.BaseUrl.TrimEnd('/');

            Assert.Equal($"{origin}/api/files/file/{file}/download/{user}", Files.GetDownloadURL(file, user));
            Assert.Equal($"{origin}/api/node/identicon?uid={node}&initials=A%20B", Nodes.Identicon(node, "A B"));
            Assert.Empty(_fixture.Received);
        }

        [Fact]
        public void Suggested_pipeline_names_count_up_past_existing_ones()
        {
            var existing = new[] { new PipelineInfo { Name = "DataParsing-DE" }, new PipelineInfo { Name = "MosaikGraph-DataParsing-DE-2" } };
            // "MosaikGraph-DataParsing-DE-2" is already taken, so the expected suggestion takes
            // the next number, -3.
            Assert.Equal("MosaikGraph-DataParsing-DE-3", NLP.GetSuggestedNameForNewPipeline(existing, Language.german_DE_de, false));
            Assert.Equal("MosaikGraph-SearchQueryParsing", NLP.GetSuggestedNameForNewPipeline(existing, Language.English, true));
        }
    }
}
