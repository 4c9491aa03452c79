/*
 * Converts objects, dictionaries and lists to and from JSON text with DataContractJsonSerializer.
 * JsonSerializer<T> turns the stream into text with Encoding.Default and reads it back the same
 * way, so text produced here round-trips. The dictionary helper stores each entry as a two-element
 * array and converts keys and values back to their declared types on reading. The list helper goes
 * through an array of T.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;

namespace ContentManager.Util
{
	/// <summary>
	/// Encapsulates serialize-ability of a particular object instance.
	/// </summary>
	public class JsonSerializer<T>
	{
		public string Serialize(T input)
		{
			var serializer = new DataContractJsonSerializer(typeof(T));
			var json = string.Empty;

			using (var output = new MemoryStream())
			{
				serializer.WriteObject(output, input);
				json = Encoding.Default.GetString(output.ToArray());
			}

			return json;
		}

		public T Deserialize(string input)
		{
			var t = default(T);

			// A null input yields default(T) rather than an exception.
			if (input != null)
			{
				using (var mem = new MemoryStream(Encoding.Default.GetBytes(input)))
				{
					var serializer = new DataContractJsonSerializer(typeof(T));
					t = (T)serializer.ReadObject(mem);
				}
			}

			return t;
		}
	}

    public static class JsonDictionarySerializer
    {
		public static string Serialize<TKey, TValue>(IDictionary<TKey, TValue> dictionary)
		{
			// A null dictionary serializes as an empty outer array.
			var input = dictionary ?? new Dictionary<TKey, TValue>();
			var values = new object[input.Keys.Count][];

			var index = 0;
			foreach (var key in input.Keys)
			{
				var value = input[key];
				// Each entry becomes a two-element [key, value] array in insertion order of Keys.
				values[index++] = new object[] { key, value };
			}

			var convert = new JsonSerializer<object[][]>();
			return convert.Serialize(values);
		}

		public static void Deserialize<TKey, TValue>(string data, IDictionary<TKey, TValue> output)
		{
			// Cleared before parsing, so if parsing throws the output is left empty.
			output.Clear();

			var convert = new JsonSerializer<object[][]>();
			var values = convert.Deserialize(data);
			if (values != null)
			{
				foreach (var pair in values)
				{
					// Object-typed data comes back in the JSON's own types (int, string), so a key or
					// value of another type is read again as that type.
					var key = ReadAs<TKey>(pair[0]);
					// A repeated key keeps its last value, because the indexer overwrites.
					output[key] = ReadAs<TValue>(pair[1]);
				}
			}
		}

		private static T ReadAs<T>(object value)
		{
			// Null or already-typed values are cast directly; anything else is written back to
			// JSON as object and read again as T.
			return value == null || value is T
				? (T)value
				: new JsonSerializer<T>().Deserialize(new JsonSerializer<object>().Serialize(value));
		}
	}

	public static class JsonListSerializer
	{
		public static string Serialize<T>(IList<T> list)
		{
			var input = (list ?? new List<T>()).ToArray();
			var convert = new JsonSerializer<T[]>();
			return convert.Serialize(input);
		}

		public static void Deserialize<T>(string data, IList<T> output)
		{
			var convert = new JsonSerializer<T[]>();
			var input = convert.Deserialize(data);
			// Cleared only after parsing succeeds, so a parse failure leaves the existing items in
			// place, unlike the dictionary helper.
			output.Clear();
			if (input != null)
			{
				foreach (var item in input)
				{
					output.Add(item);
				}
			}
		}
	}
}
