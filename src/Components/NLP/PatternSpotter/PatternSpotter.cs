// Pattern spotter types of the NLP calls (NLP.cs).
namespace Mosaik.Components.NLP.PatternSpotter
{
    public class SerializableMatchingPattern
    {
    }

    public class ShapeAndExamples
    {
    }

    public class SpotterFromGraphInfo
    {
    }

    public class TemporaryModelTestRequest
    {
    }

    public class EntityInfo
    {
    }
}
