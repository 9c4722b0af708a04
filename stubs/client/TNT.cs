// Stand-in for the TNT translation library: no translation tables, every text is returned unchanged.
namespace TNT
{
    public static class T
    {
        public static string t(string text) => text;
    }

    public static class TranslationExtensions
    {
        public static string t(this string text) => text;
    }
}
