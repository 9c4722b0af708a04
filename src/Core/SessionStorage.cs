using System.Collections.Concurrent;

namespace Mosaik.Core
{
    /// <summary>
    /// The page's session storage: string values by key, kept for the life of the page.
    /// </summary>
    public static class SessionStorage
    {
        private static readonly ConcurrentDictionary<string, string> _values = new ConcurrentDictionary<string, string>();

        public static bool TryGet(string key, out string value) => _values.TryGetValue(key, out value);

        public static void Set(string key, string value) => _values[key] = value;

        public static void Delete(string key) => _values.TryRemove(key, out _);
    }
}
