/*
 * Client-side wrappers over the server's NLP and training HTTP endpoints, covering languages,
 * pipelines, models, entity linking, pattern spotters, test parses and model trainings. Most
 * methods build a request with REQ.New from path segments, add query parameters or a body, and
 * return the task of the HTTP verb call without further processing. Only a few do local work:
 * GetPipelines strips the "MosaikGraph-" prefix and sorts, GetSuggestedNameForNewPipeline searches
 * for a free name, and SpotterUpdateWillConflict parses a text reply into a bool. The class keeps
 * no fields, so its methods share no client-side state; ShortenName is the one helper reused for
 * both display and name comparison.
 */
using Mosaik.Components.NLP.PatternSpotter;
using Mosaik.Helpers;
using Mosaik.Schema;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tesserae;
using UID;

namespace Mosaik.API
{
    /// <summary>
    /// Static and stateless: every call is an independent request, and any ordering between calls
    /// comes from the server rather than from this class.
    /// </summary>
    public static class NLP
    {
        public static async Task<ReadOnlyArray<Language>> GetLanguagesUsedToParse(string nodeType)
        {
            // The server replies with LanguageDTO items, which are then turned into the client's
            // Language type.
            var langs = await REQ.New("nlp", "languages", "used-to-parse").WithParameter("nodeType", nodeType).GetAsync<ReadOnlyArray<LanguageDTO>>();
            // Each DTO goes through the explicit cast to Language, and the resulting array is
            // returned as a ReadOnlyArray.
            return langs.Select(l => (Language)l).ToArray();
        }

        public static async Task<ReadOnlyArray<PipelineInfo>> GetPipelines()
        {
            var pipelines = await REQ.New("nlp", "pipelines", "list").GetAsync<ReadOnlyArray<PipelineInfo>>();
            // An empty list is returned as received, skipping the renaming and sorting below.
            if (!pipelines.Any()) return pipelines;
            return pipelines.Select(pipeline =>
            {
                // The received objects are changed in place, so "MosaikGraph-DataParsing-DE"
                // becomes "DataParsing-DE" before sorting. ToArray forces the lazy Select, so each
                // item is renamed exactly once.
                pipeline.Name = ShortenName(pipeline.Name);
                return pipeline;
            }).OrderBy(pipeline => pipeline.Name, System.StringComparer.OrdinalIgnoreCase).ToArray();
        }

        /// <summary>
        /// The model UID goes in as a path segment here, whereas DeleteModel and RefreshModel send
        /// it as a "modelUID" query parameter.
        /// </summary>
        public static Task<ModelInfo> GetModel(UID128 modelUID) => REQ.New("nlp", "model", modelUID).GetAsync<ModelInfo>();

        public static Task<ReadOnlyArray<ModelInfo>> GetModels() => REQ.New("nlp", "models", "list").GetAsync<ReadOnlyArray<ModelInfo>>();

        public static Task<ReadOnlyArray<EntityInfo>> GetEntities() => REQ.New("nlp", "entities", "list").GetAsync<ReadOnlyArray<EntityInfo>>();

        public static Task<ReadOnlyArray<LinkingInfo>> GetAllLinking() => REQ.New("nlp", "entities", "linking", "all").GetAsync<ReadOnlyArray<LinkingInfo>>();

        public static Task<ReadOnlyArray<LinkingIndexesInfo>> GetLinkingIndexes() => REQ.New("nlp", "entities", "linking", "indexes").GetAsync<ReadOnlyArray<LinkingIndexesInfo>>();

        public static Task<ReadOnlyArray<LinkingInfo>> GetLinking(string entityType) => REQ.New("nlp", "entities", "linking").WithParameter("entityType", entityType).GetAsync<ReadOnlyArray<LinkingInfo>>();

        /// <summary>
        /// PUT with the whole LinkingInfo as the body; DeleteLinking removes one entry, identified
        /// by both its entity type and its index UID.
        /// </summary>
        public static Task SetLinking(LinkingInfo linkingInfo) => REQ.New("nlp", "entities", "linking").WithBody(linkingInfo).PutAsync();

