// Mosaik.Schema: contacts and organizations.
namespace Mosaik.Schema
{
    public class ContactData
    {
    }

    public class OrganizationData
    {
    }
}
