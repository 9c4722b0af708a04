using H5;
using Mosaik.Helpers;
using Mosaik.Schema;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Tesserae;
using UID;

namespace Mosaik.API
{
    /// <summary>
    /// Thin client wrappers over the "spaces" endpoints; each method builds one request and returns
    /// the server task without awaiting, so errors surface to the caller.
    /// </summary>
    public static class Spaces
    {
        /// <summary>
        /// Creates a "saved search" space - this is a space that is associated with some saved search criteria
        /// - so that the space will contain new content any time such a search would return new results (e.g.
        /// due to newly published content).
        /// </summary>
        public static Task<UID128> CreateSavedSearchSpace(SavedSearchSpaceMetadata savedSearchMetadata)
        {
            // The server assigns and returns the new space UID; the metadata is sent as the
            // request body.
            return REQ
                .New("spaces", "saved-search")
                .WithBody(savedSearchMetadata)
                .PostAsync<UID128>();
        }

        /// <summary>
        /// Updates the metadata of a saved search space.
        /// </summary>
        /// <param name="savedSearchMetadata">The saved search metadata.</param>
        public static Task UpdateSavedSearchSpace(UID128 spaceUID, SavedSearchSpaceMetadata savedSearchMetadata)
        {
            // Updates go through POST on the same path the GET uses, not PUT.
            return REQ
                .New("spaces", "saved-search", spaceUID)
                .WithBody(savedSearchMetadata)
                .PostAsync();
        }

        /// <summary>
        /// Creates an user-defined space from the supplied space metadata.
        /// </summary>
        public static Task<UID128> CreateSpace(UserDefinedSpaceMetadata spaceMetadata)
        {
            return REQ
                .New("spaces")
                .WithBody(spaceMetadata)
                .PostAsync<UID128>();
        }

        /// <summary>
        /// Update the metadata of the space.
        /// </summary>
        public static Task UpdateSpace(UID128 spaceUID, UserDefinedSpaceMetadata spaceMetadata)
        {
            return REQ
                .New("spaces", spaceUID)
                .WithBody(spaceMetadata)
                .PostAsync();
        }

        /// <summary>
        /// Gets the metadata for the specified space - SavedSearchSpaces cannot be retrieved with this
        /// method.
        /// </summary>
        public static Task<UserDefinedSpaceMetadata> Get(UID128 spaceUID)
        {
            // Shares its path with UpdateSpace and DeleteSpace; only the HTTP verb differs.
            return REQ
                .New("spaces", spaceUID)
                .GetAsync<UserDefinedSpaceMetadata>();
        }

        /// <summary>
        /// Gets the metadata for the specified saved search space.
        /// </summary>
        public static Task<SavedSearchSpaceMetadata> GetSavedSearchSpace(UID128 spaceUID)
        {
            return REQ
                .New("spaces", "saved-search", spaceUID)
                .GetAsync<SavedSearchSpaceMetadata>();
        }

        /// <summary>
        /// Marks a saved search space as read.
        /// </summary>
        public static Task MarkSavedSearchSpaceAsRead(UID128 spaceUID)
        {
            return REQ
                .New("spaces", "saved-search", spaceUID, "mark-read")
                .PostAsync();
        }

        /// <summary>
        /// Deletes the space.
        /// </summary>
        public static Task DeleteSpace(UID128 spaceUID)
        {
            // Removes only the space; uploaded files stay unless DeleteSpaceAndUploadedFiles is
            // used instead.
            return REQ
                .New("spaces", spaceUID)
                .DeleteAsync();
        }

        /// <summary>
        /// Deletes the space, and all uploaded files to the space (for user-defined spaces).
        /// </summary>
        public static Task DeleteSpaceAndUploadedFiles(UID128 spaceUID)
        {
            return REQ
                .New("spaces", spaceUID, "with-uploaded-content")
                .DeleteAsync();
        }

        /// <summary>
        /// Lists the manual collection of the fixed space.
        /// </summary>
        public static Task<ReadOnlyArray<SpaceContent>> ListSpaceContent(UID128 spaceUID)
        {
            return REQ
                .New("spaces", spaceUID, "list-content")
                .GetAsync<ReadOnlyArray<SpaceContent>>();
        }

        /// <summary>
        /// Adds one entry to the manual collection listed by ListSpaceContent.
        /// </summary>
        public static Task AddSpaceContent(UID128 spaceUID, SpaceContent spaceContent)
        {
            return
                REQ.New("spaces", spaceUID, "add-content")
                    .WithBody(spaceContent)
                    .PostAsync();
        }

