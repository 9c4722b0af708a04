// Mosaik.Schema: contacts and organizations.
namespace Mosaik.Schema
{
    public class ContactData : PlainObject
    {
    }

    public class OrganizationData : PlainObject
    {
    }
}
