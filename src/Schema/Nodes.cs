// Mosaik.Schema: nodes, parsed documents and the batched neighbor and added-by requests.
namespace Mosaik.Schema
{
    public class Node
    {
    }

    public class Document
    {
    }

    public class NeighborsRequest
    {
        public OutInfo[] Requests { get; set; }

        public class OutInfo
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

    public class AddedByAggregatedRequest
    {
        public Dictionary<UID128, UID128[]> TopicsAndNodes { get; set; }
    }

    public class AddedByResponse
    {
        /// <summary>
        /// Topic UID, then node UID, to the UIDs that added the node to the topic.
        /// </summary>
        public Dictionary<UID128, Dictionary<UID128, UID128[]>> AddedBy { get; set; }
    }
}
