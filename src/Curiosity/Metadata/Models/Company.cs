// Company details from the metadata service (Metadata.cs).
using Mosaik.Schema;

namespace Curiosity.Metadata.Models
{
    public class Company : PlainObject
    {
    }
}
