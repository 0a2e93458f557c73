namespace DorraVex.Core.DB
{
	#region Interface: IDbDataValueTypeComparer

	/// <summary>
	/// Comparer of the data value types of the database and of the schema.
	/// </summary>
	public interface IDbDataValueTypeComparer
	{

		/// <summary>
		/// Shows whether the database column type matches the schema column type.
		/// </summary>
		bool EqualsDataValueType(DataValueType dbColumnType, DataValueType schemaColumnType);

	}

	#endregion

}
