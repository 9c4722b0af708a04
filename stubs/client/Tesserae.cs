// Stand-in for the Tesserae UI library: the few components, helpers and extensions the API calls.
using System.Collections;
using H5.Core;
using Newtonsoft.Json;

namespace Tesserae
{
    [JsonConverter(typeof(ReadOnlyArrayJsonConverter))]
    public sealed class ReadOnlyArray<T> : IEnumerable<T>
    {
        private readonly T[] _items;

        public ReadOnlyArray(T[] items)
        {
            _items = items ?? Array.Empty<T>();
        }

        public static implicit operator ReadOnlyArray<T>(T[] items) => items is null ? null : new ReadOnlyArray<T>(items);

        public int Length => _items.Length;

        public T this[int index] => _items[index];

        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)_items).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// Reads and writes any ReadOnlyArray&lt;T&gt; as a JSON array.
    /// </summary>
    public sealed class ReadOnlyArrayJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType.IsGenericType && objectType.GetGenericTypeDefinition() == typeof(ReadOnlyArray<>);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }
            var items = serializer.Deserialize(reader, objectType.GetGenericArguments()[0].MakeArrayType());
            return Activator.CreateInstance(objectType, items);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteStartArray();
            foreach (var item in (IEnumerable)value)
            {
                serializer.Serialize(writer, item);
            }
            writer.WriteEndArray();
        }
    }

    public sealed class SingleSemaphoreSlim
    {
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        public Task WaitAsync() => _semaphore.WaitAsync();

        public void Release() => _semaphore.Release();
    }

    public interface IComponent
    {
        dom.HTMLElement Render();
    }

    public static class ComponentExtensions
    {
        /// <summary>
        /// Runs the action whenever the component's element is mounted, and at once if it already is.
        /// </summary>
        public static void WhenMounted(this IComponent component, Action action)
        {
            var element = component.Render();
            element.Mounted += action;
            if (element.isConnected)
            {
                action();
            }
        }

        public static void WhenRemoved(this IComponent component, Action action)
        {
            component.Render().Removed += action;
        }
    }

    public static class Router
    {
        public static void Navigate(string url, bool prepend = false)
        {
            dom.window.location.href = url;
        }
    }

    public static class UI
    {
        public static TextBlock TextBlock(string text) => new TextBlock { Text = text };

        public static Toast Toast() => new Toast();

        public static Image Image(string src, string fallbackSrc) => new Image { Source = src, FallbackSource = fallbackSrc };
    }

    public class TextBlock
    {
        public string Text { get; set; }

        public bool BreaksSpaces { get; private set; }

        public TextBlock BreakSpaces()
        {
            BreaksSpaces = true;
            return this;
        }
    }

    /// <summary>
    /// Prints what it shows to standard error and records it in Shown.
    /// </summary>
    public class Toast
    {
        public static readonly List<string> Shown = new List<string>();

        /// <summary>
        /// The duration is ignored here, while Tesserae's Toast uses it for how long the toast
        /// stays shown.
        /// </summary>
        public Toast Duration(TimeSpan duration) => this;

        public void Information(TextBlock message) => Show("information", message.Text);

        public void Error(string message) => Show("error", message);

        /// <summary>
        /// Empty here, while Tesserae's Hide takes away a toast that is showing.
        /// </summary>
        public void Hide()
        {
        }

        private static void Show(string kind, string message)
        {
            lock (Shown)
            {
                Shown.Add(message);
            }
            Console.Error.WriteLine("toast " + kind + ": " + message);
        }
    }

    public class Image
    {
        public string Source { get; set; }

        public string FallbackSource { get; set; }

        /// <summary>
        /// Returns the image unchanged, while Tesserae's Contain makes the image scale to fit
        /// inside its box.
        /// </summary>
        public Image Contain() => this;
    }

    public static class FireAndForgetExtensions
    {
        /// <summary>
        /// Lets the task run on; a failure is written with console.error.
        /// </summary>
        public static void FireAndForget(this Task task)
        {
            task.ContinueWith(t => dom.console.error("Task failed", t.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }
    }

    public static class DictionaryExtensions
    {
        public static V AddOrUpdate<K, V>(this Dictionary<K, V> dictionary, K key, Func<K, V> add, Func<K, V, V> update)
        {
            var value = dictionary.TryGetValue(key, out var current) ? update(key, current) : add(key);
            dictionary[key] = value;
            return value;
        }

        public static V GetOrAdd<K, V>(this Dictionary<K, V> dictionary, K key, Func<K, V> add)
        {
            if (!dictionary.TryGetValue(key, out var value))
            {
                value = add(key);
                dictionary[key] = value;
            }
            return value;
        }
    }
}
