// Mosaik.Schema: users, groups, shared access, passwords, tokens and sign-in providers.
namespace Mosaik.Schema
{
    public class UserData
    {
    }

    public class UserPreferencesShared
    {
    }

    public class ProtectedPassword
    {
        public string NewPassword { get; set; }
    }

    public class UserAndToken
    {
    }

    public class UserResult
    {
    }

    public class UsersResult
    {
        public ReadOnlyArray<UserResult> Users { get; set; }
        public ReadOnlyArray<UserResult> Admins { get; set; }
    }

    public class GroupNode
    {
        public string Name { get; set; }
    }

    public class GroupDefinition
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public bool Hidden { get; set; }
    }

    public class AccessGroupsResult
    {
        public ReadOnlyArray<GroupNode> AccessGroups { get; set; }
    }

    public class AdminAccessGroupsResult
    {
        public ReadOnlyArray<GroupNode> AdminAccessGroups { get; set; }
    }

    public class AccessListResponse
    {
    }

    public class TokenSummary
    {
    }

    public class EnabledSsoProviders
    {
    }
}
