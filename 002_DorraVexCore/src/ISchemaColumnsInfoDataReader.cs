/*
 * Declares a reader for schema column info: data type, lengths, precision, size and nullability.
 */
namespace DorraVex.Core
{
	public interface ISchemaColumnsInfoDataReader
	{
		string GetDataTypeValue();
		int GetCharacterMaxLengthValue();
		int GetPrecisionValue();
		int GetSizeValue();
		bool GetIsNullableValue();
	}
}
