// Request and result types of the node graph calls (nodes.cs).
namespace Mosaik.Schema
{
    public class ExpandRequest
    {
    }

    public class ExpandResponse
    {
    }

    public class ExpandWithEdgesRequest
    {
    }

    public class ExpandResponseWithEdges
    {
    }

    public class NodeNeighborsSummary
    {
    }

    public class NodeOwners
    {
    }

    public class PathBetweenRequest
    {
    }
}
