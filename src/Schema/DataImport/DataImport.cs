// Request and result types of the import and alias calls (nodes.cs).
namespace Mosaik.Schema.DataImport
{
    /// <summary>
    /// Declares nothing itself, so the whole request travels in the inherited Fields dictionary.
    /// </summary>
    public class AddAliasesRequest : PlainObject
    {
    }

    public class AddEdgesRequest : PlainObject
    {
    }

    public class ImportResponse : PlainObject
    {
    }

    public class ImportEdgeResponse : PlainObject
    {
    }

    public class GetAliasesForNodeTypeRequest : PlainObject
    {
    }

    public class AliasesList : PlainObject
    {
    }

    public class NodesData : PlainObject
    {
    }

    /// <summary>
    /// Value, UID, Language and IgnoreCase are read into properties. Other fields of an alias stay
    /// in Fields.
    /// </summary>
    public class Alias : PlainObject
    {
        public string Value { get; set; }
        public UID128 UID { get; set; }
        public string Language { get; set; }
        public bool IgnoreCase { get; set; }
    }

    public class MergeNodesRequest : PlainObject
    {
        /// <summary>
        /// The only typed field; the rest of the request is carried in Fields.
        /// </summary>
        public ReadOnlyArray<UID128> ToMergeAndDelete { get; set; }
    }
}
