namespace DorraVex.Core.DB
{
	using System;
	using DorraVex.Core.Entities;

	#region Interface: IDbMetaCommentCacheStore

	/// <summary>
	/// Store of the cached comments of the database objects.
	/// </summary>
	public interface IDbMetaCommentCacheStore : IDbMetaInfoCacheStore
	{

		/// <summary>
		/// Returns the table comment by the table unique identifier.
		/// </summary>
		string GetTableCommentByUId(Guid tableUId, EntitySchemaKind kind);

		/// <summary>
		/// Returns the table comment by the table name.
		/// </summary>
		string GetTableCommentByName(string tableName, EntitySchemaKind entitySchemaKind);

		/// <summary>
		/// Returns the column comment by the column unique identifier.
		/// </summary>
		string GetColumnCommentByUId(string tableName, Guid columnUId, ActionType actionType);

		/// <summary>
		/// Returns the column comment by the column name.
		/// </summary>
		string GetColumnCommentByName(string tableName, string columnName, ActionType actionType);

		/// <summary>
		/// Returns the comment of the column index by the index unique identifier.
		/// </summary>
		string GetColumnIndexCommentByUId(string tableName, string columnName, Guid indexUId, ActionType actionType);

		/// <summary>
		/// Returns the comment of the column index by the index name.
		/// </summary>
		string GetColumnIndexCommentByName(string tableName, string columnName, string indexName, ActionType actionType);

		/// <summary>
		/// Returns the index comment by the index unique identifier.
		/// </summary>
		string GetIndexCommentByUId(string tableName, Guid indexUId, ActionType actionType);

		/// <summary>
		/// Returns the index comment by the index name.
		/// </summary>
		string GetIndexCommentByName(string tableName, string indexName, ActionType actionType);

		/// <summary>
		/// Returns the constraint comment by the column unique identifier.
		/// </summary>
		string GetConstraintCommentByUId(string tableName, string columnName, Guid columnUId, ActionType actionType);

		/// <summary>
		/// Returns the constraint comment by the constraint name.
		/// </summary>
		string GetConstraintCommentByName(string tableName, string columnName, string constraintName,
			ActionType actionType);

	}

	#endregion

}
