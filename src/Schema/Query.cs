// Mosaik.Schema: graph query options and the result shapes a query is read into.
namespace Mosaik.Schema
{
    public class SimpleQueryForClients
    {
        public enum QueryOutputFormat
        {
            MOSAIK,
            WM_UIDS,
            UIDS,
            NEIGHBOR_COUNTS,
            APPEND_TO_RESPONSE,
            PREDICTED
        }

        public class EmitPredictions
        {
            public int Count { get; set; }
            public float Cutoff { get; set; }
            public UID64 IndexUID { get; set; }
            public IndexTypes IndexType { get; set; }
        }
    }

    public enum IndexTypes
    {
        All
    }

    public class Results
    {
    }

    public class UIDResults
    {
        public ReadOnlyArray<UID128> UIDs { get; set; }

        public static UIDResults FromResults(ReadOnlyArray<UID128> uids)
        {
            return new UIDResults { UIDs = uids };
        }
    }

    public class NeighborsSummaryResults
    {
    }

    public class SummaryResults
    {
    }

    public class PredictionResults
    {
    }
}