        /// <summary>
        /// The content UID goes in the path, so it must be the entry's own UID, not the space UID.
        /// </summary>
        public static Task RemoveSpaceContent(UID128 spaceUID, UID128 spaceContentUID)
        {
            return
                REQ.New("spaces", spaceUID, "delete-content", spaceContentUID)
                    .DeleteAsync();
        }

        /// <summary>
        /// Removes content by node type as a path segment, so a type name with path characters
        /// changes the route.
        /// </summary>
        public static Task RemoveNodeTypeFromSpaceContent(UID128 spaceUID, string nodeType)
        {
            return
                REQ.New("spaces", spaceUID, "delete-nodetype-content", nodeType)
                    .DeleteAsync();
        }

        /// <summary>
        /// Gets metadata about all spaces that will be visible to the current user.
        /// </summary>
        public static Task<SpacesMetadata> GetSpacesMetadata()
        {
            return
                REQ.New("spaces", "all")
                    .GetAsync<SpacesMetadata>();
        }

        /// <summary>
        /// Adds the node (list, document, or singularity) with the specified UID to a fixed space
        /// collection.
        /// </summary>
        public static Task AddToCollection(UID128 spaceUID, UID128 nodeUID)
        {
            // Unlike the content methods, both UIDs travel as query parameters rather than path
            // segments.
            return
                REQ
                    .New("spaces", "add")
                    .WithParameter("spaceUID", spaceUID)
                    .WithParameter("nodeUID", nodeUID)
                    .PostAsync();
        }

        /// <summary>
        /// Removes the node (list, document, or singularity) wuth the specified UID from a fixed space collection.
        /// </summary>
        public static Task RemoveFromCollection(UID128 spaceUID, UID128 nodeUID)
        {
            // Mirrors AddToCollection with the same parameters but a DELETE verb.
            return
                REQ
                    .New("spaces", "remove")
                    .WithParameter("spaceUID", spaceUID)
                    .WithParameter("nodeUID", nodeUID)
                    .DeleteAsync();
        }

        public static Task DownloadSpace(UID128 spaceUID)
        {
            return REQ
                .New("spaces", "download")
                .WithParameter("spaceUID", spaceUID)
                .WithParameter("baseURL", H5.Core.dom.window.location.href.Split(new[] { '#' }).First())
                .TryToDownloadFileViaGetAsync();
        }

        /// <summary>
        /// Gets all parent spaces of a given node (list, document, paragraph, or singularity).
        /// </summary>
        public static Task<ParentSpacesResponse> GetParentSpaces(UID128 nodeUID)
        {
            return
                REQ
                    .New("spaces", "is-in")
                    .WithParameter("nodeUID", nodeUID)
                    .GetAsync<ParentSpacesResponse>();
        }

        /// <summary>
        /// Executes a search in the space, returning matching nodes.
        /// </summary>
        public static Task<SearchResult> SearchAsync(UID128 spaceUID, SearchRequest request, int skip = 0, int limit = 50, CancellationToken cancellationToken = default)
        {
            // Delegates to the general search with the extra path segments "spaces" and the space
            // UID.
            return Search.SearchAsync(request, skip, limit, cancellationToken, Search.SpacesSearchEndpoint(spaceUID));
        }

        /// <summary>
        /// Executes a search in the space, returning only the UIDs of the matching nodes.
        /// </summary>
        public static async Task<ReadOnlyArray<UID128>> SearchAndReturnUIDsAsync(UID128 spaceUID, SearchRequest request, int skip = 0, int limit = 50, CancellationToken cancellationToken = default)
        {
            // A request already known to match nothing returns an empty array without contacting
            // the server; callers may rely on a non-null result here.
            if (request.IsMarkedAsNoResults)
                return new ReadOnlyArray<UID128>(new UID128[] { });

            // Asks for UIDs only and keeps the raw object literal, so the response is not mapped
            // to a typed result.
            var result =
                await REQ
                    .New("search", "spaces", spaceUID)
                    .WithBody(request)
                    .Skip(skip)
                    .Limit(limit)
                    .WithParameter("resultsMode", "UIDs")
                    .WithCancellationToken(cancellationToken)
                    .WithObjectLiteralResponse()
                    .PostAsync<dynamic>();

            // Reads the ResultUIDs field of the raw response; a rename on the server breaks this
            // only at run time.
            return ((object)result.ResultUIDs).As<ReadOnlyArray<UID128>>();
        }
    }
}
