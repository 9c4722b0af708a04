namespace Mosaik.Views
{
    public static class LabelFieldExtensions
    {
        /// <summary>
        /// A label field may hold '|'-separated fallback fields, e.g. "Title|Name".
        /// </summary>
        public static IEnumerable<string> SplitLabelField(this string field) => field.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
    }
}
