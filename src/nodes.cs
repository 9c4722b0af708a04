using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using H5;
using Mosaik.Helpers;
using Mosaik.Schema;
using Mosaik.Schema.DataImport;
using Tesserae;
using UID;

namespace Mosaik.API
{
    /// <summary>
    /// Web API calls related to <see cref="Node"/>s.
    /// </summary>
    public static class Nodes
    {
        /// <summary>
        /// Raised when nodes have been deleted via <see cref="Delete(UID128)"/>.
        /// </summary>
        public static event NodesDeletedEventHandler NodesDeleted;

        /// <summary>
        /// Handlers receive the same array that was sent in the delete body, or the merge request's
        /// nodes to delete, which may be null when the request itself was null.
        /// </summary>
        public delegate void NodesDeletedEventHandler(ReadOnlyArray<UID128> uids);

        /// <summary>
        /// Fetches the node with the provided UID. Returns <c>null</c> if the node does not exist.
        /// </summary>
        public static Task<Node> GetAsync(UID128 uid)
        {
            return REQ.GetNodeAsync(uid);
        }

        /// <summary>
        /// Fetches the node with the provided type and ID. Returns <c>null</c> if the node does not exist.
        /// </summary>
        /// <param name="nodeType">The node type.</param>
        /// <param name="key">The name/id/code in its unprefixed form like How or ST-221.</param>
        public static Task<Node> GetAsync(string nodeType, string key)
        {
            return REQ.GetNodeAsync(nodeType, key);
        }

        /// <summary>
        /// Hiding and unhiding share one route; only the HTTP verb differs, POST to hide and DELETE
        /// to unhide.
        /// </summary>
        public static Task HideNodeAsync(UID128 uid)
        {
            return REQ.New("node", "hide")
               .WithParameter("uid", uid)
               .PostAsync();
        }

        public static Task UnhideNodeAsync(UID128 uid)
        {
            return REQ.New("node", "hide")
               .WithParameter("uid", uid)
               .DeleteAsync();
        }

        [ObjectLiteral]
        public class HiddenNodesResponse
        {
            public ReadOnlyArray<Node> Hidden { get; set; }
        }

        /// <summary>
        /// Pages through hidden nodes; skip is the number already fetched, so the second page of
        /// ten uses skip 10, limit 10.
        /// </summary>
        public static Task<HiddenNodesResponse> GetHiddenNodesAsync(int skip, int limit = 10)
        {
            return REQ.New("node", "hidden")
               .Skip(skip)
               .Limit(limit)
               .WithObjectLiteralResponse()
               .GetAsync<HiddenNodesResponse>();
        }

        /// <summary>
        /// Allows partial updating on a node.
        /// </summary>
        /// <param name="uid"></param>
        /// <param name="update">
        /// An object to update the node.
        ///
        /// Standard metadata update:
        /// { "d", newName, "m", { update to metadata }
        /// 
        /// Update with rigorous level:
        /// { "d", newName, "m", { metadata }, "r":{ "useRL", "e", e, "s", s, "w", w }
        /// </param>
        public static Task UpdateAsync(UID128 uid, object update)
        {
            return REQ.New("node", "update", uid).WithBody(update).PutAsync();
        }

        /// <summary>
        /// Called in the Java script bus in powerviews. [Bus.add_neighbours_call_ids()]
        /// 
        /// If key does not exist, it could mean there is an overflow of lengthy returned values.
        ///
        /// For example, the add_neighbours_call_ids() method implements multiple <see cref="ManyOut"/>  calls
        /// to not hit the limitation of URI length.
        /// </summary>
        /// <param name="request">Containing the UIDs to find the neighbors.</param>
        /// <returns>Key: The starting UID</returns>
        public static Task<Dictionary<string, UID128[]>> ManyOut(NeighborsRequest request)
        {
            // Don't need loading indicator since it's handled above us in Edges.JS
            return REQ.New("node", "many", "out")
               .WithBody(request)
               .WithoutProgressBar()
               .PostAsync<Dictionary<string, UID128[]>>();
        }

        /// <param name="uid">The node to start from</param>
        /// <returns>Mosaik summary for this node.</returns>
        public static Task<NodeNeighborsSummary> GetNodeNeighborsSummary(UID128 uid)
        {
            // The UID sits before "summary" in the path here, unlike the batch overload, which
            // posts the UIDs as the body.
            return REQ.New("node", uid, "summary").GetAsync<NodeNeighborsSummary>();
        }

