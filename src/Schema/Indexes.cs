// Result types of the index calls (Indexes.cs).
namespace Mosaik.Schema
{
    public class IndexInfo : PlainObject
    {
    }

    public class IndexStatus : PlainObject
    {
    }

    public class IndexesStatus : PlainObject
    {
    }

    public class SimilarityIndexInfo : PlainObject
    {
    }
}
