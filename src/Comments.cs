/*
 * Answers whether UIDs have comments by batching lookups. AreThereCommentsFor stores one callback
 * per UID in the shared PendingRequests dictionary. TriggerDelayedTaskIfRequired then starts a
 * single background task that waits, takes and clears the pending set, posts all of its UIDs in
 * one request and calls each callback with the server's answer. PendingTask stops a second batch
 * from starting while one runs. The other methods each make one request to fetch, create, delete
 * or flag comments, and fetched feeds go through TransformRawFeed to resolve author names and edit
 * rights.
 */
using Mosaik.Helpers;
using Mosaik.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Mosaik.API
{
    public static class Comments
    {
        /// <summary>
        /// Keyed by UID, so a second lookup for the same UID merges into the existing entry instead
        /// of adding a duplicate key.
        /// </summary>
        static readonly Dictionary<UID.UID128, CommentsRequest> PendingRequests = new Dictionary<UID.UID128, CommentsRequest>();
        /// <summary>
        /// True from the moment a batch task is scheduled until its continuation runs, whether the
        /// task succeeded or failed.
        /// </summary>
        static bool PendingTask = false;

        public static void AreThereCommentsFor(UID.UID128 uid, Action<bool> onResult)
        {
            CommentsRequest previousOnResult;
            if (PendingRequests.TryGetValue(uid, out previousOnResult))
            {
                // Wraps both callbacks so one server answer serves every caller: registering A
                // then B calls B first, then A; a third caller C gives the order C, B, A.
                PendingRequests[uid] = new CommentsRequest(uid, l =>
                {
                    onResult(l);
                    previousOnResult.Action(l);
                });
            }
            else
            {
                PendingRequests.Add(uid, new CommentsRequest(uid, onResult));
            }

            // Starts a batch only if none is pending; otherwise this request is taken by the
            // running batch or by the one its continuation starts.
            TriggerDelayedTaskIfRequired();
        }

        static void TriggerDelayedTaskIfRequired()
        {
            if (!PendingTask && PendingRequests.Count > 0)
            {
                PendingTask = true;
                Task.Run(async () =>
                {
                    // The delay lets lookups made within 300 ms join this batch instead of each
                    // sending its own request.
                    await Task.Delay(300);

                    // Grab a copy of the pending requests
                    var snapshot = PendingRequests.ToDictionary(kv => kv.Key, kv => kv.Value);

                    // Clear any new ones that may have been added in the short delay
                    PendingRequests.Clear();

                    var response = await REQ
                        .New("comments", "many")
                        .WithBody(snapshot.Keys.ToArray())
                        .PostAsync<Dictionary<string, bool>>();

                    foreach(var kv in snapshot)
                    {
                        bool areThere;

                        // A UID missing from the response gets no callback at all.
                        if (response.TryGetValue(kv.Key, out areThere))
                        {
                            kv.Value.Action(areThere);
                        }
                    }
                }).ContinueWith(_ =>
                {
                    // Re-checking after the flag is reset, also when the POST failed, picks up
                    // requests that arrived during the POST, which starts another batch.
                    PendingTask = false;
                    TriggerDelayedTaskIfRequired();
                });
            }
        }
        public static async Task<CommentsFeed> GetCommentsFor(UID.UID128 uid, int skip, int limit = 50)
        {
            var feed = await REQ
                .New("comments", uid)
                .Skip(skip)
                .Limit(limit)
                .GetAsync<RawCommentsFeed>();

            return TransformRawFeed(feed);
        }

        static CommentsFeed TransformRawFeed(RawCommentsFeed feed)
        {
            // ToDictionary needs each author UID to appear only once in feed.Authors; comments
            // whose author is absent get a null name.
            var authorNameLookup = feed.Authors.ToDictionary(a => a.UID, a => a.FullName);

            return new CommentsFeed(
                feed.Comments.Select(comment =>
                {
                    string name;

                    // The last argument is true when the current user is an admin or wrote the
                    // comment.
                    return new CommentsFeed.CommentDetails(
                        comment.UID,
                        new CommentsFeed.CommentDetails.AuthorDetails(comment.Author, authorNameLookup.TryGetValue(comment.Author, out name)
                            ? name
                            : null),
                        comment.Timestamp,
                        comment.TextContent,
                        CurrentUser.IsAdmin || CurrentUser.UID == comment.Author);
                }),
                feed.MoreCommentsAvailable);
        }
        public static async Task<CommentsFeed.CommentDetails> GetComment(UID.UID128 uid)
        {
            var feed = await REQ
                .New("comments", "single", uid)
                .GetAsync<RawCommentsFeed>();

            // Single requires the response to hold exactly one comment and throws otherwise.
            return TransformRawFeed(feed).Comments.Single();
        }
        public static Task<UID.UID128> CreateCommentFor(UID.UID128 uid, string textContent, CommentType commentType)
        {
            return REQ
                .New("comments", "new")
                .WithBody(new NewCommentDetails
                {
                    For = uid,
                    TextContent = textContent,
                    CommentType = commentType
                })
                .PostAsync<UID.UID128>();
        }
        public static async Task DeleteComment(UID.UID128 uid, string commentUid)
        {
            await REQ
                .New("comments", uid, commentUid)
                .Limit(0)
                .DeleteAsync();
        }
        public static Task MarkAsObsolete(UID.UID128 uid) => REQ
            .New("comments", "obsolete", uid)
            .PostAsync();
        public static Task UnmarkAsObsolete(UID.UID128 uid) => REQ
            .New("comments", "obsolete", uid)
            .DeleteAsync();

        /// <summary>
        /// Pairs a UID with its callback, which may be a wrapper that chains several callers'
        /// callbacks.
        /// </summary>
        class CommentsRequest
        {
            public UID.UID128 UID;
            public Action<bool> Action;

            public CommentsRequest(UID.UID128 uid, Action<bool> action)
            {
                UID = uid;
                Action = action;
            }
        }
    }
}
