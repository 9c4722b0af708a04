// Stand-in for the UID library: 128-bit and 64-bit ids, each a fixed-length string of base-62 characters.
using System.ComponentModel;
using System.Globalization;
using System.Security.Cryptography;
using Newtonsoft.Json;

namespace UID
{
    [JsonConverter(typeof(UIDJsonConverter))]
    [TypeConverter(typeof(UIDTypeConverter))]
    public sealed class UID128 : IEquatable<UID128>
    {
        internal const int Length = 22;

        public static readonly UID128 Empty = new UID128(new string('0', Length));

        private readonly string _value;

        public UID128(string uid)
        {
            _value = IsValid(uid) ? uid : throw new FormatException("Invalid UID128: " + uid);
        }

        public static UID128 New() => new UID128(Base62.Random(Length));

        public static bool IsNull(UID128 uid) => uid is null || uid == Empty;

        public static bool IsValid(string uid) => Base62.IsId(uid, Length);

        public static bool LooksValid(string uid) => Base62.IsId(uid, Length);

        public static implicit operator string(UID128 uid) => uid?._value;

        public static bool operator ==(UID128 a, UID128 b) => a is null ? b is null : a.Equals(b);

        public static bool operator !=(UID128 a, UID128 b) => !(a == b);

        public bool Equals(UID128 other) => other is not null && other._value == _value;

        public override bool Equals(object obj) => obj is UID128 other && Equals(other);

        public override int GetHashCode() => _value.GetHashCode();

        public override string ToString() => _value;
    }

    [JsonConverter(typeof(UIDJsonConverter))]
    [TypeConverter(typeof(UIDTypeConverter))]
    public sealed class UID64 : IEquatable<UID64>
    {
        internal const int Length = 11;

        private readonly string _value;

        public UID64(string uid)
        {
            _value = IsValid(uid) ? uid : throw new FormatException("Invalid UID64: " + uid);
        }

        public static UID64 New() => new UID64(Base62.Random(Length));

        public static bool IsValid(string uid) => Base62.IsId(uid, Length);

        public static implicit operator string(UID64 uid) => uid?._value;

        public static bool operator ==(UID64 a, UID64 b) => a is null ? b is null : a.Equals(b);

        public static bool operator !=(UID64 a, UID64 b) => !(a == b);

        public bool Equals(UID64 other) => other is not null && other._value == _value;

        public override bool Equals(object obj) => obj is UID64 other && Equals(other);

        public override int GetHashCode() => _value.GetHashCode();

        public override string ToString() => _value;
    }

    internal static class Base62
    {
        private const string Digits = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";

        public static bool IsId(string text, int length) => text is not null && text.Length == length && text.All(c => Digits.Contains(c));

        public static string Random(int length) => new string(RandomNumberGenerator.GetItems<char>(Digits, length));
    }

    /// <summary>
    /// Reads and writes a UID as its string form in JSON values.
    /// </summary>
    public sealed class UIDJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(UID128) || objectType == typeof(UID64);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return reader.TokenType == JsonToken.Null ? null : UIDTypeConverter.Parse(objectType, Convert.ToString(reader.Value, CultureInfo.InvariantCulture));
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value?.ToString());
        }
    }

    /// <summary>
    /// Converts a UID to and from its string form, which is how JSON dictionary keys are read and written.
    /// </summary>
    public sealed class UIDTypeConverter : TypeConverter
    {
        private readonly Type _type;

        public UIDTypeConverter(Type type)
        {
            _type = type;
        }

        internal static object Parse(Type type, string uid) => type == typeof(UID64) ? new UID64(uid) : new UID128(uid);

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) => destinationType == typeof(string) || base.CanConvertTo(context, destinationType);

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) => value is string s ? Parse(_type, s) : base.ConvertFrom(context, culture, value);

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) => destinationType == typeof(string) ? value?.ToString() : base.ConvertTo(context, culture, value, destinationType);
    }
}
