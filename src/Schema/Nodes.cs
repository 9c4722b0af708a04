// Mosaik.Schema: nodes, parsed documents and the batched neighbor and added-by requests.
namespace Mosaik.Schema
{
    public class Node : PlainObject
    {
    }

    public class Document : PlainObject
    {
    }

    public class NeighborsRequest : PlainObject
    {
        public OutInfo[] Requests { get; set; }

        public class OutInfo : PlainObject
        {
            public UID128 UID { get; set; }
            public string NodeType { get; set; }
            public string EdgeType { get; set; }

            /// <summary>
            /// The key a batched answer is stored under: UID, node type and edge type joined by '|'.
            /// </summary>
            public override string ToString() => $"{UID}|{NodeType}|{EdgeType}";
        }
    }

    public class AddedByAggregatedRequest : PlainObject
    {
        public Dictionary<UID128, UID128[]> TopicsAndNodes { get; set; }
    }

    public class AddedByResponse : PlainObject
    {
        /// <summary>
        /// Topic UID, then node UID, to the UIDs that added the node to the topic.
        /// </summary>
        public Dictionary<UID128, Dictionary<UID128, UID128[]>> AddedBy { get; set; }
    }
}