        /// <param name="uids">The nodes to start from</param>
        public static Task<NodeNeighborsSummary> GetNodesNeighborsSummary(params UID128[] uids)
        {
            return REQ.New("node", "summary").WithBody(uids).PostAsync<NodeNeighborsSummary>();
        }

        /// <param name="uids">The nodes to start from</param>
        public static Task<NodeNeighborsSummary> GetNodesNeighborsSummary(IEnumerable<UID128> uids)
        {
            // The enumerable is materialized into an array so the body serializes as a plain JSON
            // array; the params overload sends its array as is.
            return REQ.New("node", "summary").WithBody(uids.ToArray()).PostAsync<NodeNeighborsSummary>();
        }

        /// <summary>
        /// The amount of edges each of the nodes connects to.
        /// </summary>
        public static Task<IDictionary<UID128, int>> GetEdgeCount(params UID128[] uids)
        {
            // The result is keyed by node UID, and each value is that node's edge count.
            return REQ.New("node", "edge-count").WithBody(uids).PostAsync<IDictionary<UID128, int>>();
        }

        /// <param name="uids">The nodes to start from</param>
        public static Task<IDictionary<UID128, int>> GetEdgeCount(IEnumerable<UID128> uids)
        {
            // Same route as the params overload; the sequence is enumerated once here, before the
            // request is built.
            return REQ.New("node", "edge-count").WithBody(uids.ToArray()).PostAsync<IDictionary<UID128, int>>();
        }

        /// <param name="request">What nodes to start from and what filters are involved</param>
        /// <returns>Dictionary mapping each output group to how many edges it has.</returns>
        public static Task<IDictionary<string, int>> GetNeighborCount(NeighborsRequest request)
        {
            // This hits "edge-of-count", not "edge-count", and the result is keyed by output group
            // name rather than by node UID.
            return REQ.New("node", "edge-of-count").WithBody(request).PostAsync<IDictionary<string, int>>();
        }

        public static async Task<ReadOnlyArray<string>> GetPermissionScopedNodeTypes()
        {
            return (await REQ.New("node", "permissionsscopednodetypes").GetAsync<ReadOnlyArray<string>>());
        }

        /// <summary>
        /// The flag travels as a query parameter built by bool.ToString(), so the server receives
        /// "True" or "False".
        /// </summary>
        public static Task SetPermissionScopedNodeType(string nodeTypeName, bool isPermissionsScoped)
        {
            return REQ
                .New("node", "permissionsscopednodetype", nodeTypeName)
                .WithParameter("isPermissionsScoped", isPermissionsScoped.ToString())
                .PutAsync();
        }

        /// <summary>
        /// The additional permission list that consists of users or groups to
        /// restrict the node to. If the node has no restriction, it's public.
        /// </summary>
        public static Task<NodeOwners> GetOwners(UID128 uid)
        {
            return REQ.New("node", "owners", uid).GetAsync<NodeOwners>();
        }

        /// <summary>
        /// When makePublic is true, the owner list is still sent; the server decides whether to
        /// ignore it.
        /// </summary>
        public static Task SetOwners(UID128 uid, bool makePublic, ReadOnlyArray<UID128> ownersIfNotPublic)
        {
            return REQ.New("node", "owners", uid).WithBody(new { makePublic, ownersIfNotPublic }).PostAsync();
        }

        /// <summary>
        /// Returns positional information for a successful expand. If the ExpandAlgorithm
        /// was Traversal it also contains information on the traversal.
        /// </summary>
        public static Task<ExpandResponse> ExpandAsync(ExpandRequest request)
        {
            return REQ.New("node", "expand").WithBody(request).WithObjectLiteralResponse().PostAsync<ExpandResponse>();
        }

        /// <summary>
        /// Returns positional information for a successful expand. If the ExpandAlgorithm
        /// was Traversal it also contains information on the traversal. Also returns
        /// the fetched UIDs as an edge list.
        /// </summary>
        public static Task<ExpandResponseWithEdges> ExpandWithEdgesAsync(ExpandWithEdgesRequest request)
        {
            return REQ.New("node", "expandwithedges").WithBody(request).WithObjectLiteralResponse().PostAsync<ExpandResponseWithEdges>();
        }