        public static Task DeleteLinking(string entityType, UID64 indexUID) => REQ.New("nlp", "entities", "linking").WithParameter("entityType", entityType).WithParameter("indexUID", indexUID).DeleteAsync();

        public static Task<SearchLinkingInfo> GetSearchLinking(string entityType) => REQ.New("nlp", "entities", "search-linking").WithParameter("entityType", entityType).GetAsync<SearchLinkingInfo>();

        public static Task SetSearchLinking(SearchLinkingInfo linkingInfo) => REQ.New("nlp", "entities", "search-linking").WithBody(linkingInfo).PutAsync();

        public static Task DeleteSearchLinking(string entityType) => REQ.New("nlp", "entities", "search-linking").WithParameter("entityType", entityType).DeleteAsync();

        public static Task DeleteModel(UID128 modelUID) => REQ.New("nlp", "model").WithParameter("modelUID", modelUID).DeleteAsync();

        public static Task DeletePipeline(UID128 pipelineUID) => REQ.New("nlp", "pipelines").WithParameter("pipelineUID", pipelineUID).DeleteAsync();

        public static Task RefreshModel(UID128 modelUID) => REQ.New("nlp", "model", "refresh").WithParameter("modelUID", modelUID).PostAsync();

        public static Task<PipelineInfo> GetPipeline(UID128 pipelineUID) => REQ.New("nlp", "pipelines").WithParameter("pipelineUID", pipelineUID).GetAsync<PipelineInfo>();

        public static async Task<string> GetSuggestedNameForNewPipeline(string graphName, Language language, bool isForSearch)
        {
            // The list from GetPipelines already has short names; the overload below shortens both
            // sides again, so prefixed and unprefixed names still compare equal.
            return GetSuggestedNameForNewPipeline(await GetPipelines(), language, isForSearch);
        }

        /// <summary>
        /// Names are compared without the "MosaikGraph-" prefix, which GetPipelines strips, so its
        /// output counts as taken. For example, German data parsing yields "MosaikGraph-DataParsing-DE", then
        /// "MosaikGraph-DataParsing-DE-2", "-3" and so on.
        /// </summary>
        public static string GetSuggestedNameForNewPipeline(IEnumerable<PipelineInfo> pipelines, Language language, bool isForSearch)
        {
            var baseName = "MosaikGraph";
            var newName = baseName + "-" + (isForSearch ? "SearchQuery" : "Data") + "Parsing";
            // English adds no suffix, so English data parsing starts at "MosaikGraph-DataParsing"
            // while German adds "-DE".
            if (language != Language.English)
            {
                newName = newName + "-" + Languages.EnumToCode(language).ToUpper();
            }
            // Counter 1 means "no numeric suffix", so the first candidate is the bare name and the
            // second gets "-2".
            int newCountValue = 1;
            while(true)
            {
                var name = newName + (newCountValue == 1 ? "" : "-" + newCountValue);
                // The comparison is ordinal and case-sensitive. If "DataParsing" and
                // "DataParsing-2" are taken, tries 1 and 2 fail and "MosaikGraph-DataParsing-3" is
                // returned. The sequence is enumerated again on each try, and because it is finite
                // the loop always ends.
                if (!pipelines.Any(p => ShortenName(p.Name) == ShortenName(name))) return name;
                newCountValue++;
            }
        }

        public static Task ConfigureDefaultsForLanguage(Language language) =>
            REQ.New("nlp", "pipelines", "configure-language").WithParameter("language", Languages.EnumToCode(language)).PostAsync();

        /// <summary>
        /// The flag is sent as the lowercase text "true" or "false", the same convention used for
        /// mergeExceptions below.
        /// </summary>
        public static Task CreatePipeline(Language language, string name, bool forSearch) =>
            REQ.New("nlp", "pipelines", "new").WithParameter("language", Languages.EnumToCode(language)).WithParameter("name", name).WithParameter("forSearch", forSearch ? "true" : "false").PostAsync<UID128>();

