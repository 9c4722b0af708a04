// Mosaik.Schema: spaces and their content.
namespace Mosaik.Schema
{
    public class SpacesMetadata
    {
    }

    public class UserDefinedSpaceMetadata
    {
    }

    public class SavedSearchSpaceMetadata
    {
    }

    public class SpaceContent
    {
    }

    public class ParentSpacesResponse
    {
    }
}
