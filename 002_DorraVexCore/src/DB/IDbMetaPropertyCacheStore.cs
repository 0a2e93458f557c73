namespace DorraVex.Core.DB
{
	using System;
	using DorraVex.Core.Entities;

	#region Interface: IDbMetaPropertyCacheStore

	/// <summary>
	/// Store of the cached meta properties of the database objects.
	/// </summary>
	public interface IDbMetaPropertyCacheStore : IDbMetaInfoCacheStore
	{

		/// <summary>
		/// Returns the table meta properties by the table unique identifier.
		/// </summary>
		DBMetaPropertyCollection GetTableMetaPropertiesByUId(Guid tableUId, EntitySchemaKind kind);

		/// <summary>
		/// Returns the table meta properties by the table name.
		/// </summary>
		DBMetaPropertyCollection GetTableMetaPropertiesByName(string tableName, EntitySchemaKind kind);

		/// <summary>
		/// Returns the column meta properties by the column unique identifier.
		/// </summary>
		DBMetaPropertyCollection GetColumnMetaPropertiesByUId(string tableName, Guid columnUId);

		/// <summary>
		/// Returns the column meta properties by the column name.
		/// </summary>
		DBMetaPropertyCollection GetColumnMetaPropertiesByName(string tableName, string columnName);

		/// <summary>
		/// Returns the index meta properties by the index unique identifier.
		/// </summary>
		DBMetaPropertyCollection GetIndexMetaPropertiesByUId(string tableName, Guid indexUId);

		/// <summary>
		/// Returns the index meta properties by the index name.
		/// </summary>
		DBMetaPropertyCollection GetIndexMetaPropertiesByName(string tableName, string indexName);

		/// <summary>
		/// Returns the constraint meta properties by the column unique identifier.
		/// </summary>
		DBMetaPropertyCollection GetConstraintMetaPropertiesByUId(string tableName, string constraintPrefix, Guid columnUId);

		/// <summary>
		/// Returns the constraint meta properties by the constraint name.
		/// </summary>
		DBMetaPropertyCollection GetConstraintMetaPropertiesByName(string tableName, string constraintName);

	}

	#endregion

}
