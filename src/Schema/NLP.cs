// Request and result types of the NLP calls (NLP.cs).
namespace Mosaik.Schema
{
    public class LinkingIndexesInfo : PlainObject
    {
    }

    public class LinkingInfo : PlainObject
    {
    }

    public class ModelInfo : PlainObject
    {
    }

    public class NodeTypeAndField : PlainObject
    {
    }

    public class SearchLinkingInfo : PlainObject
    {
    }

    public class PipelineInfo : PlainObject
    {
        public string Name { get; set; }
    }
}
