/*
 * Collects a graph query and posts it as the server's "query" request when GetAsync runs. The
 * output format and the emitResults flag go out as parameters, and the stored start point, count
 * and prediction setting go in the body. One constructor sets the start as an array of UIDs, the
 * other as a node type with keys. The start fields that the chosen constructor doesn't set stay
 * null but are still put in the body.
 */
using Mosaik.Helpers;

namespace Mosaik.Schema
{
    /// <summary>
    /// Holds a graph query (where it starts, how many to take, what to predict) and sends it to the
    /// server when one of the GetAsync calls runs.
    /// </summary>
    public class SimpleQueryBuilder
    {
        private readonly UID128[] _startAtUIDs;
        private readonly string _startAtNodeType;
        private readonly string[] _startAtKeys;
        private bool _startAtTargetQuery;
        /// <summary>
        /// Stays null until Take is called, and a null count is put in the body as it is.
        /// </summary>
        private int? _take;
        private SimpleQueryForClients.EmitPredictions _predict;

        public SimpleQueryBuilder(UID128[] uids)
        {
            _startAtUIDs = uids;
        }

        public SimpleQueryBuilder(string nodeType, string[] keys)
        {
            _startAtNodeType = nodeType;
            _startAtKeys = keys;
        }

        public SimpleQueryBuilder StartAtTargetQuery()
        {
            _startAtTargetQuery = true;
            return this;
        }

        public SimpleQueryBuilder Take(int count)
        {
            _take = count;
            return this;
        }

        public void SetPredict(SimpleQueryForClients.EmitPredictions predict)
        {
            _predict = predict;
        }

        public Task<T> GetAsync<T>(SimpleQueryForClients.QueryOutputFormat format, bool emitResults)
        {
            // GetAsync reads the fields without clearing them, so the same builder can be sent
            // again. emitResults goes out as lowercase "true" or "false", not as bool.ToString's
            // "True". format goes out as the enum member's name.
            return REQ.New("query")
                      .WithParameter("format", format.ToString())
                      .WithParameter("emitResults", emitResults ? "true" : "false")
                      .WithBody(new
                      {
                          StartAtUIDs = _startAtUIDs,
                          StartAtNodeType = _startAtNodeType,
                          StartAtKeys = _startAtKeys,
                          StartAtTargetQuery = _startAtTargetQuery,
                          Take = _take,
                          Predict = _predict
                      })
                      .PostAsync<T>();
        }
    }
}
