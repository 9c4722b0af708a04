// Mosaik.Schema: graph query options and the result shapes a query is read into.
namespace Mosaik.Schema
{
    public class SimpleQueryForClients
    {
        /// <summary>
        /// Numbered in declaration order from MOSAIK at 0 to PREDICTED at 5.
        /// </summary>
        public enum QueryOutputFormat
        {
            MOSAIK,
            WM_UIDS,
            UIDS,
            NEIGHBOR_COUNTS,
            APPEND_TO_RESPONSE,
            PREDICTED
        }

        public class EmitPredictions : PlainObject
        {
            /// <summary>
            /// Count, Cutoff, IndexUID and IndexType are typed; other fields of the options stay in
            /// Fields.
            /// </summary>
            public int Count { get; set; }
            public float Cutoff { get; set; }
            public UID64 IndexUID { get; set; }
            public IndexTypes IndexType { get; set; }
        }
    }

    public enum IndexTypes
    {
        /// <summary>
        /// All is the only member and has the value 0, so a default IndexTypes is All.
        /// </summary>
        All
    }

    public class Results : PlainObject
    {
    }

    public class UIDResults : PlainObject
    {
        public ReadOnlyArray<UID128> UIDs { get; set; }

        /// <summary>
        /// Sets UIDs to the given array; no other field is filled in.
        /// </summary>
        public static UIDResults FromResults(ReadOnlyArray<UID128> uids)
        {
            return new UIDResults { UIDs = uids };
        }
    }

    public class NeighborsSummaryResults : PlainObject
    {
    }

    public class SummaryResults : PlainObject
    {
    }

    public class PredictionResults : PlainObject
    {
    }
}
