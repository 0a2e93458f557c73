/*
 * Converts a process schema collection into a comma-separated array of {value:'UId',text:caption}
 * literals. It uses the same layout as the other converters, with the per-item overload appending
 * to a builder the caller supplies.
 */
namespace DorraVex.Core.JsonConverters
{
	using System.Text;
	using DorraVex.Common.Json;
	using DorraVex.Core.Process;

	public class ProcessSchemaCollectionJsonConvertor
	{

		public static string ToJson(ProcessSchemaCollection schemaCollection)
		{
			StringBuilder stringBuilder = new StringBuilder("[");
			bool itemWritten = false;
			foreach (ProcessSchema processSchema in schemaCollection)
			{
				if (itemWritten)
				{
					stringBuilder.Append(",");
				}
				ToJson(processSchema, stringBuilder);
				itemWritten = true;
			}
			stringBuilder.Append("]");
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Accepts any Schema. Its caption is serialized unless it is null or empty, in which case
		/// the schema Name is used instead.
		/// </summary>
		public static void ToJson(Schema schema, StringBuilder stringBuilder)
		{
			stringBuilder.Append("{value:'");
			stringBuilder.Append(schema.UId);
			stringBuilder.Append("',text:");
			stringBuilder.Append(Json.Serialize(string.IsNullOrEmpty(schema.Caption) ?
				schema.Name : schema.Caption.Value));
			stringBuilder.Append("}");
		}
	}
}
