/*
 * Writes manager items, or arbitrary value/text pairs, as {value:'...',text:...} object literals
 * into a StringBuilder. Items are comma-separated inside square brackets, and the single-item
 * overloads append to a builder the caller owns.
 */
namespace DorraVex.Core.JsonConverters
{
	using System.Collections.Generic;
	using System.Text;
	using DorraVex.Common.Json;

	public class ManagerItemJsonConverter
	{
		public static string ToJson(IEnumerable<IManagerItem> managerItemCollection)
		{
			StringBuilder stringBuilder = new StringBuilder("[");
			bool itemWritten = false;
			foreach (IManagerItem managerItem in managerItemCollection)
			{
				if (itemWritten)
				{
					stringBuilder.Append(",");
				}
				ToJson(managerItem, stringBuilder);
				itemWritten = true;
			}
			stringBuilder.Append("]");
			return stringBuilder.ToString();
		}

		/// <summary>
		/// The caption falls back to Name when it is null or empty. The text goes through
		/// Json.Serialize, while the UId is written raw between the quotes.
		/// </summary>
		public static void ToJson(IManagerItem managerItem, StringBuilder stringBuilder)
		{
			stringBuilder.Append("{value:'");
			stringBuilder.Append(managerItem.UId);
			stringBuilder.Append("',text:");
			stringBuilder.Append(Json.Serialize(string.IsNullOrEmpty(managerItem.Caption) ?
				managerItem.Name : managerItem.Caption.Value));
			stringBuilder.Append("}");
		}

		/// <summary>
		/// Here both parts are quoted by hand: single quotes become \' and CR/LF characters are
		/// dropped from the text. A null value or text produces ''.
		/// </summary>
		public static void ToJson(object value, object text, StringBuilder stringBuilder) {
			stringBuilder.Append("{value:'");
			stringBuilder.Append(value == null ? null : value.ToString().Replace("'", "\\'"));
			stringBuilder.Append("',text:'");
			stringBuilder.Append(text == null ? null :
					new StringBuilder(text.ToString()).Replace("'", "\\'").Replace("\r", string.Empty).Replace("\n", string.Empty));
			stringBuilder.Append("'}");
		}
	}
}
