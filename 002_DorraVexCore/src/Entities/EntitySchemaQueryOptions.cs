namespace DorraVex.Core.Entities
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Core.DB;

	#region Class: EntitySchemaQueryOptions

	/// <summary>
	/// Options of a paged or hierarchical read of an entity schema query.
	/// </summary>
	public class EntitySchemaQueryOptions
	{

		#region Properties: Public

		/// <summary>
		/// Number of rows to skip.
		/// </summary>
		public int RowsOffset { get; set; }

		/// <summary>
		/// Number of rows of a page.
		/// </summary>
		public int PageableRowCount { get; set; }

		/// <summary>
		/// Direction of the page read.
		/// </summary>
		public PageableSelectDirection PageableDirection { get; set; }

		/// <summary>
		/// Values of the columns of the last row read, by column name, that the next page starts after.
		/// </summary>
		public Dictionary<string, object> PageableConditionValues { get; set; } = new Dictionary<string, object>();

		/// <summary>
		/// Name of the column that refers to the parent record.
		/// </summary>
		public string HierarchicalColumnName { get; set; }

		/// <summary>
		/// Identifier of the parent record; <see cref="Guid.Empty"/> means the root level.
		/// </summary>
		public Guid HierarchicalColumnValue { get; set; }

		/// <summary>
		/// Maximum depth of the hierarchy to read.
		/// </summary>
		public int HierarchicalMaxDepth { get; set; }

		#endregion

	}

	#endregion

}
