namespace Mosaik
{
    /// <summary>
    /// A single value wrapped in a JSON object: {"Value": ...}.
    /// </summary>
    public class JsonValue<T>
    {
        public T Value { get; set; }
    }
}