        public static Task RegisterForFiles(UID128 pipelineUID) => REQ.New("nlp", "pipelines", "register", "files").WithParameter("pipelineUID", pipelineUID).PostAsync();

        public static Task RegisterForSearch(UID128 pipelineUID) => REQ.New("nlp", "pipelines", "register", "search").WithParameter("pipelineUID", pipelineUID).PostAsync();

        /// <summary>
        /// Registering and unregistering share the same paths and parameters and differ only in the
        /// verb (POST or DELETE), so the two sets must be changed together.
        /// </summary>
        public static Task RegisterForNodeAndField(UID128 pipelineUID, string nodeType, string fieldName) =>
            REQ.New("nlp", "pipelines", "register", "node").WithParameter("pipelineUID", pipelineUID).WithParameter("nodeType", nodeType).WithParameter("fieldName", fieldName).PostAsync();

        public static Task UnregisterForFiles(UID128 pipelineUID) => REQ.New("nlp", "pipelines", "register", "files").WithParameter("pipelineUID", pipelineUID).DeleteAsync();

        public static Task UnregisterForSearch(UID128 pipelineUID) => REQ.New("nlp", "pipelines", "register", "search").WithParameter("pipelineUID", pipelineUID).DeleteAsync();

        public static Task UnregisterForNodeAndField(UID128 pipelineUID, string nodeType, string fieldName) =>
            REQ.New("nlp", "pipelines", "register", "node").WithParameter("pipelineUID", pipelineUID).WithParameter("nodeType", nodeType).WithParameter("fieldName", fieldName).DeleteAsync();

        public static Task<ReadOnlyArray<NodeTypeAndField>> GetPossibleTargets() => REQ.New("nlp", "pipelines", "nodes", "possible").GetAsync<ReadOnlyArray<NodeTypeAndField>>();

        public static Task<ReadOnlyArray<SerializableMatchingPattern>> GetPatternsFor(UID128 modelUID) => REQ.New("nlp", "models", "patternspotter", "getpatterns").WithParameter("modelUID", modelUID).GetAsync<ReadOnlyArray<SerializableMatchingPattern>>();

        public static Task SetPatternsFor(UID128 modelUID, SerializableMatchingPattern[] matchingPatterns) => REQ.New("nlp", "models", "patternspotter", "setpatterns").WithParameter("modelUID", modelUID).WithBody(matchingPatterns).PostAsync();

        public static Task<SpotterFromGraphInfo> GetSpotterFromGraphDefinition(UID128 modelUID) => REQ.New("nlp", "models", "spotter-from-graph", "get").WithParameter("modelUID", modelUID).GetAsync<SpotterFromGraphInfo>();

        /// <summary>
        /// The POST reply is text that Boolean.Parse turns into the result. It accepts "true" or
        /// "false" in any case, with surrounding whitespace allowed; any other reply makes the
        /// returned task fail with a FormatException.
        /// </summary>
        public static Task<bool> SpotterUpdateWillConflict(UID128 modelUID, SpotterFromGraphInfo definition) => 
            REQ.New("nlp", "models", "spotter-from-graph", "check-conflict").WithParameter("modelUID", modelUID).WithBody(definition).PostAsync().ContinueWith(t => { if (t.IsCompleted) return Boolean.Parse(t.Result); else throw t.Exception; });

        /// <summary>
        /// Unlike the other spotter calls, this one passes the model UID as a path segment rather
        /// than a query parameter.
        /// </summary>
        public static Task UnlinkSpotterExceptions(UID128 modelUID) => REQ.New("nlp", "models", "spotter-from-graph", "reapplyexceptions", modelUID).PostAsync();

