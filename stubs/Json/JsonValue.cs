// Stand-in for Silverlight's System.Json (JsonValue, JsonObject, JsonArray, JsonPrimitive): reads and writes through System.Text.Json.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;

namespace System.Json
{
    /// <summary>
    /// This stub lacks the JsonType property and the base-type int indexer and Count that
    /// System.Json's JsonValue has. Code that uses them must cast to JsonArray or JsonObject here.
    /// </summary>
    public abstract class JsonValue : IEnumerable
    {
        public virtual JsonValue this[string key]
        {
            get { throw new InvalidOperationException(); }
            set { throw new InvalidOperationException(); }
        }

        public virtual bool ContainsKey(string key)
        {
            throw new InvalidOperationException();
        }

        public static JsonValue Parse(string jsonString)
        {
            using (JsonDocument document = JsonDocument.Parse(jsonString))
            {
                return FromElement(document.RootElement);
            }
        }

        public static JsonValue Load(Stream stream)
        {
            using (JsonDocument document = JsonDocument.Parse(stream))
            {
                return FromElement(document.RootElement);
            }
        }

        static JsonValue FromElement(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    JsonObject o = new JsonObject();
                    foreach (JsonProperty p in element.EnumerateObject())
                        o[p.Name] = FromElement(p.Value);
                    return o;
                case JsonValueKind.Array:
                    JsonArray a = new JsonArray();
                    foreach (JsonElement e in element.EnumerateArray())
                        a.Add(FromElement(e));
                    return a;
                case JsonValueKind.String:
                    return new JsonPrimitive(element.GetString());
                case JsonValueKind.Number:
                    return new JsonPrimitive(element.GetDouble());
                case JsonValueKind.True:
                    return new JsonPrimitive(true);
                case JsonValueKind.False:
                    return new JsonPrimitive(false);
                default:
                    return null;
            }
        }

        public void Save(Stream stream)
        {
            using (Utf8JsonWriter writer = new Utf8JsonWriter(stream))
            {
                Write(writer, this);
            }
        }

        public override string ToString()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                Save(stream);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        internal static void Write(Utf8JsonWriter writer, JsonValue value)
        {
            if (value == null)
                writer.WriteNullValue();
            else
                value.WriteTo(writer);
        }

        internal abstract void WriteTo(Utf8JsonWriter writer);

        IEnumerator IEnumerable.GetEnumerator()
        {
            throw new InvalidOperationException();
        }

        public static implicit operator JsonValue(string value) { return new JsonPrimitive(value); }
        public static implicit operator JsonValue(double value) { return new JsonPrimitive(value); }
        public static implicit operator JsonValue(int value) { return new JsonPrimitive(value); }
        public static implicit operator JsonValue(bool value) { return new JsonPrimitive(value); }

