using Mosaik.Schema;

namespace Mosaik
{
    public static class Languages
    {
        /// <summary>
        /// The language code is the last part of the member name, e.g. german_DE_de gives "de";
        /// a plain name gives its first two letters, e.g. English gives "en".
        /// </summary>
        public static string EnumToCode(Language language)
        {
            var parts = language.ToString().Split('_');
            return parts.Length > 1 ? parts.Last() : parts[0].Substring(0, 2).ToLowerInvariant();
        }
    }
}
