/*
 * Wraps the server's index endpoints as static calls. Each call builds a request from path
 * segments with REQ and returns its task, and no state is shared between calls. Status queries,
 * listing, settings, lifecycle actions (create, delete, clear, trim, recreate) and pausing or
 * resuming indexing and extraction each map to a single request. TrainIndex is the exception: it
 * posts a long-running training request and gathers JSON progress updates into one
 * TrainingHistory. It reports plain-text lines separately and ties cancellation to an element
 * through CancelIfUnmount.
 */
using Mosaik.GraphDB.Training;
using Mosaik.Helpers;
using Mosaik.Schema;
using System;
using System.Threading.Tasks;
using Tesserae;
using H5;
using Newtonsoft.Json;
using H5.Core;
using static H5.Core.dom;
using UID;

namespace Mosaik.API
{
    public static class Indexes
    {
        public async static Task<bool> IsAnyBusy()
        {
            var resp = await REQ.New("index", "status", "any").WithoutProgressBar().GetAsync();
            // The response arrives as raw text, possibly wrapped in double quotes, so the quotes
            // are trimmed and case is ignored: "true", True and TRUE give true, and any other
            // text, including empty, gives false.
            return String.Equals(resp.Trim('\"'), "true", StringComparison.OrdinalIgnoreCase);
        }

        public static Task<IndexesStatus> GetStatusAsync() => REQ.New("index", "status", "all").WithoutProgressBar().GetAsync<IndexesStatus>();

        /// <summary>
        /// Same route as the parameterless overload, narrowed by a type query parameter holding the
        /// enum member's name.
        /// </summary>
        public static Task<IndexesStatus> GetStatusAsync(IndexTypes indexType) => REQ.New("index", "status", "all").WithParameter("type", indexType.ToString()).WithoutProgressBar().GetAsync<IndexesStatus>();

        public static Task<IndexStatus> GetStatusAsync(string nodeType, UID64 indexUID) => REQ.New("index", "status").WithoutProgressBar().WithParameter("nodeType", nodeType).WithParameter("indexUID", indexUID).GetAsync<IndexStatus>();

        public static Task<ReadOnlyArray<SimilarityIndexInfo>> AvailableSimilarityIndicesFor(string nodetype) => REQ.New("node", "available-similarity-for", nodetype).WithoutProgressBar().GetAsync<ReadOnlyArray<SimilarityIndexInfo>>();

        /// <summary>
        /// The post is handed to FireAndForget and the method is void, so callers cannot await the
        /// training; GetTrainingOutput reads the scores for the same index UID.
        /// </summary>
        public static void StartTraining(UID64 indexUID) => REQ.New("index", "train", indexUID).PostAsync().FireAndForget();

        public static Task<TrainTestScores<TLabel>> GetTrainingOutput<TLabel>(UID64 indexUID) => REQ.New("index", "train", indexUID, "info").GetAsync<TrainTestScores<TLabel>>();

        public static Task<ReadOnlyArray<IndexInfo>> OfType(IndexTypes type) => REQ.New("index", "list", type.ToString()).GetAsync<ReadOnlyArray<IndexInfo>>();

        public static Task<SettingsHolder> DefaultSettingsForType(IndexTypes type) => REQ.New("index", "new", type.ToString()).GetAsync<SettingsHolder>();

        /// <summary>
        /// The UID64 becomes a path segment by concatenation with an empty string, which uses its
        /// string conversion; the delete, clear, trim and recreate calls build their routes the
        /// same way.
        /// </summary>
        public static Task<SettingsHolder> GetSettings(string nodeType, UID64 indexUID) => REQ.New("index", "get", nodeType, indexUID + "", "setting").GetAsync<SettingsHolder>();

        public static Task SetSettings(string nodeType, UID64 indexUID, SettingsHolder settings) => REQ.New("index", "set", nodeType, indexUID + "", "setting").WithBody(settings).PostAsync();

        public static Task CreateIndex(IndexTypes type, string nodeType, SettingsHolder settings)
        {
            // A null, empty or whitespace-only node type selects the route without a node type
            // segment; otherwise the node type is appended as the fourth segment.
            if (string.IsNullOrWhiteSpace(nodeType))
                return REQ.New("index", "new", type.ToString()).WithBody(settings).PostAsync();
            return REQ.New("index", "new", type.ToString(), nodeType).WithBody(settings).PostAsync();
        }

        public static Task DeleteIndex(string nodeType, UID64 indexUID) => REQ.New("index", "delete", nodeType, indexUID + "").DeleteAsync();

        public static Task ClearIndex(string nodeType, UID64 indexUID) => REQ.New("index", "clear", nodeType, indexUID + "").PostAsync();

        public static Task TrimIndex(string nodeType, UID64 indexUID) => REQ.New("index", "trim", nodeType, indexUID + "").PostAsync();

        /// <summary>
        /// Streams training progress while the post runs: each status string is either a JSON
        /// training update or URI-encoded text, and onUpdate always receives the same history
        /// object, grown by one update each time.
        /// </summary>
        public async static Task TrainIndex(UID64 indexUID, HTMLElement elementToTriggerCancelationIfUnmounted, Action<TrainingHistory> onUpdate, Action<string> onStatus)
        {
            // One history lives for the whole call, so every onUpdate call sees all updates
            // received so far.
            var trainingHistory = new TrainingHistory();
            await REQ.New("index", "train", indexUID + "")
                .CancelIfUnmount(elementToTriggerCancelationIfUnmounted)
                .LongRunningStatus(
                    s =>
                    {
                        // Empty or null status pushes are ignored.
                        if (string.IsNullOrEmpty(s))
                            return;
                        // A leading brace marks a JSON TrainingUpdate; anything else is treated as
                        // plain status text.
                        if (s.StartsWith("{"))
                        {
                            // Malformed JSON, or an exception thrown by onUpdate, is swallowed, so
                            // a bad update is skipped without ending the status stream.
                            try
                            {
                                var n = JsonConvert.DeserializeObject<TrainingUpdate>(s);
                                trainingHistory.Append(n);
                                onUpdate(trainingHistory);
                            }
                            catch
                            {

                            }
                        }
                        else
                        {
                            // Text messages arrive URI-encoded and are decoded before reaching
                            // onStatus.
                            onStatus(Script.DecodeURIComponent(s));
                        }
                    }
                ).PostAsync();
        }

        public static Task RecreateIndex(string nodeType, UID64 indexUID) => REQ.New("index", "recreate", nodeType, indexUID + "").PostAsync();

        public static Task PauseIndexing() => REQ.New("index", "pause").PostAsync();
        /// <summary>
        /// The minutes count is sent as a query parameter string; no range check is made here.
        /// </summary>
        public static Task PauseExtraction(int minutes) => REQ.New("index", "pause-extraction").WithParameter("minutes", minutes.ToString()).PostAsync();
        public static Task ResumeExtraction() => REQ.New("index", "resume-extraction").PostAsync();
        public static Task ResumeIndexing() => REQ.New("index", "resume").PostAsync();
    }



}
