// Mosaik.Schema: spaces and their content.
namespace Mosaik.Schema
{
    /// <summary>
    /// Declares no members of its own, and the four types below declare none either.
    /// </summary>
    public class SpacesMetadata : PlainObject
    {
    }

    public class UserDefinedSpaceMetadata : PlainObject
    {
    }

    public class SavedSearchSpaceMetadata : PlainObject
    {
    }

    public class SpaceContent : PlainObject
    {
    }

    public class ParentSpacesResponse : PlainObject
    {
    }
}
