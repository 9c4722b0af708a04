// Result types of the index calls (Indexes.cs).
namespace Mosaik.Schema
{
    public class IndexInfo
    {
    }

    public class IndexStatus
    {
    }

    public class IndexesStatus
    {
    }

    public class SimilarityIndexInfo
    {
    }
}
