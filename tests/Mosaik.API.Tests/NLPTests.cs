/*
 * Tests index, NLP pipeline and synonym calls against the shared fixture by comparing the ordered
 * list of sent requests and some bodies. The training test feeds a multi-line reply and checks
 * that text lines become status messages and JSON lines become model updates. The pipeline test
 * checks client-side prefix trimming and case-insensitive sorting.
 */
using Mosaik.Components.NLP.PatternSpotter;
using Mosaik.Schema;
using static H5.Core.dom;

namespace Mosaik.API.Tests
{
    [Collection("server")]
    public class NLPTests
    {
        private readonly ServerFixture _fixture;

        public NLPTests(ServerFixture fixture) => _fixture = fixture;

        [Fact]
        public async Task Indexes_busy_create_settings_and_training_with_streamed_status()
        {
            var index = UID64.New();
            _fixture.Use(new Dictionary<string, object>
            {
                ["GET index/status/any"] = "\"true\"",
                [$"POST index/train/{index}"] = "Loading%20data\n{}\n\n{\"x\":1}\ndone"
            });
            Assert.True(await Indexes.IsAnyBusy());
            // IndexTypes.All appears by name in the path, and the " " name does not appear in the
            // URL.
            await Indexes.CreateIndex(IndexTypes.All, " ", new SettingsHolder());
            await Indexes.SetSettings("Person", index, new SettingsHolder());
            var statuses = new List<string>();
            var updates = new List<int>();
            await Indexes.TrainIndex(index, new HTMLElement(), h => updates.Add(h.Updates.Count), statuses.Add);
            Assert.Equal(new[] { "Loading data" }, statuses);
            // The counts 1 and 2 show that each update is added to the same holder before the
            // callback sees it.
            Assert.Equal(new[] { 1, 2 }, updates);
            Assert.Equal(new[] { "GET /api/index/status/any", "POST /api/index/new/All", $"POST /api/index/set/Person/{index}/setting", $"POST /api/index/train/{index}" }, _fixture.Sent);
        }

        [Fact]
        public async Task NLP_languages_test_parse_conflict_check_and_new_pipeline()
        {
            var pipeline = UID128.New();
            var model = UID128.New();
            _fixture.Use(new Dictionary<string, object>
            {
                ["GET nlp/languages/used-to-parse"] = new[] { new { Language = "german_DE_de" } },
                ["POST nlp/pipeline/parse"] = new { },
                ["POST nlp/models/spotter-from-graph/check-conflict"] = "True"
            });
            Assert.Equal(Language.german_DE_de, (await NLP.GetLanguagesUsedToParse("Person")).Single());
            // The text goes as the raw request body, while the node type and field go as query
            // parameters.
            Assert.NotNull(await NLP.TestPipeline(pipeline, "Hello world", ("Person", "Name")));
            Assert.True(await NLP.SpotterUpdateWillConflict(model, new SpotterFromGraphInfo()));
            // Language.English is written as "en", the space in the name as %20, and the bool in
            // lowercase.
            await NLP.CreatePipeline(Language.English, "p 1", true);
            Assert.Equal(new[] { "GET /api/nlp/languages/used-to-parse?nodeType=Person", $"POST /api/nlp/pipeline/parse?pipelineUID={pipeline}&nodeType=Person&fieldName=Name", $"POST /api/nlp/models/spotter-from-graph/check-conflict?modelUID={model}", "POST /api/nlp/pipelines/new?language=en&name=p%201&forSearch=true" }, _fixture.Sent);
            Assert.Equal("Hello world", _fixture.Received[1].Body);
        }

        [Fact]
        public async Task Pipeline_names_are_shortened_and_sorted_ignoring_case()
        {
            _fixture.Use(new Dictionary<string, object> { ["GET nlp/pipelines/list"] = new[] { new { Name = "MosaikGraph-b" }, new { Name = "C" }, new { Name = "MosaikGraph-A" } } });
            // The MosaikGraph- prefix is expected to be stripped and the names sorted ignoring
            // case, giving A, b, C.
            Assert.Equal(new[] { "A", "b", "C" }, (await NLP.GetPipelines()).Select(p => p.Name));
            Assert.Equal("GET /api/nlp/pipelines/list", _fixture.Sent.Single());
        }

        [Fact]
        public async Task Synonyms_search_put_page_and_autocomplete()
        {
            _fixture.Use(new Dictionary<string, object>
            {
                ["GET search/synonyms/for"] = new { },
                ["GET search/synonyms/list/for"] = new { TotalCount = 41, Results = new[] { new[] { "car", "auto" } } }
            });
            // The tolerance 0.456 is sent rounded to two decimals, as 0.46.
            Assert.NotNull(await Synonyms.SearchSynonyms(Language.french_FR_fr, "voiture", 0.456f));
            // The query carries the token "auto", not "car", and the settings go as the body "{}".
            await Synonyms.PutSynonyms(Language.English, "car", "auto", new SynonymsSettingsSerializable());
            // Page 3 of size 20 becomes skip=40, so pages count from 1. The " " search text does
            // not appear in the URL.
            var page = await Synonyms.FetchSynonyms(" ", 3, 20, Language.English);
            Assert.Equal(41, page.TotalCount);
            // Each result arrives as a two-item array and is read as a pair.
            Assert.Equal(("car", "auto"), page.Results.Single());
            await Synonyms.SearchAutocomplete("ca");
            Assert.Equal(new[] { "GET /api/search/synonyms/for?lang=fr&token=voiture&tolerance=0.46", "PUT /api/search/synonyms/for?lang=en&token=auto&replace=false", "GET /api/search/synonyms/list/for?lang=en&includeSynonyms=1&skip=40&limit=20", "GET /api/search/autocomplete/tokens/ca" }, _fixture.Sent);
            Assert.Equal("{}", _fixture.Received[1].Body);
        }
    }
}
