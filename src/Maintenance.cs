/*
 * Reads the server's event counter keys and the numeric series for one counter, parsing a
 * line-based text response into rows of doubles.
 */
using Mosaik.Helpers;
using Tesserae;
using System.Linq;
using System.Threading.Tasks;

namespace Mosaik.API
{
    public static class Maintenance
    {
        public static Task<ReadOnlyArray<string>> EventCounterKeys() => REQ.New("graph", "events", "keys").GetAsync<ReadOnlyArray<string>>();

        /// <summary>
        /// time defaults to 0 and limitLogs to -1, and both are sent as strings.
        /// </summary>
        public async static Task<double[][]> EventCounter(string counter, long time = 0, int limitLogs = -1)
        {
            var res = await REQ.New("graph", "events", "counter").WithParameter("time", time.ToString()).WithParameter("key", counter).WithParameter("limitLogs", limitLogs.ToString()).WithoutProgressBar().GetAsync();
            // Lines split on CR or LF and fields on ';', with empty entries dropped, so
            // "1;2\n\n3;4" gives [[1,2],[3,4]]; a non-numeric field makes double.Parse throw.
            return res.Split(new[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries).Select(line => line.Split(new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries).Select(i => double.Parse(i)).ToArray()).ToArray();
        }
    }


}
