namespace DorraVex.Core.DB
{
	using System.Text;

	#region Interface: IDbCommentEngine

	/// <summary>
	/// Database engine that keeps the meta descriptions of the database objects in their comments.
	/// </summary>
	public interface IDbCommentEngine
	{

		/// <summary>
		/// Appends the entity schema filter to the SQL text that reads the meta properties.
		/// </summary>
		void AddEntitySchemaFilterForReadMetaPropertiesSqlText(StringBuilder sb);

		/// <summary>
		/// Builds the SQL text that reads the table meta description by the unique identifier.
		/// </summary>
		void BuildReadMetaDescriptionByIdSqlText(StringBuilder sb, EntitySchemaAction action);

		/// <summary>
		/// Builds the SQL text that reads the column meta description by the unique identifier.
		/// </summary>
		void BuildReadMetaDescriptionByIdSqlText(StringBuilder sb, ColumnAction action);

		/// <summary>
		/// Builds the SQL text that reads the index meta description by the unique identifier.
		/// </summary>
		void BuildReadMetaDescriptionByIdSqlText(StringBuilder sb, IndexAction action);

		/// <summary>
		/// Builds the SQL text that reads the constraint meta description by the unique identifier.
		/// </summary>
		void BuildReadMetaDescriptionByIdSqlText(StringBuilder sb, ConstraintAction action);

		/// <summary>
		/// Builds the SQL text that reads the table meta description by the name.
		/// </summary>
		void BuildReadMetaDescriptionByNameSqlText(StringBuilder sb, EntitySchemaAction action);

		/// <summary>
		/// Builds the SQL text that reads the column meta description by the name.
		/// </summary>
		void BuildReadMetaDescriptionByNameSqlText(StringBuilder sb, ColumnAction action);

		/// <summary>
		/// Builds the SQL text that reads the index meta description by the name.
		/// </summary>
		void BuildReadMetaDescriptionByNameSqlText(StringBuilder sb, IndexAction action);

		/// <summary>
		/// Builds the SQL text that reads the constraint meta description by the name.
		/// </summary>
		void BuildReadMetaDescriptionByNameSqlText(StringBuilder sb, ConstraintAction action);

		/// <summary>
		/// Returns the SQL text that saves the column meta properties.
		/// </summary>
		string GetSaveColumnMetaPropertiesSqlText(string entitySchemaName, string columnName, string description);

		/// <summary>
		/// Returns the SQL text that saves the table meta properties.
		/// </summary>
		string GetSaveTableMetaPropertiesSqlText(string entitySchemaName, string description);

	}

	#endregion

}
