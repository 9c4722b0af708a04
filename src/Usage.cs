/*
 * Read-only calls that fetch search and usage statistics: today's stats, per-query figures over a
 * chosen number of days, and weekly series. Each one builds a GET request under "usage" and
 * deserializes the reply into QueryStats or a dictionary keyed by string. Only the per-query calls
 * take an argument, which is sent as the "days" parameter.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Mosaik.Helpers;
using Mosaik.Schema;


namespace Mosaik.API
{
    public static class Usage
    {
        public static Task<QueryStats> GetTodayStats()
        {
            return
                REQ
                    .New("usage", "stats", "today")
                    .GetAsync<QueryStats>();
        }

        /// <returns>The query counts by query as a dictionary so that the counts can be retrieved via
        /// query.query</returns>
        public static Task<Dictionary<string, float>> GetQueryCounts(int days)
        {
            // Days is sent as its decimal string, so 30 becomes "30". There is no range check, so
            // zero or a negative value is passed through unchanged.
            return
                REQ
                    .New("usage", "searches", "counts-per-query")
                    .WithParameter("days", days.ToString())
                    .GetAsync<Dictionary<string, float>>();
        }

        /// <returns>The ratios of no result queries by query as a dictionary</returns>
        public static Task<Dictionary<string, float>> GetNoResultsCounts(int days)
        {
            // Takes the same days parameter as GetQueryCounts, with the path extended by
            // "no-results".
            return
                REQ
                    .New("usage", "searches", "counts-per-query", "no-results")
                    .WithParameter("days", days.ToString())
                    .GetAsync<Dictionary<string, float>>();
        }

        /// <returns>The page counts by query as a dictionary so that the counts can be retrieved via
        /// query.query</returns>
        public static Task<Dictionary<string, float>> GetQueryPages(int days)
        {
            // Uses the same days handling as the count calls but reads pages-per-query.
            return
                REQ
                    .New("usage", "searches", "pages-per-query")
                    .WithParameter("days", days.ToString())
                    .GetAsync<Dictionary<string, float>>();
        }

        public static Task<Dictionary<string, int>> GetQueriesByWeek()
        {
            // The weekly series return integer values keyed by string, unlike the float values of
            // the per-query calls.
            return REQ
                .New("usage", "stats", "queries", "byweek")
                .GetAsync<Dictionary<string, int>>();
        }

        public static Task<Dictionary<string, int>> GetClicksByWeek()
        {
            return REQ
                .New("usage", "stats", "clicks", "byweek")
                .GetAsync<Dictionary<string, int>>();
        }

        public static Task<Dictionary<string, int>> GetUserSearchesByWeek()
        {
            // Unlike the two weekly calls above, this path sits under "searches" rather than
            // "stats".
            return REQ
                .New("usage", "searches", "usersbyweek")
                .GetAsync<Dictionary<string, int>>();
        }

        public static Task<Dictionary<string, Dictionary<string, int>>> GetOpenedResultsByTypeByWeek()
        {
            // Returns a two-level dictionary of integer counts, where the other weekly calls
            // return a flat one.
            return REQ
                .New("usage", "stats", "opened-results", "byweek")
                .GetAsync<Dictionary<string, Dictionary<string, int>>>();
        }
    }
}
