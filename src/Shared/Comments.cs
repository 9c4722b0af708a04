// Comment types of the comment calls (Comments.cs).
using Mosaik.Schema;

namespace Mosaik.Shared
{
    /// <summary>
    /// Names no values, so a new NewCommentDetails carries CommentType 0 unless a value cast from a
    /// number is set.
    /// </summary>
    public enum CommentType
    {
    }

    public class NewCommentDetails : PlainObject
    {
        public UID128 For { get; set; }
        public string TextContent { get; set; }
        public CommentType CommentType { get; set; }
    }

    /// <summary>
    /// Keeps authors apart from comments: each CommentInfo holds its author only as a UID128 in
    /// Author, while names sit in Authors next to an AuthorInfo.UID of the same type.
    /// </summary>
    public class RawCommentsFeed : PlainObject
    {
        public AuthorInfo[] Authors { get; set; }
        public CommentInfo[] Comments { get; set; }
        public bool MoreCommentsAvailable { get; set; }

        public class AuthorInfo : PlainObject
        {
            public UID128 UID { get; set; }
            public string FullName { get; set; }
        }

        public class CommentInfo : PlainObject
        {
            public UID128 UID { get; set; }
            public UID128 Author { get; set; }
            public DateTimeOffset Timestamp { get; set; }
            public string TextContent { get; set; }
        }
    }

    /// <summary>
    /// Unlike RawCommentsFeed, every value here is set once in a constructor and read through
    /// get-only properties, so a feed can't change after it is built.
    /// </summary>
    public class CommentsFeed
    {
        public CommentsFeed(IEnumerable<CommentDetails> comments, bool moreCommentsAvailable)
        {
            // ToArray makes a new array from the sequence, so later changes to the caller's
            // collection don't reach Comments. A null sequence throws ArgumentNullException.
            Comments = new ReadOnlyArray<CommentDetails>(comments.ToArray());
            MoreCommentsAvailable = moreCommentsAvailable;
        }

        public ReadOnlyArray<CommentDetails> Comments { get; }
        public bool MoreCommentsAvailable { get; }

        public class CommentDetails
        {
            /// <summary>
            /// The author arrives already resolved as an AuthorDetails, and CanEdit is a flag from
            /// the caller. Nothing is checked here, so a null author or null text is kept as given.
            /// </summary>
            public CommentDetails(UID128 uid, AuthorDetails author, DateTimeOffset timestamp, string textContent, bool canEdit)
            {
                UID = uid;
                Author = author;
                Timestamp = timestamp;
                TextContent = textContent;
                CanEdit = canEdit;
            }

            public UID128 UID { get; }
            public AuthorDetails Author { get; }
            public DateTimeOffset Timestamp { get; }
            public string TextContent { get; }
            public bool CanEdit { get; }

            public class AuthorDetails
            {
                public AuthorDetails(UID128 uid, string name)
                {
                    UID = uid;
                    Name = name;
                }

                public UID128 UID { get; }
                public string Name { get; }
            }
        }
    }
}