        /// <summary>
        /// Returns the UID128 sent back by the server after the definition is stored, with
        /// mergeExceptions sent as text.
        /// </summary>
        public static Task<UID128> SetSpotterFromGraphDefinition(UID128 modelUID, SpotterFromGraphInfo definition, bool mergeExceptions) =>
            REQ.New("nlp", "models", "spotter-from-graph", "set").WithParameter("modelUID", modelUID).WithParameter("mergeExceptions", mergeExceptions ? "true" : "false").WithBody(definition).PostAsync<UID128>();

        public static Task AddModelToPipeline(UID128 pipelineUID, UID128 modelUID) =>
            REQ.New("nlp", "pipelines", "model").WithParameter("pipelineUID", pipelineUID).WithParameter("modelUID", modelUID).PutAsync();

        public static Task RemoveModelFromPipeline(UID128 pipelineUID, UID128 modelUID) =>
            REQ.New("nlp", "pipelines", "model").WithParameter("pipelineUID", pipelineUID).WithParameter("modelUID", modelUID).DeleteAsync();

        /// <summary>
        /// Returns the server's reply as plain text; DownloadPipeline hands the GET to REQ's
        /// file-download call instead of reading a typed result.
        /// </summary>
        public static Task<string> GetDownloadTokenFor(UID128 pipelineUID) => REQ.New("nlp", "pipelines", "download", "create-token").WithParameter("pipelineUID", pipelineUID).GetAsync();
        public static Task DownloadPipeline(UID128 pipelineUID) => REQ.New("nlp", "pipelines", "download").WithParameter("pipelineUID", pipelineUID).TryToDownloadFileViaGetAsync();

        /// <summary>
        /// The blob is posted under the form field name "file".
        /// </summary>
        public static Task UploadPipeline(H5.Core.dom.Blob blob) => REQ.New("nlp", "pipelines", "upload").WithBlob(blob, "file").PostAsync();

        public static Task ReparseFiles() => REQ.New("nlp", "pipelines", "reparse", "files").PostAsync();

        public static Task ReparseNodeAndField(string nodeType, string fieldName) => REQ.New("nlp", "pipelines", "reparse").WithParameter("nodeType", nodeType).WithParameter("fieldName", fieldName).PostAsync();
        
        public static Task<UID128> CreateSpotterModel(SpotterFromGraphInfo spotterDefinition) => REQ.New("nlp", "models", "new", "spotter-from-graph").WithBody(spotterDefinition).PostAsync<UID128>();

        /// <summary>
        /// Posts to the same endpoint as the node-type overload below; the server tells the two
        /// apart only by whether "entityName" or "nodeType" is sent.
        /// </summary>
        public static Task<UID128> CreatePatternSpotterModel(string entityName, Language language) => REQ.New("nlp", "models", "new", "pattern-spotter").WithParameter("entityName", entityName).WithParameter("language", Languages.EnumToCode(language)).PostAsync<UID128>();
        public static Task<UID128> CreatePatternSpotterModelForNodeType(string nodeType, Language language) => REQ.New("nlp", "models", "new", "pattern-spotter").WithParameter("nodeType", nodeType).WithParameter("language", Languages.EnumToCode(language)).PostAsync<UID128>();

        /// <summary>
        /// The path segment is the singular "pipeline", unlike the pipeline management endpoints.
        /// </summary>
        public static Task<Document> TestPipeline(UID128 pipelineUID, string text, (string, string)? field)
        {
            var req = REQ.New("nlp", "pipeline", "parse").WithParameter("pipelineUID", pipelineUID);
            // With no field, only the pipeline UID is sent. Otherwise Item1 becomes "nodeType" and
            // Item2 becomes "fieldName".
            if (field != null)
            {
                req.WithParameter("nodeType", field.Value.Item1);
                req.WithParameter("fieldName", field.Value.Item2);
            }
            // The text is sent as a raw string body, and the reply is read as an object literal
            // into a Document.
            return req.WithStringBody(text).WithObjectLiteralResponse().PostAsync<Document>();
        }

        public static Task<Document> TestModel(UID128 modelUID, string text) => REQ.New("nlp", "model", "parse").WithParameter("modelUID", modelUID).WithStringBody(text).WithObjectLiteralResponse().PostAsync<Document>();