        public static explicit operator string(JsonValue value) { return value == null ? null : Convert.ToString(((JsonPrimitive)value).Value, CultureInfo.InvariantCulture); }
        public static explicit operator double(JsonValue value) { return Convert.ToDouble(((JsonPrimitive)value).Value, CultureInfo.InvariantCulture); }
        public static explicit operator int(JsonValue value) { return Convert.ToInt32(((JsonPrimitive)value).Value, CultureInfo.InvariantCulture); }
        public static explicit operator bool(JsonValue value) { return Convert.ToBoolean(((JsonPrimitive)value).Value, CultureInfo.InvariantCulture); }
    }

    public class JsonPrimitive : JsonValue
    {
        public JsonPrimitive(string value) { Value = value; }
        public JsonPrimitive(double value) { Value = value; }
        /// <summary>
        /// The int is stored as a double, so Value reads back as a double. System.Json keeps an int
        /// primitive as an int.
        /// </summary>
        public JsonPrimitive(int value) { Value = (double)value; }
        public JsonPrimitive(bool value) { Value = value; }

        public object Value { get; private set; }

        internal override void WriteTo(Utf8JsonWriter writer)
        {
            if (Value is string)
                writer.WriteStringValue((string)Value);
            else if (Value is bool)
                writer.WriteBooleanValue((bool)Value);
            else if (double.IsFinite((double)Value))
                writer.WriteNumberValue((double)Value);
            else
                writer.WriteStringValue(((double)Value).ToString(CultureInfo.InvariantCulture));
        }
    }

    public class JsonObject : JsonValue, IDictionary<string, JsonValue>
    {
        readonly Dictionary<string, JsonValue> _map = new Dictionary<string, JsonValue>();

        public override JsonValue this[string key]
        {
            get { return _map[key]; }
            set { _map[key] = value; }
        }

        public int Count { get { return _map.Count; } }

        public override bool ContainsKey(string key) { return _map.ContainsKey(key); }

        public void Add(string key, JsonValue value) { _map.Add(key, value); }

        public bool Remove(string key) { return _map.Remove(key); }

        public bool TryGetValue(string key, out JsonValue value) { return _map.TryGetValue(key, out value); }

        public ICollection<string> Keys { get { return _map.Keys; } }

        public ICollection<JsonValue> Values { get { return _map.Values; } }

        public void Clear() { _map.Clear(); }

        public IEnumerator<KeyValuePair<string, JsonValue>> GetEnumerator() { return _map.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return _map.GetEnumerator(); }

        ICollection<KeyValuePair<string, JsonValue>> Pairs { get { return _map; } }
        bool ICollection<KeyValuePair<string, JsonValue>>.IsReadOnly { get { return false; } }
        void ICollection<KeyValuePair<string, JsonValue>>.Add(KeyValuePair<string, JsonValue> item) { Pairs.Add(item); }
        bool ICollection<KeyValuePair<string, JsonValue>>.Contains(KeyValuePair<string, JsonValue> item) { return Pairs.Contains(item); }
        void ICollection<KeyValuePair<string, JsonValue>>.CopyTo(KeyValuePair<string, JsonValue>[] array, int index) { Pairs.CopyTo(array, index); }
        bool ICollection<KeyValuePair<string, JsonValue>>.Remove(KeyValuePair<string, JsonValue> item) { return Pairs.Remove(item); }

        internal override void WriteTo(Utf8JsonWriter writer)
        {
            writer.WriteStartObject();
            foreach (KeyValuePair<string, JsonValue> pair in _map)
            {
                writer.WritePropertyName(pair.Key);
                Write(writer, pair.Value);
            }
            writer.WriteEndObject();
        }
    }

    public class JsonArray : JsonValue, IList<JsonValue>
    {
        readonly List<JsonValue> _list;

        public JsonArray() { _list = new List<JsonValue>(); }

        public JsonArray(IEnumerable<JsonValue> items) { _list = new List<JsonValue>(items); }

        public JsonValue this[int index]
        {
            get { return _list[index]; }
            set { _list[index] = value; }
        }

        public int Count { get { return _list.Count; } }

        public bool IsReadOnly { get { return false; } }

        public void Add(JsonValue item) { _list.Add(item); }
        public void Clear() { _list.Clear(); }
        public bool Contains(JsonValue item) { return _list.Contains(item); }
        public void CopyTo(JsonValue[] array, int arrayIndex) { _list.CopyTo(array, arrayIndex); }
        public int IndexOf(JsonValue item) { return _list.IndexOf(item); }
        public void Insert(int index, JsonValue item) { _list.Insert(index, item); }
        public bool Remove(JsonValue item) { return _list.Remove(item); }
        public void RemoveAt(int index) { _list.RemoveAt(index); }
        public IEnumerator<JsonValue> GetEnumerator() { return _list.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return _list.GetEnumerator(); }

        internal override void WriteTo(Utf8JsonWriter writer)
        {
            writer.WriteStartArray();
            foreach (JsonValue item in _list)
                Write(writer, item);
            writer.WriteEndArray();
        }
    }
}
