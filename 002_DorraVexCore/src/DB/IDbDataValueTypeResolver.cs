namespace DorraVex.Core.DB
{
	using DorraVex.Core.DB.DbStructureReader;

	#region Interface: IDbDataValueTypeResolver

	/// <summary>
	/// Resolver of the data value type of a database column.
	/// </summary>
	internal interface IDbDataValueTypeResolver
	{

		/// <summary>
		/// Returns the data value type of the database column.
		/// </summary>
		DBDataValueType Resolve(DbColumnDto columnDto);

	}

	#endregion

}
