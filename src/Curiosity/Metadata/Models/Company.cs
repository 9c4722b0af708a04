// Company details from the metadata service (Metadata.cs).
namespace Curiosity.Metadata.Models
{
    public class Company
    {
    }
}
