using System;
using System.Collections;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace alsanex.ralleria.utilities.parsers
{
	/// <summary>
	/// Reads and writes JSON in the shapes the application works with: objects are Hashtables,
	/// arrays ArrayLists, numbers boxed floats, plus strings, bools and null. Parsing is done by
	/// System.Text.Json. Text that does not parse gives null, and getLastErrorSnippet tells where
	/// it broke.
	/// </summary>
	public static class MiniJSON
	{
		private const int SNIPPET_RADIUS = 40;

		[ThreadStatic]
		private static string _LastErrorSnippet;

		/// <summary>
		/// Decodes a JSON text. Every number comes back as a boxed float. Text that does not
		/// parse gives null, unless aThrowOnError is set, which throws the parse error instead.
		/// </summary>
		/// <param name="aJson">The JSON text.</param>
		/// <param name="aThrowOnError">Throw on text that does not parse instead of returning null.</param>
		public static object jsonDecode(string aJson, bool aThrowOnError = false)
		{
			_LastErrorSnippet = string.Empty;
			if(aJson == null)
			{
				_LastErrorSnippet = "(no text)";
				if(aThrowOnError)
				{
					throw new ArgumentNullException("aJson");
				}
				return null;
			}

			try
			{
				using(JsonDocument theDocument = JsonDocument.Parse(aJson))
				{
					return ToObject(theDocument.RootElement);
				}
			}
			catch(JsonException e)
			{
				_LastErrorSnippet = MakeSnippet(aJson, e);
				if(aThrowOnError)
				{
					throw;
				}
				return null;
			}
		}

		/// <summary>
		/// Encodes dictionaries, lists, strings, bools, numbers and null as JSON. Numbers are
		/// written in the invariant culture; any other value is written as its string.
		/// </summary>
		public static string jsonEncode(object aValue)
		{
			StringBuilder theBuilder = new StringBuilder();
			WriteValue(theBuilder, aValue);
			return theBuilder.ToString();
		}

		/// <summary>
		/// The text around the place where the last failed decode broke, with its line and
		/// position; empty when the last decode succeeded.
		/// </summary>
		public static string getLastErrorSnippet()
		{
			return _LastErrorSnippet ?? string.Empty;
		}

		private static object ToObject(JsonElement aElement)
		{
			switch(aElement.ValueKind)
			{
				case JsonValueKind.Object:
					Hashtable theTable = new Hashtable();
					foreach(JsonProperty theProperty in aElement.EnumerateObject())
					{
						theTable[theProperty.Name] = ToObject(theProperty.Value);
					}
					return theTable;

				case JsonValueKind.Array:
					ArrayList theList = new ArrayList();
					foreach(JsonElement theItem in aElement.EnumerateArray())
					{
						theList.Add(ToObject(theItem));
					}
					return theList;

				case JsonValueKind.String:
					return aElement.GetString();

				case JsonValueKind.Number:
					return (float)double.Parse(aElement.GetRawText(), NumberStyles.Float, CultureInfo.InvariantCulture);

				case JsonValueKind.True:
					return true;

				case JsonValueKind.False:
					return false;

				default:
					return null;
			}
		}

		private static void WriteValue(StringBuilder aBuilder, object aValue)
		{
			if(aValue == null)
			{
				aBuilder.Append("null");
			}
			else if(aValue is string)
			{
				WriteString(aBuilder, (string)aValue);
			}
			else if(aValue is bool)
			{
				aBuilder.Append((bool)aValue ? "true" : "false");
			}
			else if(aValue is IDictionary)
			{
				bool isFirst = true;
				aBuilder.Append('{');
				foreach(DictionaryEntry theEntry in (IDictionary)aValue)
				{
					if(!isFirst)
					{
						aBuilder.Append(',');
					}
					isFirst = false;
					WriteString(aBuilder, theEntry.Key.ToString());
					aBuilder.Append(':');
					WriteValue(aBuilder, theEntry.Value);
				}
				aBuilder.Append('}');
			}
			else if(aValue is IList)
			{
				bool isFirst = true;
				aBuilder.Append('[');
				foreach(object theItem in (IList)aValue)
				{
					if(!isFirst)
					{
						aBuilder.Append(',');
					}
					isFirst = false;
					WriteValue(aBuilder, theItem);
				}
				aBuilder.Append(']');
			}
			else if(aValue is float)
			{
				aBuilder.Append(((float)aValue).ToString("R", CultureInfo.InvariantCulture));
			}
			else if(aValue is double)
			{
				aBuilder.Append(((double)aValue).ToString("R", CultureInfo.InvariantCulture));
			}
			else if(aValue is int || aValue is long || aValue is short || aValue is byte || aValue is sbyte
				|| aValue is uint || aValue is ulong || aValue is ushort || aValue is decimal)
			{
				aBuilder.Append(Convert.ToString(aValue, CultureInfo.InvariantCulture));
			}
			else
			{
				WriteString(aBuilder, Convert.ToString(aValue, CultureInfo.InvariantCulture));
			}
		}

		private static void WriteString(StringBuilder aBuilder, string aText)
		{
			aBuilder.Append('"');
			foreach(char c in aText)
			{
				switch(c)
				{
					case '"': aBuilder.Append("\\\""); break;
					case '\\': aBuilder.Append("\\\\"); break;
					case '\b': aBuilder.Append("\\b"); break;
					case '\f': aBuilder.Append("\\f"); break;
					case '\n': aBuilder.Append("\\n"); break;
					case '\r': aBuilder.Append("\\r"); break;
					case '\t': aBuilder.Append("\\t"); break;
					default:
						if(c < ' ')
						{
							aBuilder.AppendFormat("\\u{0:x4}", (int)c);
						}
						else
						{
							aBuilder.Append(c);
						}
						break;
				}
			}
			aBuilder.Append('"');
		}

		private static string MakeSnippet(string aJson, JsonException aError)
		{
			// The error gives a line number and a byte position in that line; the snippet is the
			// text of that line around the position.
			string[] theLines = aJson.Split('\n');
			int theLine = (int)Math.Min(aError.LineNumber ?? 0, theLines.Length - 1);
			string theText = theLines[theLine];
			int thePosition = (int)Math.Min(aError.BytePositionInLine ?? 0, theText.Length);
			int theStart = Math.Max(0, thePosition - SNIPPET_RADIUS);
			int theEnd = Math.Min(theText.Length, thePosition + SNIPPET_RADIUS);
			return string.Format("JSON error at line {0}, position {1}: {2}", theLine + 1, thePosition + 1,
				theText.Substring(theStart, theEnd - theStart).Trim());
		}
	}
}
