/*
 * Batches client-side lookups into a few combined server calls. The lookups cover node labels,
 * node types, file page counts, edge counts, neighbor lists and counts, "added by" lists and
 * blobs. Each public call first checks a session-storage cache where one exists, then stores its
 * callback in a per-kind pending collection and arms one shared browser timer. Callers asking for
 * the same key before the flush get one wrapper callback, so a single server entry answers all of
 * them. When the timer fires, ActuallyTriggerDelayedTasksIfRequired swaps out each non-empty
 * pending collection, sends one batched request per kind (one request per blob), and routes each
 * result back to its callback. The nested UserSignals class counts usage signals separately and
 * sends them after five quiet seconds.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using static H5.Core.dom;
using H5.Newtonsoft.Json;

using UID;
using Tesserae;
using Mosaik.Core;
using Mosaik.Schema;
using Mosaik.Helpers;
using Mosaik.Views;

namespace Mosaik.API
{
    public static class Aggregated
    {
        #region Global API Helper for PushState
        // API calls are aggregated per 250ms into single POST calls.
        private static double debounce = 0;
        /// <summary>
        /// Each plain call cancels and restarts the countdown, so a steady stream of new requests
        /// delays the flush. For example, calls at 0, 100 and 200 ms flush at 450 ms. With
        /// onlyIfNotPending, an already armed timer is left alone, so merging into an existing
        /// entry does not postpone the batch.
        /// </summary>
        private static void TriggerDelayedTaskIfRequired(int delay = 250, bool onlyIfNotPending = false)
        {
            if (onlyIfNotPending && debounce != 0) return;

            window.clearTimeout(debounce);
            debounce = window.setTimeout(_ =>
            {
                ActuallyTriggerDelayedTasksIfRequired();
            }, delay);
        }
        #endregion

        #region Label
        /// <summary>
        /// A queued single-node label lookup. Field may name several fields separated by '|', which
        /// the flush tries in order. Cache controls whether a non-empty result is written to
        /// session storage. CallbackOnNull controls whether Action is also called with an empty or
        /// null result.
        /// </summary>
        private sealed class LabelRequest
        {
            public string Field;
            public Action<string> Action;
            public bool Cache;
            public bool CallbackOnNull;

            public LabelRequest(string field, Action<string> action, bool cache, bool callbackOnNull)
            {
                Field = field;
                Action = action;
                Cache = cache;
                CallbackOnNull = callbackOnNull;
            }
        }

        #region Caching Labels

        /// <summary>
        /// A hit needs a stored, non-empty value that does not look like a UID. A cached label that
        /// is just a UID string counts as a miss, so that label is fetched again.
        /// </summary>
        public static bool TryGetCachedLabel(UID128 nodeUID, out string label)
            => (SessionStorage.TryGet($"label-{nodeUID}", out label) && !string.IsNullOrEmpty(label) && !UID128.LooksValid(label));
        public static bool TryGetCustomCachedLabel(UID128 nodeUID, out string label)
            => (SessionStorage.TryGet($"label-c-{nodeUID}", out label) && !string.IsNullOrEmpty(label) && !UID128.LooksValid(label));
        /// <summary>
        /// The value is stored by SetCachedCustomColorAndIcon as "color§icon" and split at the
        /// first '§' only. For example, "red§star" gives color "red" and icon "star", and any
        /// further '§' stays inside the icon.
        /// </summary>
        public static bool TryGetCustomCachedColorAndIcon(UID128 nodeUID, out string color, out string icon)
        {
            if (SessionStorage.TryGet($"label-ic-{nodeUID}", out string v) && !string.IsNullOrEmpty(v))
            {
                var parts = v.Split(new char[] { '§' }, 2);
                color = parts[0];
                icon = parts[1];
                return true;
            }
            else
            {
                icon = color = null;
                return false;
            }
        }
        public static void SetCachedLabel(UID128 nodeUID, string label)
            => SessionStorage.Set($"label-{nodeUID}", label);
        public static void SetCachedCustomLabel(UID128 nodeUID, string label)
            => SessionStorage.Set($"label-c-{nodeUID}", label);
        public static void SetCachedCustomColorAndIcon(UID128 nodeUID, string color, string icon)
            => SessionStorage.Set($"label-ic-{nodeUID}", $"{color}§{icon}");
        /// <summary>
        /// Removes the plain, custom and color/icon entries for the node, so the next label lookup
        /// for it misses the cache and goes to the server.
        /// </summary>
        public static void ClearCachedLabel(UID128 nodeUID)
        {
            SessionStorage.Delete($"label-{nodeUID}");
            SessionStorage.Delete($"label-c-{nodeUID}");
            SessionStorage.Delete($"label-ic-{nodeUID}");
        }

        #endregion

        #region Pending Labels

        /// <summary>
        /// A plain list, not keyed by node. Two identical batches are sent side by side rather than
        /// merged. Only GetMultipleNodeLabelsAsync adds to it.
        /// </summary>
        private static List<ManyLabelRequest> _pendingManyFieldsRequests = new List<ManyLabelRequest>();

        /// <summary>
        /// Cache hits go straight into results. All misses become one ManyLabelRequest, and the
        /// task completes once the flush has merged the server labels into the same dictionary. The
        /// field "UID" never touches the server. Nodes with no non-empty label from the server are
        /// absent from the returned dictionary. When every node is cached, the method returns
        /// without queuing anything.
        /// </summary>
        public static async Task<Dictionary<UID128, string>> GetMultipleNodeLabelsAsync(UID128[] nodeUIDs, string field, bool shouldCache = true)
        {
            if (field == "UID")
            {
                return nodeUIDs.ToDictionary(uid => uid, uid => (string)uid);
            }

            var results = new Dictionary<UID128, string>();
            var uidsThatRequireServerCall = new HashSet<UID128>();
            var tcs = new TaskCompletionSource<Dictionary<UID128, string>>();
            foreach (var uid in nodeUIDs)
            {
                if (shouldCache && TryGetCachedLabel(uid, out string lbl))
                {
                    results[uid] = lbl;
                }
                else
                {
                    uidsThatRequireServerCall.Add(uid);
                }
            }
            if (uidsThatRequireServerCall.Any())
            {
                // Runs during the flush, after the batched POST. The flush passes only non-empty
                // labels, so each one it receives can be cached as is.
                var request = new ManyLabelRequest(uidsThatRequireServerCall.ToArray(), field, serverResults =>
                {
                    foreach (var g in serverResults)
                    {
                        results[g.Key] = g.Value;
                        if (shouldCache)
                        {
                            SetCachedLabel(g.Key, g.Value);
                        }
                    }

                    tcs.SetResult(results);
                });
                _pendingManyFieldsRequests.Add(request);
                TriggerDelayedTaskIfRequired();
                return await tcs.Task;
            }

            return results;
        }

        private sealed class ManyLabelRequest
        {
            public UID128[] UIDs;
            public string Field;
            public Action<Dictionary<UID128, string>> OnDone;

            public ManyLabelRequest(UID128[] uids, string field, Action<Dictionary<UID128, string>> onDone)
            {
                UIDs = uids;
                Field = field;
                OnDone = onDone;
            }
        }

        /// <summary>
        /// One entry per node. A later request for a node already waiting replaces the entry with a
        /// wrapper that calls both callbacks. The newest request's Field and Cache are then the
        /// ones sent and used, and every merged caller receives that result.
        /// </summary>
        private static Dictionary<UID128, LabelRequest> _pendingLabelsRequests = new Dictionary<UID128, LabelRequest>();

        /// <summary>
        /// Throws ArgumentNullException for a null, empty or whitespace field. "UID" and cache hits
        /// answer synchronously, before this method returns. Anything else waits for the next
        /// flush.
        /// </summary>
        public static void GetNodeLabel(UID128 nodeUID, string field, Action<string> onResult, bool shouldCache = true, bool callbackOnNull = false)
        {
            if (string.IsNullOrWhiteSpace(field)) throw new ArgumentNullException("field for nodeUID " + nodeUID);
            if (field == "UID")
            {
                onResult((string)nodeUID);
                return;
            }
            if (shouldCache && TryGetCachedLabel(nodeUID, out string lbl))
            {
                onResult(lbl);
                return;
            }

            LabelRequest previousOnResult;
            if (_pendingLabelsRequests.TryGetValue(nodeUID, out previousOnResult))
            {
                // The wrapper is registered with callbackOnNull true, so the flush always calls
                // it. It then filters for each caller: each one receives an empty result only if
                // it asked for one.
                _pendingLabelsRequests[nodeUID] = new LabelRequest(field, l =>
                {
                    if (callbackOnNull || !string.IsNullOrEmpty(l))
                    {
                        onResult(l);
                    }
                    if (previousOnResult.CallbackOnNull || !string.IsNullOrEmpty(l))
                    {
                        previousOnResult.Action(l);
                    }
                }, shouldCache, callbackOnNull: true);
                // A timer is already armed for the existing entry. Leaving it running means the
                // earlier caller does not wait longer because of the merge.
                TriggerDelayedTaskIfRequired(onlyIfNotPending: true);
            }
            else
            {
                _pendingLabelsRequests.Add(nodeUID, new LabelRequest(field, onResult, shouldCache, callbackOnNull));
                TriggerDelayedTaskIfRequired();
            }
        }

        /// <summary>
        /// Passes callbackOnNull true so the task completes even when no label is found; the result
        /// may then be null or empty. On a cache hit the task is already complete when returned.
        /// </summary>
        public static Task<string> GetNodeLabelAsync(UID128 nodeUID, string fieldName, bool shouldCache = true)
        {
            var tcs = new TaskCompletionSource<string>();
            GetNodeLabel(nodeUID, fieldName, label => tcs.SetResult(label), shouldCache: shouldCache, callbackOnNull: true);
            return tcs.Task;
        }

        /// <summary>
        /// Uses the same per-node pending map as GetNodeLabel, so these lookups share its flush and
        /// merge with single-node lookups. Cache hits invoke onResult synchronously before anything
        /// is queued. New entries use callbackOnNull false, so onResult runs only for nodes whose
        /// label was found.
        /// </summary>
        public static void GetMultipleNodeLabels(UID128[] nodeUIDs, string field, Action<UID128, string> onResult, bool shouldCache = true)
        {
            if (field == "UID")
            {
                foreach (var nodeUID in nodeUIDs)
                {
                    onResult(nodeUID, (string)nodeUID);
                }
                return;
            }

            var uidsThatRequireServerCall = new List<UID128>();
            foreach (var nodeUID in nodeUIDs)
            {
                if (shouldCache && TryGetCachedLabel(nodeUID, out string lbl))
                {
                    onResult(nodeUID, lbl);
                }
                else
                {
                    uidsThatRequireServerCall.Add(nodeUID);
                }
            }
            foreach (var nodeUID in uidsThatRequireServerCall)
            {
                LabelRequest previousOnResult;
                if (_pendingLabelsRequests.TryGetValue(nodeUID, out previousOnResult))
                {
                    // The chained entry keeps the earlier caller's callbackOnNull. An empty result
                    // reaches only that caller, and only if it asked for it.
                    _pendingLabelsRequests[nodeUID] = new LabelRequest(field, lbl =>
                    {
                        if (!string.IsNullOrEmpty(lbl)) onResult(nodeUID, lbl);
                        previousOnResult.Action(lbl);
                    }, shouldCache, previousOnResult.CallbackOnNull);
                }
                else
                {
                    _pendingLabelsRequests.Add(nodeUID, new LabelRequest(field, lbl =>
                    {
                        onResult(nodeUID, lbl);
                    }, shouldCache, false));
                }
            }
            // This is called even when every node was a cache hit. In that case the flush finds
            // nothing new to send unless other requests are pending.
            TriggerDelayedTaskIfRequired();
        }

        #endregion

        #endregion

        #region Node Types

        #region Caching Node Types

        /// <summary>
        /// Unlike the label cache, any stored value counts as a hit, including an empty one.
        /// </summary>
        private static bool TryGetCachedType(UID128 nodeUID, out string type)
            => SessionStorage.TryGet($"type-{nodeUID}", out type);

        private static void SetCachedType(UID128 nodeUID, string type)
            => SessionStorage.Set($"type-{nodeUID}", type);

        #endregion

        #region Pending Node Types

        private static Dictionary<UID128, NodeTypeRequest> _pendingNodeTypeRequests = new Dictionary<UID128, NodeTypeRequest>();

        /// <summary>
        /// The request body with a single UIDs array. The page-count batch reuses it.
        /// </summary>
        [H5.ObjectLiteral]
        private sealed class NodeTypesRequest
        {
            public ReadOnlyArray<UID128> UIDs { get; set; }
        }

        /// <summary>
        /// A cache hit answers synchronously. Otherwise the request is merged per node like labels.
        /// The merged entry keeps only the newest caller's onFailedToRetrieve; the earlier success
        /// callback is chained, but the earlier failure callback is not.
        /// </summary>
        public static void GetNodeType(UID128 nodeUID, Action<string> onResult, Action onFailedToRetrieve = null)
        {
            if (TryGetCachedType(nodeUID, out string type))
            {
                onResult(type);
            }
            else
            {
                if (_pendingNodeTypeRequests.TryGetValue(nodeUID, out NodeTypeRequest previousOnResult))
                {
                    _pendingNodeTypeRequests[nodeUID] = new NodeTypeRequest(l =>
                    {
                        onResult(l);
                        previousOnResult.OnSuccess(l);
                    }, onFailedToRetrieve);
                    TriggerDelayedTaskIfRequired(onlyIfNotPending: true);
                }
                else
                {
                    _pendingNodeTypeRequests.Add(nodeUID, new NodeTypeRequest(onResult, onFailedToRetrieve));
                    TriggerDelayedTaskIfRequired();
                }
            }
        }

        /// <summary>
        /// The failure callback turns a missing or null type into an exception on the returned
        /// task.
        /// </summary>
        public static Task<string> GetNodeTypeAsync(UID128 nodeUID)
        {
            var tcs = new TaskCompletionSource<string>();
            GetNodeType(nodeUID, view => tcs.SetResult(view), () => tcs.SetException(new Exception("Unable to identify view for Node UID " + nodeUID)));
            return tcs.Task;
        }

        /// <summary>
        /// Null or empty input returns an empty dictionary without any request. All lookups are
        /// started before the first await, so they land in the same pending batch. If any lookup
        /// fails, Task.WhenAll throws.
        /// </summary>
        public static async Task<Dictionary<UID128, string>> GetNodesTypesAsync(UID128[] nodesUID)
        {
            var dict = new Dictionary<UID128, string>();
            if (nodesUID != null && nodesUID.Any())
            {
                var results = nodesUID.Select(uid => new { UID = uid, NodeTypeRetrievalTask = GetNodeTypeAsync(uid) }).ToArray();
                await Task.WhenAll(results.Select(entry => entry.NodeTypeRetrievalTask));
                foreach (var entry in results)
                    dict[entry.UID] = entry.NodeTypeRetrievalTask.Result;
            }
            return dict;
        }

        private sealed class NodeTypeRequest
        {
            public Action<string> OnSuccess { get; }
            public Action OnFailure { get; }
            public NodeTypeRequest(Action<string> onSuccess, Action onFailure)
            {
                OnSuccess = onSuccess;
                OnFailure = onFailure;
            }
        }

        #endregion

        #endregion

        #region Pages

        /// <summary>
        /// One entry per file UID. Merging works as for labels: the newest callback wraps the
        /// previous one.
        /// </summary>
        private static Dictionary<UID128, PageRequest> _pendingPagesRequests = new Dictionary<UID128, PageRequest>();

        private sealed class PageRequest
        {
            public UID128 UID;
            public Action<FilePagesResponse> Action;
            public PageRequest(UID128 uid, Action<FilePagesResponse> action)
            {
                Action = action;
                UID = uid;
            }
        }

        /// <summary>
        /// There is no failure path. The task completes only when the batch response holds a
        /// non-null entry for this file.
        /// </summary>
        public static Task<FilePagesResponse> GetFilePagesCountAsync(UID128 fileUID)
        {
            var tcs = new TaskCompletionSource<FilePagesResponse>();
            GetFilePagesCount(fileUID, response => tcs.SetResult(response));
            return tcs.Task;
        }

        public static void GetFilePagesCount(UID128 fileUID, Action<FilePagesResponse> onResult)
        {
            var request = new PageRequest(fileUID, onResult);
            if (_pendingPagesRequests.TryGetValue(fileUID, out PageRequest previousOnResult))
            {
                _pendingPagesRequests[fileUID] = new PageRequest(fileUID, l =>
                {
                    onResult(l);
                    previousOnResult.Action(l);
                });
                TriggerDelayedTaskIfRequired(onlyIfNotPending: true);
            }
            else
            {
                _pendingPagesRequests[fileUID] = request;
                TriggerDelayedTaskIfRequired();
            }
        }

        #endregion

        #region Edges

        /// <summary>
        /// One entry per node UID. The flush answers only nodes present in the edge-count result.
        /// </summary>
        private static Dictionary<UID128, EdgeCountRequest> _pendingEdgeCountRequests = new Dictionary<UID128, EdgeCountRequest>();

        private sealed class EdgeCountRequest
        {
            public Action<int> Action;
            public EdgeCountRequest(Action<int> action)
            {
                Action = action;
            }
        }

        /// <summary>
        /// Completes only when the batch result contains this node.
        /// </summary>
        public static Task<int> GetNodeEdgeCountAsync(UID128 nodeUID)
        {
            var tcs = new TaskCompletionSource<int>();
            GetNodeEdgeCount(nodeUID, result => tcs.SetResult(result));
            return tcs.Task;
        }

        public static void GetNodeEdgeCount(UID128 nodeUID, Action<int> onResult)
        {
            var request = new EdgeCountRequest(onResult);
            if (_pendingEdgeCountRequests.TryGetValue(nodeUID, out EdgeCountRequest previousOnResult))
            {
                _pendingEdgeCountRequests[nodeUID] = new EdgeCountRequest(l =>
                {
                    onResult(l);
                    previousOnResult.Action(l);
                });
                TriggerDelayedTaskIfRequired(onlyIfNotPending: true);
            }
            else
            {
                _pendingEdgeCountRequests[nodeUID] = request;
                TriggerDelayedTaskIfRequired();
            }
        }

        #endregion

        #region Flatbuffer optimized http calls (Much smaller payloads)

        #region Neighbors

        /// <summary>
        /// Keyed by the string form of the request's OutInfo, so only requests that agree on node,
        /// node type and edge type are merged. The flush looks up results under this same string.
        /// </summary>
        private static Dictionary<string, NeighborRequest> _pendingNeighborRequests = new Dictionary<string, NeighborRequest>();

        private sealed class NeighborRequest
        {
            /// <summary>
            /// The descriptor sent to the server; its string form is also the pending key.
            /// </summary>
            public NeighborsRequest.OutInfo OutInfo;
            public Action<ReadOnlyArray<UID128>> Action;
            public NeighborRequest(UID128 uid, string targetNodeType, string targetEdgeType, Action<ReadOnlyArray<UID128>> action)
            {
                Action = action;
                OutInfo = new NeighborsRequest.OutInfo { UID = uid, NodeType = targetNodeType, EdgeType = targetEdgeType };
            }
        }

        public static Task<ReadOnlyArray<UID128>> GetNodeNeighborsAsync(UID128 nodeUID, string nodeType, string edgeType)
        {
            var tcs = new TaskCompletionSource<ReadOnlyArray<UID128>>();
            GetNodeNeighbors(nodeUID, nodeType, edgeType, result => tcs.SetResult(result));
            return tcs.Task;
        }

        public static Task<ReadOnlyArray<UID128>> GetNodeNeighborsAsync(UID128 nodeUID, string[] nodeTypes, string edgeType)
        {
            var tcs = new TaskCompletionSource<ReadOnlyArray<UID128>>();
            GetNodeNeighbors(nodeUID, nodeTypes, edgeType, result => tcs.SetResult(result));
            return tcs.Task;
        }

        /// <summary>
        /// On a merge, the replacement carries the same OutInfo, because node, type and edge type
        /// are what produced the matching key.
        /// </summary>
        public static void GetNodeNeighbors(UID128 nodeUID, string nodeType, string edgeType, Action<ReadOnlyArray<UID128>> onResult)
        {
            var request = new NeighborRequest(nodeUID, nodeType, edgeType, onResult);
            var key = request.OutInfo.ToString();
            if (_pendingNeighborRequests.TryGetValue(key, out NeighborRequest previousOnResult))
            {
                _pendingNeighborRequests[key] = new NeighborRequest(nodeUID, nodeType, edgeType, l =>
                {
                    onResult(l);
                    previousOnResult.Action(l);
                });
                TriggerDelayedTaskIfRequired(onlyIfNotPending: true);
            }
            else
            {
                _pendingNeighborRequests[key] = request;
                TriggerDelayedTaskIfRequired();
            }
        }

        /// <summary>
        /// Joins the node types with ';' into one NodeType, so order matters for merging. For
        /// example, ["A","B"] gives "A;B" and ["B","A"] gives "B;A", which are two separate pending
        /// entries.
        /// </summary>
        public static void GetNodeNeighbors(UID128 nodeUID, string[] nodeTypes, string edgeType, Action<ReadOnlyArray<UID128>> onResult)
        {
            var nodeType = string.Join(";", nodeTypes);
            var request = new NeighborRequest(nodeUID, nodeType, edgeType, onResult);
            var key = request.OutInfo.ToString();
            if (_pendingNeighborRequests.TryGetValue(key, out NeighborRequest previousOnResult))
            {
                _pendingNeighborRequests[key] = new NeighborRequest(nodeUID, nodeType, edgeType, l =>
                {
                    onResult(l);
                    previousOnResult.Action(l);
                });
                TriggerDelayedTaskIfRequired(onlyIfNotPending: true);
            }
            else
            {
                _pendingNeighborRequests[key] = request;
                TriggerDelayedTaskIfRequired();
            }
        }

        #endregion

        #region Neighbors Count

        /// <summary>
        /// Shared by GetNeighborCount and IsNeighborOf, keyed the same way as the neighbor-list
        /// map.
        /// </summary>
        private static Dictionary<string, NeighborCountRequest> _pendingNeighborCountRequests = new Dictionary<string, NeighborCountRequest>();

        private sealed class NeighborCountRequest
        {
            public NeighborsRequest.OutInfo OutInfo;
            public Action<int> Action;
            public NeighborCountRequest(UID128 uid, string targetNodeType, string targetEdgeType, Action<int> action)
            {
                Action = action;
                OutInfo = new NeighborsRequest.OutInfo { UID = uid, NodeType = targetNodeType, EdgeType = targetEdgeType };
            }
        }

        public static Task<int> GetNeighborCountAsync(UID128 nodeUID, string nodeType, string edgeType)
        {
            var tcs = new TaskCompletionSource<int>();
            GetNeighborCount(nodeUID, nodeType, edgeType, result => tcs.SetResult(result));
            return tcs.Task;
        }

        public static void GetNeighborCount(UID128 nodeUID, string nodeType, string edgeType, Action<int> onResult)
        {
            var request = new NeighborCountRequest(nodeUID, nodeType, edgeType, onResult);
            var key = request.OutInfo.ToString();
            if (_pendingNeighborCountRequests.TryGetValue(key, out NeighborCountRequest previousOnResult))
            {
                _pendingNeighborCountRequests[key] = new NeighborCountRequest(nodeUID, nodeType, edgeType, l =>
                {
                    onResult(l);
                    previousOnResult.Action(l);
                });
                TriggerDelayedTaskIfRequired(onlyIfNotPending: true);
            }
            else
            {
                _pendingNeighborCountRequests[key] = request;
                TriggerDelayedTaskIfRequired();
            }
        }

        /// <summary>
        /// Sends the target node's UID string as the node type, with a null edge type, and reports
        /// count &gt; 0. Because it shares the count map, a GetNeighborCount with the same
        /// arguments merges with it. The wrapper passes the raw count to the earlier callback, so
        /// an earlier IsNeighborOf applies its own &gt; 0 test.
        /// </summary>
        public static void IsNeighborOf(UID128 nodeUID, UID128 targetNodeUID, Action<bool> onResult)
        {
            var targetNodeTypeStr = targetNodeUID.ToString();
            var request = new NeighborCountRequest(nodeUID, targetNodeTypeStr, null, count => onResult(count > 0));
            var key = request.OutInfo.ToString();
            if (_pendingNeighborCountRequests.TryGetValue(key, out NeighborCountRequest previousOnResult))
            {
                _pendingNeighborCountRequests[key] = new NeighborCountRequest(nodeUID, targetNodeTypeStr, null, l =>
                {
                    onResult(l > 0);
                    previousOnResult.Action(l);
                });
                TriggerDelayedTaskIfRequired(onlyIfNotPending: true);
            }
            else
            {
                _pendingNeighborCountRequests[key] = request;
                TriggerDelayedTaskIfRequired();
            }
        }

        #endregion

        #region Added By

        /// <summary>
        /// Keyed by the topic UID string followed directly by the node UID string.
        /// </summary>
        private static Dictionary<string, AddedByRequest> _pendingAddedByRequests = new Dictionary<string, AddedByRequest>();

        private sealed class AddedByRequest
        {
            public UID128 TopicUID { get; }
            public UID128 NodeUID { get; }
            public Action<ReadOnlyArray<UID128>> OnSuccess { get; }
            public AddedByRequest(UID128 topicUID, UID128 nodeUID, Action<ReadOnlyArray<UID128>> onSuccess)
            {
                OnSuccess = onSuccess;
                TopicUID = topicUID;
                NodeUID = nodeUID;
            }
        }

        public static Task<ReadOnlyArray<UID128>> GetAddedByAsync(UID128 topicUID, UID128 nodeUID)
        {
            var tcs = new TaskCompletionSource<ReadOnlyArray<UID128>>();
            GetAddedBy(topicUID, nodeUID, response => tcs.SetResult(response));
            return tcs.Task;
        }

        /// <summary>
        /// Unlike most other kinds, this restarts the countdown even when merging into an existing
        /// entry.
        /// </summary>
        private static void GetAddedBy(UID128 topicUID, UID128 nodeUID, Action<ReadOnlyArray<UID128>> onResult)
        {
            var key = $"{topicUID}{nodeUID}";
            if (_pendingAddedByRequests.TryGetValue(key, out AddedByRequest previousOnResult))
            {
                _pendingAddedByRequests[key] = new AddedByRequest(topicUID, nodeUID, l =>
                {
                    onResult(l);
                    previousOnResult.OnSuccess(l);
                });
            }
            else
            {
                _pendingAddedByRequests[key] = new AddedByRequest(topicUID, nodeUID, onResult);
            }
            TriggerDelayedTaskIfRequired();
        }

        #endregion

        #region Get Blob

        /// <summary>
        /// Keyed by a caller-supplied string. Callers using the same key before a flush share one
        /// download, made with the newest caller's REQ.
        /// </summary>
        private static Dictionary<string, GetBlobRequest> _pendingGetBlobRequests = new Dictionary<string, GetBlobRequest>();

        private sealed class GetBlobRequest
        {
            public REQ Request { get; }
            public Action<Blob> OnSuccess { get; }
            public GetBlobRequest(REQ request, Action<Blob> onSuccess)
            {
                OnSuccess = onSuccess;
                Request = request;
            }
        }

        /// <summary>
        /// There is no failure path. If the download throws, the task never completes.
        /// </summary>
        public static Task<Blob> GetBlobAsync(string key, REQ request)
        {
            var tcs = new TaskCompletionSource<Blob>();
            GetBlob(key, request, response => tcs.SetResult(response));
            return tcs.Task;
        }

        private static void GetBlob(string key, REQ request, Action<Blob> onResult)
        {
            if (_pendingGetBlobRequests.TryGetValue(key, out GetBlobRequest previousOnResult))
            {
                _pendingGetBlobRequests[key] = new GetBlobRequest(request, blob =>
                {
                    onResult(blob);
                    previousOnResult.OnSuccess(blob);
                });
            }
            else
            {
                _pendingGetBlobRequests[key] = new GetBlobRequest(request, onResult);
            }
            TriggerDelayedTaskIfRequired();
        }

        #endregion

        #endregion

        #region Fire & Forget Stuff

        /// <summary>
        /// Resets debounce first, so any request queued while this runs arms a new timer. Each
        /// block swaps its collection for an empty one before awaiting; requests that arrive while
        /// a batch is in flight therefore go to the next batch. Each kind runs as its own
        /// fire-and-forget task, independently of the others.
        /// </summary>
        private static void ActuallyTriggerDelayedTasksIfRequired()
        {
            debounce = 0;

            if (_pendingNodeTypeRequests.Count > 0)
            {
                var pending = _pendingNodeTypeRequests;
                _pendingNodeTypeRequests = new Dictionary<UID128, NodeTypeRequest>();
                Task.Run(async () =>
                {
                    // The body lists every pending UID once, since the map is keyed by UID.
                    var objectLiteralBody = new NodeTypesRequest { UIDs = pending.Keys.ToArray() };
                    var allTypes = await REQ.New("node", "many", "type").WithObjectLiteralBody(objectLiteralBody).WithoutProgressBar().PostAsync<Dictionary<UID128, string>>();
                    foreach (var kv in allTypes)
                    {
                        try
                        {
                            // Success needs a non-null type. Remove makes sure each entry is
                            // handled once, and leaves behind only the UIDs the server omitted. A
                            // null type goes to the failure branch.
                            if (kv.Value != null && pending.Remove(kv.Key, out var callbackInfo))
                            {
                                callbackInfo.OnSuccess(kv.Value);
                                SetCachedType(kv.Key, kv.Value);
                            }
                            else if (pending.Remove(kv.Key, out var callbackInfoFailure))
                            {
                                callbackInfoFailure.OnFailure?.Invoke();
                            }
                        }
                        catch
                        {
                            if (pending.Remove(kv.Key, out var callbackInfoFailure))
                            {
                                callbackInfoFailure.OnFailure?.Invoke();
                            }
                        }
                    }
                    // UIDs the server leaves out of allTypes are still pending: they fail too.
                    foreach (var missing in pending.Values) missing.OnFailure?.Invoke();
                }).FireAndForget();
            }

            if (_pendingLabelsRequests.Count > 0)
            {
                var pending = _pendingLabelsRequests;
                _pendingLabelsRequests = new Dictionary<UID128, LabelRequest>();
                Task.Run(async () =>
                {
                    // Builds a JSON string literal of "uid|field" pairs joined by ';'. For
                    // example, node u1 with "Name" and node u2 with "Title|Name" give
                    // "u1|Name;u2|Title|Name" in quotes.
                    var body = @"""" + string.Join(";",
                        pending.Select(kv => $"{kv.Key.ToString()}|{kv.Value.Field}")
                    ) + @"""";
                    // The response is indexed by the node UID string, then by field name.
                    var resultTable =
                        await REQ.New("node", "many", "field").WithStringBody(body).WithoutProgressBar().PostAsync<
                            Dictionary<string, Dictionary<string, string>>
                        >();

                    foreach (var kv in pending)
                    {
                        // Fields are tried in order, and the first non-empty value wins. An empty
                        // value is delivered only for the last field and only with CallbackOnNull.
                        // For example, with Field "Title|Name" and {Title:"", Name:"Doc"}, Title
                        // is skipped and "Doc" is delivered.
                        var fields = kv.Value.Field.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                        var called = false;
                        if (resultTable.TryGetValue(kv.Key.ToString(), out var fieldTable))
                        {
                            for (int index = 0; index < fields.Length; ++index)
                            {
                                var field = fields[index];
                                if (fieldTable.TryGetValue(field, out var result) && (!string.IsNullOrEmpty(result) || (kv.Value.CallbackOnNull && fields.Length - 1 == index)))
                                {
                                    kv.Value.Action(result);
                                    called = true;

                                    // Only non-empty results are cached, and results starting with
                                    // "No field" are delivered but not cached.
                                    if (!string.IsNullOrEmpty(result) && kv.Value.Cache && !result.StartsWith("No field"))
                                    {
                                        SetCachedLabel(kv.Key, result);
                                    }
                                    break;
                                }
                            }
                        }
                        // If the node is missing from resultTable, or none of its fields match,
                        // a request with CallbackOnNull gets null, so its awaiter completes.
                        if (!called && kv.Value.CallbackOnNull) kv.Value.Action(null);
                    }
                }).FireAndForget();
            }

            if (_pendingManyFieldsRequests.Count > 0)
            {
                var pending = _pendingManyFieldsRequests;
                _pendingManyFieldsRequests = new List<ManyLabelRequest>();
                Task.Run(async () =>
                {
                    // Every pair from every queued request goes into one body, so a node asked for
                    // by two requests appears twice.
                    var body = @"""" + string.Join(";",
                        pending.SelectMany(r => r.UIDs.Select(u => $"{u.ToString()}|{r.Field}"))
                    ) + @"""";

                    var resultTable =
                        await REQ.New("node", "many", "field").WithStringBody(body).WithoutProgressBar().PostAsync<
                            Dictionary<UID128, Dictionary<string, string>>
                        >();

                    foreach (var request in pending)
                    {
                        // Unlike the single-label path there is no CallbackOnNull. A node with no
                        // non-empty value for any field is simply left out of that request's
                        // results.
                        var fields = request.Field.SplitLabelField();
                        var results = new Dictionary<UID128, string>();
                        foreach (var uid in request.UIDs)
                        {
                            if (resultTable.TryGetValue(uid, out var fieldTable))
                            {
                                foreach (var field in fields)
                                {
                                    if (fieldTable.TryGetValue(field, out var result) && !string.IsNullOrEmpty(result))
                                    {
                                        results[uid] = result;
                                        break;
                                    }
                                }
                            }
                        }
                        // Each request's callback is isolated, so one throwing caller does not
                        // stop the rest of the batch.
                        try
                        {
                            request.OnDone(results);
                        }
                        catch
                        {
                        }
                    }
                }).FireAndForget();
            }

            if (_pendingPagesRequests.Count > 0)
            {
                var pending = _pendingPagesRequests;
                _pendingPagesRequests = new Dictionary<UID128, PageRequest>();
                Task.Run(async () =>
                {
                    var objectLiteralBody = new NodeTypesRequest { UIDs = pending.Keys.ToArray() };
                    var results = await REQ.New("files", "many", "pages").WithObjectLiteralBody(objectLiteralBody).WithoutProgressBar().
                        PostAsync<Dictionary<UID128, FilePagesResponse>>();
                    foreach (var kv in results)
                    {
                        try
                        {
                            // Uses TryGetValue rather than Remove. Files with a null entry, or
                            // omitted by the server, get no callback.
                            if (kv.Value != null && pending.TryGetValue(kv.Key, out var requestInfo))
                            {
                                requestInfo.Action(kv.Value);
                            }
                        }
                        catch
                        {
                        }
                    }
                }).FireAndForget();
            }

            if (_pendingEdgeCountRequests.Count > 0)
            {
                var pending = _pendingEdgeCountRequests;
                _pendingEdgeCountRequests = new Dictionary<UID128, EdgeCountRequest>();
                Task.Run(async () =>
                {
                    // The loop walks the pending map, not the result, so only nodes present in the
                    // result are answered.
                    var results = await Nodes.GetEdgeCount(pending.Keys);
                    foreach (var kv in pending)
                    {
                        try
                        {
                            if (results.ContainsKey(kv.Key))
                            {
                                kv.Value.Action(results[kv.Key]);
                            }
                        }
                        catch
                        {
                        }
                    }
                }).FireAndForget();
            }

            if (_pendingNeighborCountRequests.Count > 0)
            {
                var pending = _pendingNeighborCountRequests;
                _pendingNeighborCountRequests = new Dictionary<string, NeighborCountRequest>();
                Task.Run(async () =>
                {
                    // One body carries the OutInfo of every pending entry. Results are matched
                    // back by the same string key used for pending.
                    var body = new NeighborsRequest
                    {
                        Requests = pending.Select(kv => kv.Value.OutInfo).ToArray()
                    };
                    var results = await Nodes.GetNeighborCount(body);
                    foreach (var kv in pending)
                    {
                        try
                        {
                            if (results.TryGetValue(kv.Key, out var result))
                            {
                                kv.Value.Action(result);
                            }
                        }
                        catch
                        {
                        }
                    }
                }).FireAndForget();
            }

            if (_pendingNeighborRequests.Count > 0)
            {
                var pending = _pendingNeighborRequests;
                _pendingNeighborRequests = new Dictionary<string, NeighborRequest>();
                Task.Run(async () =>
                {
                    var body = new NeighborsRequest
                    {
                        Requests = pending.Select(kv => kv.Value.OutInfo).ToArray()
                    };
                    // Same batching and matching as the count block, but asking for the neighbor
                    // UIDs themselves.
                    var results = await Nodes.ManyOut(body);
                    foreach (var kv in pending)
                    {
                        try
                        {
                            if (results.TryGetValue(kv.Key, out var result))
                            {
                                kv.Value.Action(result);
                            }
                        }
                        catch
                        {
                        }
                    }
                }).FireAndForget();
            }

            if (_pendingAddedByRequests.Count > 0)
            {
                var pending = _pendingAddedByRequests;
                _pendingAddedByRequests = new Dictionary<string, AddedByRequest>();
                Task.Run(async () =>
                {
                    // Groups pending pairs by topic. For example, (T1,N1), (T1,N2) and (T2,N1)
                    // become {T1:[N1,N2], T2:[N1]}. The response is then indexed by topic, then by
                    // node.
                    var body = new AddedByAggregatedRequest
                    {
                        TopicsAndNodes = pending.Values.GroupBy(v => v.TopicUID).ToDictionary(
                            g => g.Key,
                            g => g.Select(v => v.NodeUID).ToArray()
                        )
                    };
                    var results = await REQ.New("topic", "addedby").
                        WithBody(body).WithoutProgressBar().PostAsync<AddedByResponse>();
                    foreach (var kv in pending)
                    {
                        try
                        {
                            if (results.AddedBy.TryGetValue(kv.Value.TopicUID, out var nodes) &&
                                nodes.TryGetValue(kv.Value.NodeUID, out var result))
                            {
                                kv.Value.OnSuccess(result);
                            }
                        }
                        catch
                        {
                        }
                    }
                }).FireAndForget();
            }

            if (_pendingGetBlobRequests.Count > 0)
            {
                var pending = _pendingGetBlobRequests;
                _pendingGetBlobRequests = new Dictionary<string, GetBlobRequest>();

                // Blobs are not batched. Each pending entry downloads on its own and all run
                // concurrently. A failed download is swallowed, so its callback never runs while
                // the others continue.
                async Task GetBlobTask(KeyValuePair<string, GetBlobRequest> kv)
                {
                    try
                    {
                        var blob = await kv.Value.Request.GetBlobAsync();
                        kv.Value.OnSuccess(blob);
                    }
                    catch
                    {
                    }
                }

                Task.WhenAll(pending.Select(kv => GetBlobTask(kv))).FireAndForget();
            }
        }

        #endregion

        #region User Signals
        /// <summary>
        /// Separate from the lookup batching, with its own timer. Counts pile up in two
        /// dictionaries, and each log call restarts a five-second countdown, so they are sent only
        /// after five seconds with no new signal.
        /// </summary>
        public static class UserSignals
        {
            private static double debounceSignals = 0;
            private static void DebounceSendingUserSignals()
            {
                window.clearTimeout(debounceSignals);
                debounceSignals = window.setTimeout(_ =>
                {
                    SendUserSignals();
                }, 5000);
            }

            #region Pending signals
            private static Dictionary<Signals, int> _pendingUserSignals = new Dictionary<Signals, int>();
            #endregion

            #region Pending opened results
            private static Dictionary<string, int> _pendingOpenedResults = new Dictionary<string, int>();
            #endregion

            /// <summary>
            /// Adds one to the OpenedResult signal and one to the count for this node type. A key
            /// seen for the first time starts at 1.
            /// </summary>
            public static void LogOpenedResult(string nodeType)
            {
                _pendingUserSignals.AddOrUpdate(Signals.OpenedResult, s => 1, (s, v) => v + 1);
                _pendingOpenedResults.AddOrUpdate(nodeType, s => 1, (s, v) => v + 1);
                DebounceSendingUserSignals();
            }

            /// <summary>
            /// Adds count to the running total for the signal. For example, LogUserSignal(s, 3)
            /// followed by LogUserSignal(s) leaves 4 pending.
            /// </summary>
            public static void LogUserSignal(Signals signal, int count = 1)
            {
                _pendingUserSignals.AddOrUpdate(signal, s => count, (s, v) => count + v);
                DebounceSendingUserSignals();
            }

            /// <summary>
            /// Each dictionary is swapped out before its POST, so signals logged meanwhile form the
            /// next batch. Sending is fire-and-forget, and counts from a failed send are not put
            /// back.
            /// </summary>
            private static void SendUserSignals()
            {
                if (_pendingUserSignals.Count > 0)
                {
                    var pendingSignals = _pendingUserSignals;
                    _pendingUserSignals = new Dictionary<Signals, int>();
                    REQ.New("signals", "log").WithBody(pendingSignals).WithoutProgressBar().PostAsync().FireAndForget();
                }
                if (_pendingOpenedResults.Count > 0)
                {
                    var pendingSignals = _pendingOpenedResults;
                    _pendingOpenedResults = new Dictionary<string, int>();
                    REQ.New("signals", "results").WithBody(pendingSignals).WithoutProgressBar().PostAsync().FireAndForget();
                }
            }
        }
        #endregion
    }
}