        /// <summary>
        /// Both temporary-model calls post the same request type, one to parse text and the other
        /// to create a training from it.
        /// </summary>
        public static Task<Document> TestTemporaryModel(TemporaryModelTestRequest request) => REQ.New("nlp", "temporary", "model", "parse").WithBody(request).WithObjectLiteralResponse().PostAsync<Document>();
        public static Task<UID128> CreateTrainingForTemporaryModel(TemporaryModelTestRequest request) => REQ.New("nlp", "temporary", "model", "create-training").WithBody(request).PostAsync<UID128>();

        public static Task<ReadOnlyArray<ShapeAndExamples>> GetCommonShapes(Language language)
        {
            // The language is sent as its code from Languages.EnumToCode, as in every other
            // language parameter here.
            return REQ.New("nlp", "patterns", "common-shapes").WithParameter("language", Languages.EnumToCode(language)).WithObjectLiteralResponse().GetAsync<ReadOnlyArray<ShapeAndExamples>>();
        }

        /// <summary>
        /// Removes one leading "MosaikGraph-" only, case-sensitively: "MosaikGraph-MosaikGraph-X"
        /// becomes "MosaikGraph-X". A null name throws a NullReferenceException from StartsWith.
        /// </summary>
        internal static string ShortenName(string name)
        {
            var start = "MosaikGraph-";
            return name.StartsWith(start) ? name.Substring(start.Length) : name;
        }

        /// <summary>
        /// Training calls live under the "training" root and pass UIDs as path segments. A training
        /// UID from CreateTrainingForModel feeds CreateTestForModelTraining and GetTests, whose
        /// test UIDs then feed status, summary, output and DeleteTest.
        /// </summary>
        public static class Experiments
        {
            /// <summary>
            /// Uses PUT and returns the new training's UID, while creating a test from it uses
            /// POST.
            /// </summary>
            public static Task<UID128> CreateTrainingForModel(UID128 modelUID) => REQ.New("training", "model", "create", modelUID).PutAsync<UID128>();

            public static Task<UID128> CreateTestForModelTraining(UID128 trainingUID) => REQ.New("training", "model", "create", "test", trainingUID).PostAsync<UID128>();

            /// <summary>
            /// The info comes back as raw text, not as a typed object.
            /// </summary>
            public static Task<string> GetTrainingInfo(UID128 trainingUID) => REQ.New("training", "info", trainingUID).GetAsync();

            public static Task DeleteTraining(UID128 trainingUID) => REQ.New("training", trainingUID).DeleteAsync();

            public static Task DeleteTest(UID128 trainingUID, UID128 testUID) => REQ.New("training", trainingUID, testUID).DeleteAsync();

            public static Task<ReadOnlyArray<UID128>> GetTests(UID128 trainingUID) => REQ.New("training", "list", "tests", trainingUID).GetAsync<ReadOnlyArray<UID128>>();

            public static Task<StatusResponse> GetTrainingStatus(UID128 trainingUID, UID128 testUID) => REQ.New("training", "status", trainingUID, testUID).WithObjectLiteralResponse().GetAsync<StatusResponse>();

            /// <summary>
            /// The caller picks the type T; summary and output are both read into that type from
            /// the response.
            /// </summary>
            public static Task<T> GetTrainingSummary<T>(UID128 trainingUID, UID128 testUID) where T : class => REQ.New("training", "test", "summary", trainingUID, testUID).GetAsync<T>();

            public static Task<T> GetTrainingOutput<T>(UID128 trainingUID, UID128 testUID) where T : class => REQ.New("training", "test", "output", trainingUID, testUID).GetAsync<T>();

            /// <summary>
            /// Marked as an object literal so it matches the WithObjectLiteralResponse read in
            /// GetTrainingStatus; Status and Message hold whatever text the server sends.
            /// </summary>
            [H5.ObjectLiteral]
            public class StatusResponse
            {
                public string Status { get; set; }
                public string Message { get; set; }
            }
        }
    }
}
