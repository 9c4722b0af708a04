// Stand-in for the H5 compiler's script helpers: ObjectLiteral, Script, As<T>, the shared JSON settings and es5.JSON.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace H5
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ObjectLiteralAttribute : Attribute
    {
    }

    public static class Script
    {
        /// <summary>
        /// Evaluates the JavaScript expression and converts its value to T (numbers are truncated for integer types).
        /// </summary>
        public static T Write<T>(string js)
        {
            var value = new Jint.Engine().Evaluate(js).ToObject();
            if (value is null)
            {
                return default;
            }
            if (value is T t)
            {
                return t;
            }
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (value is double d && type != typeof(float) && type != typeof(decimal) && type.IsPrimitive)
            {
                value = Math.Truncate(d);
            }
            return (T)Convert.ChangeType(value, type);
        }

        public static string DecodeURIComponent(string text) => Uri.UnescapeDataString(text);
    }

    public static class ObjectExtensions
    {
        /// <summary>
        /// Reads the object as T: parsed JSON (a JToken) or any other object goes through the shared serializer.
        /// </summary>
        public static T As<T>(this object o)
        {
            if (o is T t)
            {
                return t;
            }
            if (o is null)
            {
                return default;
            }
            var serializer = H5.Newtonsoft.Json.JsonSettings.Serializer;
            var token = o as JToken ?? JToken.FromObject(o, serializer);
            return token.ToObject<T>(serializer);
        }
    }
}

namespace H5.Newtonsoft.Json
{
    public static class JsonSettings
    {
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

        public static readonly JsonSerializer Serializer = JsonSerializer.Create(Settings);
    }
}

namespace H5.Core
{
    public static class es5
    {
        public static class JSON
        {
            /// <summary>
            /// Parses the text like the page does: dates stay strings; the result is a JToken.
            /// </summary>
            public static object parse(string text)
            {
                using var reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None };
                return JToken.ReadFrom(reader);
            }
        }
    }
}
