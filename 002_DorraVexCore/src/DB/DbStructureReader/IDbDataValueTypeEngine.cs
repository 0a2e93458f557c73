namespace DorraVex.Core.DB.DbStructureReader
{
	using DorraVex.Common;

	#region Interface: IDbDataValueTypeEngine

	/// <summary>
	/// Database engine that tells the data value type of a table column.
	/// </summary>
	public interface IDbDataValueTypeEngine
	{

		/// <summary>
		/// Shows whether the column has the text type.
		/// </summary>
		bool IsTextDataValueType(DbColumnDto columnDto);

		/// <summary>
		/// Shows whether the column has the database object name type.
		/// </summary>
		bool IsDbObjectNameDataValueType(DbColumnDto columnDto);

		/// <summary>
		/// Shows whether the column has the integer type.
		/// </summary>
		bool IsIntegerDataValueType(DbColumnDto columnDto);

		/// <summary>
		/// Shows whether the column has the float type.
		/// </summary>
		bool IsFloatDataValueType(DbColumnDto columnDto);

		/// <summary>
		/// Shows whether the column has the boolean type.
		/// </summary>
		bool IsBooleanDataValueType(DbColumnDto columnDto);

		/// <summary>
		/// Shows whether the column has the date and time type.
		/// </summary>
		bool IsDateTimeDataValueType(DbColumnDto columnDto);

		/// <summary>
		/// Shows whether the column has the unique identifier type.
		/// </summary>
		bool IsGuidDataValueType(DbColumnDto columnDto);

		/// <summary>
		/// Shows whether the column has the binary type.
		/// </summary>
		bool IsBinaryDataValueType(DbColumnDto columnDto);

		/// <summary>
		/// Returns the kind of the date and time column.
		/// </summary>
		DateTimeValueKind GetDateTimeValueKind(DbColumnDto columnDto);

	}

	#endregion

}
