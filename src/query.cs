using System.Linq;
using System.Threading.Tasks;
using Mosaik.Schema;
using UID;
using Tesserae;

namespace Mosaik.API
{
    /// <summary>
    /// Used to construct a Query to the server. The tasks returned from these methods
    /// are just there to provide composability. There is no actual asynchronous work being
    /// done at this level.
    /// </summary>
    public static class Query
    {
        public static Task<UIDResults> FromResults(ReadOnlyArray<UID128> uids)
        {
            // This wraps results that are already known into a finished task, so they can be
            // composed with queries that do real work.
            return Task.FromResult(UIDResults.FromResults(uids));
        }

        public static SimpleQueryBuilder StartAt(params UID128[] uids)
        {
            return new SimpleQueryBuilder(uids);
        }

        public static SimpleQueryBuilder StartAt(ReadOnlyArray<UID128> uids)
        {
            return new SimpleQueryBuilder(uids.ToArray());
        }

        public static SimpleQueryBuilder StartAt(string nodeType, params string[] keys)
        {
            return new SimpleQueryBuilder(nodeType, keys);
        }

        public static SimpleQueryBuilder StartAtTargetQuery()
        {
            // The builder starts with null UIDs; the start comes from the target query instead.
            return new SimpleQueryBuilder(null).StartAtTargetQuery();
        }
    }
}
