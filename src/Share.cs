/*
 * Manages sharing of one node. Each call targets a path built from the node UID, an action name
 * and, where needed, a user UID. ListAccess and RemoveOwnAccess hand a value back to the caller;
 * the other calls return bare Tasks.
 */
using System.Threading.Tasks;
using Mosaik.Helpers;
using Mosaik.Schema;
using UID;

namespace Mosaik.API
{
    public static class Share
    {
        public static Task MakeShared( UID128 sharedNodeUID )
            => REQ.New( "share", sharedNodeUID, "make-shared" )
                .PostAsync();

        public static Task<AccessListResponse> ListAccess( UID128 sharedNodeUID )
            => REQ.New( "share", sharedNodeUID, "list-access" )
                .GetAsync<AccessListResponse>();

        /// <summary>
        /// All user UIDs go in one body, so several users are added in a single request.
        /// </summary>
        public static Task AddUserAccess( UID128 sharedNodeUID, UID128[] userUIDs )
            => REQ.New( "share", sharedNodeUID, "add-access" )
                .WithBody( userUIDs )
                .PostAsync<UID128>();

        public static Task RemoveAccess( UID128 sharedNodeUID, UID128 userUID )
            => REQ.New( "share", sharedNodeUID, "remove-access", userUID )
                .PostAsync();

        public static Task GrantAdmin( UID128 sharedNodeUID, UID128 userUID )
            => REQ.New( "share", sharedNodeUID, "grant-admin", userUID )
                .PostAsync<UID128>();

        public static Task RemoveAdmin( UID128 sharedNodeUID, UID128 userUID )
            => REQ.New( "share", sharedNodeUID, "remove-admin", userUID )
                .PostAsync<UID128>();

        public static Task MakePrivate( UID128 sharedNodeUID )
            => REQ.New( "share", sharedNodeUID, "make-private" )
                .PostAsync<UID128>();

        /// <summary>
        /// The server's message may contain escaped quotes. Each \" is replaced by a plain quote,
        /// so Removed \"Docs\" becomes Removed "Docs". Null or blank messages are returned as
        /// received.
        /// </summary>
        public static async Task<string> RemoveOwnAccess( UID128 sharedNodeUID )
        {
            var infoMessage = await REQ.New("share", sharedNodeUID, "remove-own-access")
                .PostAsync<string>();

            if( !string.IsNullOrWhiteSpace( infoMessage ) )
            {
                infoMessage = infoMessage.Replace("\\\"", "\"");
            }

            return infoMessage;
        }
    }
}
