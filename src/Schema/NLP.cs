// Request and result types of the NLP calls (NLP.cs).
namespace Mosaik.Schema
{
    public class LinkingIndexesInfo
    {
    }

    public class LinkingInfo
    {
    }

    public class ModelInfo
    {
    }

    public class NodeTypeAndField
    {
    }

    public class SearchLinkingInfo
    {
    }

    public class PipelineInfo
    {
        public string Name { get; set; }
    }
}
