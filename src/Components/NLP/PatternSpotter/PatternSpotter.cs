// Pattern spotter types of the NLP calls (NLP.cs).
using Mosaik.Schema;

namespace Mosaik.Components.NLP.PatternSpotter
{
    /// <summary>
    /// Declares no properties, so each JSON field it is read from lands in the inherited Fields
    /// dictionary and is serialized back unchanged.
    /// </summary>
    public class SerializableMatchingPattern : PlainObject
    {
    }

    public class ShapeAndExamples : PlainObject
    {
    }

    public class SpotterFromGraphInfo : PlainObject
    {
    }

    public class TemporaryModelTestRequest : PlainObject
    {
    }

    public class EntityInfo : PlainObject
    {
    }
}
