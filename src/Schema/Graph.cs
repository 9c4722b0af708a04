// Request and result types of the node graph calls (nodes.cs).
namespace Mosaik.Schema
{
    public class ExpandRequest : PlainObject
    {
    }

    public class ExpandResponse : PlainObject
    {
    }

    public class ExpandWithEdgesRequest : PlainObject
    {
    }

    public class ExpandResponseWithEdges : PlainObject
    {
    }

    public class NodeNeighborsSummary : PlainObject
    {
    }

    public class NodeOwners : PlainObject
    {
    }

    public class PathBetweenRequest : PlainObject
    {
    }
}
