/*
 * Builds an array literal of {value, text} pairs from schema columns. The value is the column UId
 * in single quotes, and the text is its caption passed through Json.Serialize. Keys are unquoted,
 * so the output is a JavaScript object literal rather than strict JSON.
 */
namespace DorraVex.Core.JsonConverters
{
	using System;
	using System.Text;
	using DorraVex.Core.Entities;
	using DorraVex.Common;
	using DorraVex.Common.Json;

	public class EntitySchemaColumnJsonConverter
	{
		public static string ToJson(EntitySchemaColumnCollection collection, string[] filteredTypes, bool includeVirtual)
		{
			bool containsFilteredTypes = filteredTypes != null
				&& filteredTypes.Length > 0;
			StringBuilder stringBuilder = new StringBuilder("[");
			bool itemWritten = false;
			foreach (EntitySchemaColumn column in collection)
			{
				// isMatched means the column is skipped. When a filter list is given, a column is
				// kept only if its data value type name equals one of the entries (ordinal,
				// case-sensitive); for example, ["Text"] keeps only Text columns. Virtual columns
				// are also skipped when includeVirtual is false.
				bool isMatched = false;
				if (containsFilteredTypes)
				{
					isMatched = true;
					foreach (string filteredType in filteredTypes)
					{
						if (filteredType.Equals(column.DataValueType.Name, StringComparison.Ordinal))
						{
							isMatched = false;
							break;
						}
					}
				}
				if (!isMatched && column.IsVirtual && !includeVirtual)
				{
					isMatched = true;
				}
				if (!isMatched)
				{
					if (itemWritten)
					{
						stringBuilder.Append(",");
					}
					itemWritten = true;
					stringBuilder.Append("{value:'");
					stringBuilder.Append(column.UId);
					stringBuilder.Append("',text:");
					stringBuilder.Append(Json.Serialize(column.Caption.ToString()));
					stringBuilder.Append("}");
				}
			}
			stringBuilder.Append("]");
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Passes no filter and includes virtual columns, so every column is written.
		/// </summary>
		public static string ToJson(EntitySchemaColumnCollection collection)
		{
			return ToJson(collection, null, true);
		}
	}
}
