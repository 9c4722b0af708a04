using System;
using System.Threading.Tasks;
using Mosaik.Schema;
using UID;

namespace Mosaik
{
    /// <summary>
    /// Each method picks one QueryOutputFormat and the result type to read it into. A new shape
    /// needs a matching pair of format and type.
    /// </summary>
    public static class SimpleQueryBuilderExtensions
    {
        /// <summary>
        /// Executes a query and converts the result into a Results object.
        /// </summary>
        public static Task<Results> GetAsync(this SimpleQueryBuilder query, bool includeEdges = false)
        {
            // includeEdges only picks the output format: MOSAIK when true, WM_UIDS when false.
            // Both are read back as a Results object.
            return query.GetAsync<Results>(includeEdges ? SimpleQueryForClients.QueryOutputFormat.MOSAIK : SimpleQueryForClients.QueryOutputFormat.WM_UIDS, true);
        }

        /// <summary>
        /// Executes a query and converts the result into a UIDResults object.
        /// </summary>
        public static Task<UIDResults> GetUIDsAsync(this SimpleQueryBuilder query)
        {
            return query.GetAsync<UIDResults>(SimpleQueryForClients.QueryOutputFormat.UIDS, true);
        }

        /// <summary>
        /// Executes a query and converts the result into a NeighborsSummaryResults object.
        /// </summary>
        public async static Task<NeighborsSummaryResults> GetNeighborsSummaryAsync(this SimpleQueryBuilder query)
        {
            return await query.GetAsync<NeighborsSummaryResults>(SimpleQueryForClients.QueryOutputFormat.NEIGHBOR_COUNTS, false);
        }

        /// <summary>
        /// Executes a query and converts the result into a SummaryResults object.
        /// </summary>
        public async static Task<SummaryResults> GetSummaryAsync(this SimpleQueryBuilder query)
        {
            return await query.GetAsync<SummaryResults>(SimpleQueryForClients.QueryOutputFormat.APPEND_TO_RESPONSE, false);
        }

        /// <summary>
        /// Executes a query, runs predictions, and converts the result into a PredictionResults object.
        /// </summary>
        /// <param name="indexType">Use language or semantic model</param>
        /// <param name="indexUID">Specify the UID of the model to use</param>
        /// <param name="count">Specify how many predictions to return</param>
        /// <param name="cutoff">Scores (0% to 100%) lower than the cutoff will not be emitted</param>
        public static Task<PredictionResults> PredictAsync(this SimpleQueryBuilder query, IndexTypes indexType = IndexTypes.All, UID64 indexUID = null, int count = int.MaxValue, float cutoff = 0.5f)
        {
            // SetPredict changes the builder itself, so the same builder keeps these prediction
            // settings after the call returns.
            query.SetPredict(new SimpleQueryForClients.EmitPredictions()
            {
                Count = count,
                Cutoff = cutoff,
                IndexUID = indexUID,
                IndexType = indexType
            });

            // Unlike GetAsync and GetUIDsAsync, this passes false as the second argument, as do
            // the summary and neighbor-count variants; only the Results and UIDResults shapes pass
            // true.
            return query.GetAsync<PredictionResults>(SimpleQueryForClients.QueryOutputFormat.PREDICTED, false);
        }
    }
}
