namespace DorraVex.Core.Packages
{
	using System;

	#region Class: SchemaDependencyItem

	/// <summary>
	/// Item (a column, a parameter, ...) that a schema depends on.
	/// </summary>
	public class SchemaDependencyItem
	{

		#region Properties: Public

		/// <summary>
		/// Unique identifier of the item.
		/// </summary>
		public Guid UId { get; set; }

		/// <summary>
		/// Name of the item.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Unique identifier of the schema that created the item.
		/// </summary>
		public Guid CreatedInSchemaUId { get; set; }

		/// <summary>
		/// Unique identifier of the schema that last changed the item.
		/// </summary>
		public Guid ModifiedInSchemaUId { get; set; }

		/// <summary>
		/// Unique identifier of the schema of the item.
		/// </summary>
		public Guid SchemaUId { get; set; }

		/// <summary>
		/// Name of the manager of the schema of the item.
		/// </summary>
		public string ManagerName { get; set; }

		#endregion

	}

	#endregion

}
