/*
 * Requests purpose-labelled tokens from the server for code endpoints, the library, Zapier, and a
 * user's or team's upload space, and also lists and revokes tokens. Each create call rejects a
 * null, empty or whitespace-only purpose before any request is built, then returns the server's
 * response as a string. List and Revoke share the "token" path root, with Revoke addressing one
 * token by its UID.
 */
using System.Threading.Tasks;
using Mosaik.Helpers;
using Mosaik.Schema;
using System;
using Tesserae;
using UID;

namespace Mosaik.API
{
    public static class Tokens
    {
        public static Task<ReadOnlyArray<TokenSummary>> List()
        {
            return
                REQ.New("token", "all")
                .GetAsync<ReadOnlyArray<TokenSummary>>();
        }

        /// <summary>
        /// Creates an valid token for a CCE call.
        /// </summary>
        public static Task<string> CreateForCodeEndpoint(string purpose, string endpointPath)
        {
            // These methods are not async, so the ArgumentException is thrown at the call itself,
            // not when the returned task is awaited.
            if (String.IsNullOrWhiteSpace(purpose))
                throw new ArgumentException("may not be null, blank or whitespace-only", nameof(purpose));

            if (String.IsNullOrWhiteSpace(endpointPath))
                endpointPath = "*";

            // The endpoint path is appended after cce/token, and the purpose travels as a query
            // parameter.
            return REQ
              .New("cce", "token")
              .AppendPath(endpointPath)
              .WithParameter("purpose", purpose)
              .GetAsync();
        }

        /// <summary>
        /// Token for Library
        /// </summary>
        public static Task<string> CreateForLibrary(string purpose)
        {
            // Uses the same purpose check as the code-endpoint token, with no path argument to
            // default.
            if (String.IsNullOrWhiteSpace(purpose))
                throw new ArgumentException("may not be null, blank or whitespace-only", nameof(purpose));

            return REQ
              .New("library", "token")
              .WithParameter("purpose", purpose)
              .GetAsync();
        }

        /// <summary>
        /// Token for Zapier
        /// </summary>
        public static Task<string> CreateForZapier(string purpose)
        {
            if (String.IsNullOrWhiteSpace(purpose))
                throw new ArgumentException("may not be null, blank or whitespace-only", nameof(purpose));

            return REQ
              .New("zapier", "token")
              .WithParameter("purpose", purpose)
              .GetAsync();
        }

        /// <summary>
        /// Token for uploading on behalf of a user to their upload space
        /// </summary>
        public static Task<string> CreateForUploadUploadForUser(string purpose, UID128 userUID)
        {
            if (String.IsNullOrWhiteSpace(purpose))
                throw new ArgumentException("may not be null, blank or whitespace-only", nameof(purpose));

            // The user's UID sits in the path between "user" and "token", so the token is tied to
            // that user.
            return REQ
              .New("users", "user", userUID, "token")
              .WithParameter("purpose", purpose)
              .GetAsync();
        }

        /// <summary>
        /// Token for uploading on behalf of a team to their upload space
        /// </summary>
        public static Task<string> CreateForUploadUploadForTeam(string purpose, UID128 groupUID)
        {
            if (String.IsNullOrWhiteSpace(purpose))
                throw new ArgumentException("may not be null, blank or whitespace-only", nameof(purpose));

            // Mirrors the user upload token, but under groups with the team's UID.
            return REQ
              .New("groups", "group", groupUID, "token")
              .WithParameter("purpose", purpose)
              .GetAsync();
        }

        /// <summary>
        /// Revokes a specified token
        /// </summary>
        public static Task Revoke(UID128 validTokenUID)
        {
            // Deletes token/{uid}, the same root that List reads from with "all".
            return REQ
                .New("token", validTokenUID)
                .DeleteAsync();
        }
    }
}
