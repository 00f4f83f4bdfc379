// Stand-in for System.Json (not served by the registries): JsonValue, JsonObject, JsonArray and
// JsonType with the members Constants and MapData call; System.Text.Json does the parsing.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;

namespace System.Json
{
	public enum JsonType { String, Number, Object, Array, Boolean }

	public class JsonValue
	{
		private readonly JsonElement element;

		internal JsonValue(JsonElement element) { this.element = element; }

		public virtual JsonType JsonType => element.ValueKind == JsonValueKind.String ? JsonType.String :
			element.ValueKind == JsonValueKind.Number ? JsonType.Number : JsonType.Boolean;

		public static JsonValue Load(TextReader reader)
		{
			using (JsonDocument document = JsonDocument.Parse(reader.ReadToEnd()))
				return From(document.RootElement.Clone());
		}

		internal static JsonValue From(JsonElement element)
		{
			switch (element.ValueKind)
			{
				case JsonValueKind.Object: return new JsonObject(element);
				case JsonValueKind.Array: return new JsonArray(element);
				case JsonValueKind.Null: return null;
				default: return new JsonValue(element);
			}
		}

		public virtual bool ContainsKey(string key) => throw new InvalidOperationException();
		public virtual JsonValue this[string key] => throw new InvalidOperationException();
		public virtual JsonValue this[int index] => throw new InvalidOperationException();

		// A string comes back quoted with only \" and \n escaped, every other character as it is;
		// a number as its digits.
		public override string ToString()
		{
			if (element.ValueKind != JsonValueKind.String)
				return element.GetRawText();
			// Backslashes and control characters other than newline are copied unescaped here,
			// whereas System.Json escapes them.
			StringBuilder builder = new StringBuilder("\"");
			foreach (char c in element.GetString())
				builder.Append(c == '"' ? "\\\"" : c == '\n' ? "\\n" : c.ToString());
			return builder.Append('"').ToString();
		}
	}

	public class JsonObject : JsonValue, IEnumerable<KeyValuePair<string, JsonValue>>
	{
		private readonly Dictionary<string, JsonValue> members = new Dictionary<string, JsonValue>();

		internal JsonObject(JsonElement element) : base(element)
		{
			foreach (JsonProperty property in element.EnumerateObject())
				members[property.Name] = From(property.Value);
		}

		public override JsonType JsonType => JsonType.Object;
		public ICollection<string> Keys => members.Keys;
		public override bool ContainsKey(string key) => members.ContainsKey(key);
		public override JsonValue this[string key] => members[key];
		public IEnumerator<KeyValuePair<string, JsonValue>> GetEnumerator() => members.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class JsonArray : JsonValue, IEnumerable<JsonValue>
	{
		private readonly List<JsonValue> items = new List<JsonValue>();

		internal JsonArray(JsonElement element) : base(element)
		{
			foreach (JsonElement item in element.EnumerateArray())
				items.Add(From(item));
		}

		public override JsonType JsonType => JsonType.Array;
		public int Count => items.Count;
		public override JsonValue this[int index] => items[index];
		public IEnumerator<JsonValue> GetEnumerator() => items.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
