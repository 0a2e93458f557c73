namespace DorraVex.Core.Entities
{

	#region Class: EntityUtilities

	/// <summary>
	/// Utilities of entities.
	/// </summary>
	public static class EntityUtilities
	{

		#region Methods: Public

		/// <summary>
		/// Returns the schema name and the primary column value of the entity, for logs.
		/// </summary>
		public static string GetDebugInfo(this Entity entity) {
			EntitySchema schema = entity.Schema;
			string primaryColumnValue = schema.PrimaryColumn != null && entity.IsColumnValueLoaded(schema.PrimaryColumn)
				? entity.PrimaryColumnValue.ToString("B")
				: string.Empty;
			return string.Format("entity \"{0}\" {1}", schema.Name, primaryColumnValue).TrimEnd();
		}

		#endregion

	}

	#endregion

}