        /// <summary>
        /// Finds the shortest path between the given nodes in the specified edge graph. Results are returned
        /// in the order of traversal, i.e. the first node in the result is one of the start nodes, and the
        /// last node in the result is one of the target nodes.
        /// </summary>
        public static Task<ReadOnlyArray<UID128>> PathBetween(PathBetweenRequest request)
        {
            return REQ.New("node", "pathbetween").WithBody(request).WithObjectLiteralResponse().PostAsync<ReadOnlyArray<UID128>>();
        }

        /// <summary>
        /// Returns a random-looking string representing the given UID.
        /// This enables you to get a deterministic but distinctive visual
        /// representation of a node. Each UID generates a unique string.
        /// 
        /// The initials can be null, in which case they won't be shown.
        /// </summary>
        public static string Identicon(UID128 uid, string initials)
        {
            // No request is sent here; only the URL is built, for use as an image source. A null
            // initials value is passed to WithParameter unchanged.
            return REQ.New("node", "identicon").WithParameter("uid", uid)
                .WithParameter("initials", initials)
                .GetURL();
        }

        /// <summary>
        /// Gets the pipeline document for the given node's given field. If there is no document
        /// for the given field, Mosaik will generate one with a best effort processing.
        /// <para/>
        /// If this endpoint returns an empty document, it means there is no text at all in that field.
        /// </summary>
        public static Task<Document> GetDocumentForFieldAsync(UID128 uid, string field)
        {
            return REQ.New("node", uid, "pipeline", field).WithObjectLiteralResponse().GetAsync<Document>();
        }

        /// <summary>
        /// Same as <see cref="GetDocumentForFieldAsync(UID128,string)"/> but fetches the body field.
        /// </summary>
        public static Task<Document> GetDocumentAsync(UID128 uid)
        {
            return REQ.New("node", uid, "pipeline").WithObjectLiteralResponse().GetAsync<Document>();
        }

        public static Task PinNode(UID128 uid)
        {
            return REQ.New("node", uid, "pin").PostAsync();
        }

        public static Task UnpinNode(UID128 uid)
        {
            return REQ.New("node", uid, "unpin").PostAsync();
        }

        public static async Task<bool> IsPinned(UID128 uid)
        {
            // The server answers with a wrapped JSON boolean, and only its Value is returned.
            return (await REQ.New("node", uid, "pin").GetAsync<JsonValue<bool>>()).Value;
        }

        /// <summary>
        /// Unlike HiddenNodesResponse, this type carries no ObjectLiteral attribute, and the
        /// request does not ask for an object literal response.
        /// </summary>
        class PinnedNodesResponse
        {
            public ReadOnlyArray<Node> Pinned { get; set; }
        }

        public static async Task<ReadOnlyArray<Node>> GetPinned()
        {
            return (await REQ.New("node", "pinned").GetAsync<PinnedNodesResponse>()).Pinned;
        }

        public static Task<AliasesList> ListAliases(UID128 uid)
        {
            return REQ.New("node", uid, "listaliases").WithObjectLiteralResponse().GetAsync<AliasesList>();
        }

        /// <summary>
        /// Returns (on success) the aliaslist file back to the caller.
        /// </summary>
        public static Task DownloadAliasesForNodeType(GetAliasesForNodeTypeRequest request)
        {
            return REQ.New("import", "getaliases").WithBody(request).TryToDownloadViaPostAsync();
        }

        /// <param name="ignoreCase">
        /// It's possible the service cannot map some nodes if they are ambiguous, e.g. "Making Human Connections"
        /// may have both "making" and "Making". These files are exported with both.
        /// </param>
        /// <returns>UID of the new alias.</returns>
        public static Task<UID128> AddAlias(UID128 uid, string alias, Language language, bool ignoreCase)
        {
            // The language enum is turned into its code before sending, because the Alias body
            // carries a string code.
            return REQ.New("node", uid, "addalias")
               .WithObjectLiteralResponse()
               .WithBody(new Alias
                {
                    Value = alias,
                    Language = Languages.EnumToCode(language),
                    IgnoreCase = ignoreCase
                })
                .PutAsync<UID128>();
        }

        public static Task<ImportResponse> AddAliases(AddAliasesRequest request)
        {
            return REQ.New("import", "addaliases").WithBody(request).PostAsync<ImportResponse>();
        }

