namespace DorraVex.Core.Entities
{
	using System;
	using DorraVex.Common;

	#region Class: EntitySchemaIndexUtilities

	/// <summary>
	/// Creates indexes of entity schemas and their columns.
	/// </summary>
	public static class EntitySchemaIndexUtilities
	{

		#region Methods: Public

		/// <summary>
		/// Creates an index column of <paramref name="column"/> with a new unique identifier.
		/// </summary>
		public static EntitySchemaIndexColumn CreateEntitySchemaIndexColumn(EntitySchemaColumn column,
				OrderDirectionStrict orderDirection = OrderDirectionStrict.None) {
			return new EntitySchemaIndexColumn {
				UId = Guid.NewGuid(),
				Name = column.ColumnValueName,
				Column = column,
				OrderDirection = orderDirection
			};
		}

		/// <summary>
		/// Creates an index named <paramref name="name"/> over <paramref name="columns"/> with a new
		/// unique identifier.
		/// </summary>
		public static EntitySchemaIndex CreateEntitySchemaIndex(EntitySchemaIndexColumnCollection columns,
				bool isUnique, bool isClustered, string name) {
			var index = new EntitySchemaIndex {
				UId = Guid.NewGuid(),
				Name = name,
				IsUnique = isUnique,
				IsClustered = isClustered
			};
			foreach (EntitySchemaIndexColumn column in columns) {
				index.Columns.Add(column);
			}
			return index;
		}

		#endregion

	}

	#endregion

}
