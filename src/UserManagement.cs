/*
 * Wraps the server's user, group, access-request and two-factor endpoints as static async calls,
 * each building one request from path segments with REQ.New and finishing it with a Get, Put, Post
 * or Delete call. No state is kept between calls, and each method simply returns the request task,
 * awaiting only where it must unwrap or reshape the result. Replies arrive as schema types, as
 * small wrappers such as JsonValue or UsersCountResult that are unpacked to a plain value, or as
 * raw text parsed with Boolean.Parse.
 */
using H5;
using static H5.Core.dom;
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
    public static class UserManagement
    {
        /// <summary>
        /// Awaits the reply wrapped in JsonValue&lt;int&gt; and returns its Value, so callers
        /// receive a bare count.
        /// </summary>
        public static async Task<int> AvailableUserSeats()
        {
            return (await REQ.New("users", "available-seats")
                                   .GetAsync<JsonValue<int>>()).Value;
        }

        /// <summary>
        /// Same unwrapping as AvailableUserSeats, but with a boolean payload.
        /// </summary>
        public static async Task<bool> CanCreateUser()
        {
            return (await REQ.New("users", "user", "createable").GetAsync<JsonValue<bool>>()).Value;
        }

        /// <summary>
        /// A PUT on the collection path creates the user, and the reply pairs the new user with a
        /// token in UserAndToken.
        /// </summary>
        public static Task<UserAndToken> AddUser(UserData userUpdate)
        {
            return REQ.New("users", "user")
                       .WithBody(userUpdate)
                       .PutAsync<UserAndToken>();
        }

        public static Task DeleteUser(UID128 userUID)
        {
            return REQ.New("users", "user", userUID)
                       .DeleteAsync();
        }

        /// <summary>
        /// Uses the same users/user path as AddUser, but with the user UID appended, so the PUT
        /// targets an existing user and returns no body.
        /// </summary>
        public static Task UpdateUser(UID128 userUID, UserData userUpdate)
        {
            return REQ.New("users", "user", userUID)
                       .WithBody(userUpdate)
                       .PutAsync();
        }

        /// <summary>
        /// The password travels in a ProtectedPassword body on its own set/password sub-path, not
        /// as a query parameter.
        /// </summary>
        public static Task UpdateUserPassword(UID128 userUID, string password)
        {
            return REQ.New("users", "user", userUID, "set", "password")
                       .WithBody(new ProtectedPassword { NewPassword = password })
                       .PutAsync();
        }

        public static Task<ReadOnlyArray<UID128>> GetActiveUsers()
        {
            return REQ.New("login", "active", "list")
                       .GetAsync<ReadOnlyArray<UID128>>();
        }

        /// <summary>
        /// Sorts the groups by Name with a case-insensitive ordinal comparison, so "beta", "Alpha",
        /// "gamma" come back as "Alpha", "beta", "gamma"; the array from ToArray becomes the
        /// ReadOnlyArray result.
        /// </summary>
        public static async Task<ReadOnlyArray<GroupNode>> GetUserAccessGroupsAsync(UID128 userUID, CancellationToken cancellationToken = default)
        {
            return (await REQ.New("users", "user", userUID, "accessgroups")
                              .WithCancellationToken(cancellationToken)
                              .GetAsync<AccessGroupsResult>()).AccessGroups
                              .OrderBy(group => group.Name, StringComparer.OrdinalIgnoreCase)
                              .ToArray();
        }

        /// <summary>
        /// The group UIDs go in a POST body, and the reply is read as a UID array.
        /// </summary>
        public static Task<ReadOnlyArray<UID128>> GetRequestToJoinAccessGroupsAsync(UID128 userUID,
                                                                                    UID128[] groupUIDs,
                                                                                    CancellationToken cancellationToken = default)
        {
            return REQ.New("users", "user", userUID, "accessrequests")
                       .WithCancellationToken(cancellationToken)
                       .WithBody(groupUIDs)
                       .PostAsync<ReadOnlyArray<UID128>>();
        }

        /// <summary>
        /// Only the group is named in the path; no user UID is passed, unlike the per-user access
        /// calls.
        /// </summary>
        public static Task RequestToJoinAccessGroupAsync(UID128 groupUID)
        {
            return REQ.New("groups", "group", groupUID, "requestaccess")
                       .PutAsync();
        }

        /// <summary>
        /// Same shape and ordering as GetUserAccessGroupsAsync, but reads the AdminAccessGroups
        /// field from the admin endpoint.
        /// </summary>
        public static async Task<ReadOnlyArray<GroupNode>> GetAdminAccessGroupsAsync(UID128 userUID, CancellationToken cancellationToken = default)
        {
            return (await REQ.New("users", "user", userUID, "adminaccessgroups")
                              .WithCancellationToken(cancellationToken)
                              .GetAsync<AdminAccessGroupsResult>()).AdminAccessGroups
                              .OrderBy(group => group.Name, StringComparer.OrdinalIgnoreCase)
                              .ToArray();
        }

        public static Task<UID128> AddGroupAsync(string name, string description, bool hidden)
        {
            return REQ.New("groups", "group")
                       .WithBody(new GroupDefinition { Name = name, Description = description, Hidden = hidden })
                       .PutAsync<UID128>();
        }

        /// <summary>
        /// Sends the same GroupDefinition body as AddGroupAsync, but to the path that carries the
        /// group UID, and also reads a UID from the reply.
        /// </summary>
        public static Task<UID128> EditGroupAsync(UID128 groupUID, string name, string description, bool hidden)
        {

            return REQ.New("groups", "group", groupUID)
                       .WithBody(new GroupDefinition { Name = name, Description = description, Hidden = hidden })
                       .PutAsync<UID128>();
        }

        public static Task<GroupNode> GetGroupAsync(UID128 groupUID)
        {
            return REQ.New("groups", "group", groupUID)
                       .GetAsync<GroupNode>();
        }

        public static Task<Blob> GetGroupPhotoAsync(UID128 groupUID)
        {
            return REQ.New("groups", "group", groupUID, "photo")
                       .GetBlobAsync();
        }

        /// <summary>
        /// All user UIDs go in one PUT body, whereas RemoveUserFromGroupAsync removes one user per
        /// call.
        /// </summary>
        public static Task AddUsersToGroupAsync(UID128 groupUID, UID128[] userUIDs)
        {
            return REQ.New("groups", "group", groupUID, "users")
                       .WithBody(userUIDs)
                       .PutAsync();
        }

        public static Task RemoveUserFromGroupAsync(UID128 groupUID, UID128 userUID)
        {
            return REQ.New("groups", "group", groupUID, "users", userUID)
                       .DeleteAsync();
        }

        public static Task DenyRequestAccessForUserFromGroupAsync(UID128 groupUID, UID128 userUID)
        {
            return REQ.New("groups", "group", groupUID, "denyaccess", userUID)
                       .PutAsync();
        }

        /// <summary>
        /// Marked ObjectLiteral for H5 so it is handled as a plain JavaScript object;
        /// GetGroupMemberCountAsync pairs it with WithObjectLiteralResponse.
        /// </summary>
        [ObjectLiteral]
        sealed class UsersCountResult
        {
            public int UsersCount { get; set; }
        }

        public static async Task<int> GetGroupMemberCountAsync(UID128 groupUID)
        {
            return (await REQ.New("groups", "group", groupUID, "userscount")
                       .WithObjectLiteralResponse()
                       .GetAsync<UsersCountResult>())
                   .UsersCount;
        }

        /// <summary>
        /// This method and GetGroupAdminMembersAsync both read UsersResult but take different
        /// fields: Users here, Admins there.
        /// </summary>
        public static async Task<ReadOnlyArray<UserResult>> GetGroupMembersAsync(UID128 groupUID)
        {
            return (await REQ.New("groups", "group", groupUID, "users")
                       .GetAsync<UsersResult>())
                   .Users;
        }

        public static async Task<ReadOnlyArray<UserResult>> GetGroupAdminMembersAsync(UID128 groupUID)
        {
            return (await REQ.New("groups", "group", groupUID, "admins")
                       .GetAsync<UsersResult>())
                   .Admins;
        }

        /// <summary>
        /// Unlike the per-user group lists, this result keeps the server's order and is not sorted.
        /// </summary>
        public static async Task<ReadOnlyArray<GroupNode>> ListAccessGroupsAsync(CancellationToken cancellationToken = default)
        {
            return (await REQ.New("groups", "accessgroups")
                              .WithCancellationToken(cancellationToken)
                              .GetAsync<AccessGroupsResult>()).AccessGroups;
        }

        public static Task DeleteTeam(UID128 groupUID)
        {
            return REQ.New("groups", "group", groupUID)
                       .DeleteAsync();
        }

        /// <summary>
        /// Parses the reply text with Boolean.Parse, which accepts "true" or "false" in any letter
        /// case and throws FormatException for any other body; this overload names no user, while
        /// IsUserAdminOfGroup asks about a given one.
        /// </summary>
        public static async Task<bool> IsAdminOfGroup(UID128 groupUID)
        {
            return Boolean.Parse(await REQ.New("groups", "group", groupUID, "isadmin")
                                           .GetAsync());
        }

        public static async Task<bool> IsUserAdminOfGroup(UID128 groupUID, UID128 userUID)
        {
            return Boolean.Parse(await REQ.New("groups", "group", groupUID, "isadmin", userUID)
                                           .GetAsync());
        }

        public static async Task<bool> IsMemberOfGroup(UID128 groupUID)
        {
            return Boolean.Parse(await REQ.New("groups", "group", groupUID, "ismember")
                                           .GetAsync());
        }

        /// <summary>
        /// Promotion and demotion are PUTs on sibling paths under
        /// groups/group/{group}/users/{user}.
        /// </summary>
        public static Task PromoteToAdmin(UID128 groupUID, UID128 userUID)
        {
            return REQ.New("groups", "group", groupUID, "users", userUID, "promote")
                       .PutAsync();
        }

        public static Task DemoteAdmin(UID128 groupUID, UID128 userUID)
        {
            return REQ.New("groups", "group", groupUID, "users", userUID, "demote")
                       .PutAsync();
        }

        /// <summary>
        /// The two-factor calls send userUID and name as query parameters on fixed login/ota paths,
        /// so each entry is addressed by the name given when it was added.
        /// </summary>
        public static Task<string[]> GetTwoFactorAuthentication(UID128 userUID)
        {
            return REQ.New("login", "ota", "list")
                       .WithParameter("userUID", userUID)
                       .GetAsync<string[]>();
        }

        /// <summary>
        /// PutAsync without a type argument yields the reply text, which becomes the string result.
        /// </summary>
        public static Task<string> AddTwoFactorAuthentication(UID128 userUID, string name)
        {
            return REQ.New("login", "ota", "add")
                       .WithParameter("userUID", userUID)
                       .WithParameter("name", name)
                       .PutAsync();
        }

        public static Task<Blob> GetTwoFactorAuthenticationQrCode(UID128 userUID, string name)
        {
            return REQ.New("login", "ota", "qrcode")
                       .WithParameter("userUID", userUID)
                       .WithParameter("name", name)
                       .GetBlobAsync();
        }

        public static Task DeleteTwoFactorAuthentication(UID128 userUID, string name)
        {
            return REQ.New("login", "ota", "delete")
                       .WithParameter("userUID", userUID)
                       .WithParameter("name", name)
                       .DeleteAsync();
        }

        /// <summary>
        /// Sends the one-time password as a third query parameter, alongside the userUID and name
        /// used by the add call.
        /// </summary>
        public static Task ConfirmTwoFactorAuthentication(UID128 userUID, string name, string otp)
        {
            return REQ.New("login", "ota", "confirm")
                       .WithParameter("userUID", userUID)
                       .WithParameter("name", name)
                       .WithParameter("otp", otp)
                       .PutAsync();
        }
    }
}
