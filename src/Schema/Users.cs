// Mosaik.Schema: users, groups, shared access, passwords, tokens and sign-in providers.
namespace Mosaik.Schema
{
    public class UserData : PlainObject
    {
    }

    public class UserPreferencesShared : PlainObject
    {
    }

    public class ProtectedPassword : PlainObject
    {
        public string NewPassword { get; set; }
    }

    public class UserAndToken : PlainObject
    {
    }

    public class UserResult : PlainObject
    {
    }

    /// <summary>
    /// Users and Admins are separate lists of the same UserResult type, and both start null because
    /// nothing here fills them.
    /// </summary>
    public class UsersResult : PlainObject
    {
        public ReadOnlyArray<UserResult> Users { get; set; }
        public ReadOnlyArray<UserResult> Admins { get; set; }
    }

    public class GroupNode : PlainObject
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// Unlike GroupNode, which carries only Name and is the element type of both access-group
    /// results, a GroupDefinition also holds Description and Hidden.
    /// </summary>
    public class GroupDefinition : PlainObject
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public bool Hidden { get; set; }
    }

    public class AccessGroupsResult : PlainObject
    {
        public ReadOnlyArray<GroupNode> AccessGroups { get; set; }
    }

    public class AdminAccessGroupsResult : PlainObject
    {
        /// <summary>
        /// Has the same element type as AccessGroupsResult, and only the property name differs.
        /// </summary>
        public ReadOnlyArray<GroupNode> AdminAccessGroups { get; set; }
    }

    public class AccessListResponse : PlainObject
    {
    }

    public class TokenSummary : PlainObject
    {
    }

    public class EnabledSsoProviders : PlainObject
    {
    }
}