        /// <summary>
        /// Deletes an alias from a node. The UIDs needed here can be found in the response from ListAliases
        /// which gives consumers the full alias.
        /// </summary>
        public static Task DeleteAlias(UID128 nodeUID, UID128 aliasUID, string alias, Language language, bool ignoreCase)
        {
            // The alias value, language and case flag go along with the alias UID, so take them
            // from ListAliases to match the stored alias.
            return REQ.New("node", nodeUID, "deletealias")
               .WithObjectLiteralResponse()
               .WithBody(new Alias { Value = alias, UID = aliasUID, Language = Languages.EnumToCode(language), IgnoreCase = ignoreCase })
               .PostAsync();
        }

        /// <summary>
        /// Listeners are told only after the merge request succeeds; if the POST throws,
        /// NodesDeleted is never raised.
        /// </summary>
        public static async Task MergeAsAliases(MergeNodesRequest request)
        {
            await REQ.New("node", "merge").WithBody(request).PostAsync();

            NodesDeleted?.Invoke(request?.ToMergeAndDelete);
        }

        /// <summary>
        /// Adds edges bi-directionally.
        ///
        /// Progress can be updated and tracked with
        /// <see cref="BackgroundImports"/> endpoint.
        /// </summary>
        /// <param name="request">The request (must not be null).</param>
        /// <returns>Either Result or the upload code for future polling.</returns>
        public static Task<ImportEdgeResponse> AddEdges(AddEdgesRequest request)
        {
            return REQ.New("import", "edges").WithBody(request).PostAsync<ImportEdgeResponse>();
        }

        /// <summary>
        /// Imports nodes into data store. All items are in fact nodes. See
        /// <see cref="NodesData"/> for more info.
        ///
        /// Progress can be updated and tracked with
        /// <see cref="BackgroundImports"/> endpoint.
        /// </summary>
        /// <param name="data">The data to upload. Must not be null.</param>
        /// <returns>Either Result or the upload code for future polling.</returns>
        public static Task<ImportResponse> ImportNodes(NodesData data)
        {
            return REQ.New("import", "nodes").WithBody(data).PostAsync<ImportResponse>();
        }

        public static Task Delete(UID128 uid)
        {
            // This wraps the UID in a one-element array, so single and batch deletes raise the
            // same event.
            return Delete(new[] { uid });
        }

        /// <summary>
        /// Deletes node(s) as well as all edges initiating from/terminating in them.
        /// </summary>
        /// <param name="uids"></param>
        public static async Task Delete(ReadOnlyArray<UID128> uids)
        {
            // The event fires only after the DELETE completes without throwing; a failed delete
            // leaves listeners unchanged.
            await REQ.New("node").WithBody(uids).DeleteAsync();

            OnNodesDeleted(uids);
        }

        /// <summary>
        /// For internal use.
        /// In sensor mode, it's possible other modes (like downloading/exporting)
        /// have deleted the UIDs that were browsed previously. This method updates
        /// other parts of the application, e.g. recent visits, to remove the deleted
        /// UIDs.
        /// Call it whenever you delete nodes via APIs that wouldn't know about the UIDs.
        /// </summary>
        public static void OnNodesDeleted(ReadOnlyArray<UID128> uids)
        {
            NodesDeleted?.Invoke(uids);
        }

        /// <summary>
        /// A fire and forget call to notify the sensor back-end that a node is displayed.
        /// </summary>
        public static void MarkNodeAsViewed(UID128 uid, bool forHistory, bool forAuditLogging)
        {
            // The task is not awaited, so request failures never reach the caller.
            REQ.New("node", "viewed", uid)
               .WithParameter("h", forHistory.ToString())
               .WithParameter("a", forAuditLogging.ToString())
               .PutAsync().FireAndForget();
        }

        /// <summary>
        /// A fire and forget call to notify the sensor back-end that a node is displayed.
        /// durationInSeconds is how much time, in seconds, the UID has been displayed for. Should
        /// be more than 5 seconds.
        /// </summary>
        public static void MarkNodeAsViewedFor(UID128 uid, uint durationInSeconds)
        {
            // Both bounds are exclusive: 5 seconds or less, and 3600 or more, are dropped
            // silently. So 6 is sent, while 5 and 3600 are not.
            if (durationInSeconds > 5 && durationInSeconds < 3600)
            {
                REQ.New("node", "viewed-for", uid)
                   .WithParameter("d", durationInSeconds.ToString())
                   .PutAsync()
                   .FireAndForget();
            }
        }
    }
}
