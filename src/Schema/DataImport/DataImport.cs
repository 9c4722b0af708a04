// Request and result types of the import and alias calls (nodes.cs).
namespace Mosaik.Schema.DataImport
{
    public class AddAliasesRequest
    {
    }

    public class AddEdgesRequest
    {
    }

    public class ImportResponse
    {
    }

    public class ImportEdgeResponse
    {
    }

    public class GetAliasesForNodeTypeRequest
    {
    }

    public class AliasesList
    {
    }

    public class NodesData
    {
    }

    public class Alias
    {
        public string Value { get; set; }
        public UID128 UID { get; set; }
        public string Language { get; set; }
        public bool IgnoreCase { get; set; }
    }

    public class MergeNodesRequest
    {
        public ReadOnlyArray<UID128> ToMergeAndDelete { get; set; }
    }
}
