/*
 * Sends the query to the desktop calculate endpoint as a POST, honoring the caller's cancellation
 * token, and returns the raw string reply.
 */
using Mosaik.Helpers;
using Mosaik.Schema;
using System.Threading;
using System.Threading.Tasks;

namespace Mosaik.API
{
    public static partial class Desktop
    {
        public static Task<string> Calculate(string query, CancellationToken token)
        {
            return REQ.New("desktop", "calculate")
                .WithCancellationToken(token)
                .WithParameter("query", query)
                .PostAsync();
        }
    }
}
