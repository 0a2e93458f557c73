namespace DorraVex.Core.Entities
{
	using System;

	#region Class: EntitySchemaOppositeReferenceInfo

	/// <summary>
	/// Schema that refers to an entity schema or extends it, and the column of the reference.
	/// </summary>
	public class EntitySchemaOppositeReferenceInfo
	{

		#region Properties: Public

		/// <summary>
		/// Unique identifier of the schema.
		/// </summary>
		public Guid SchemaUId { get; set; }

		/// <summary>
		/// Name of the schema.
		/// </summary>
		public string SchemaName { get; set; }

		/// <summary>
		/// Caption of the schema.
		/// </summary>
		public string SchemaCaption { get; set; }

		/// <summary>
		/// Unique identifier of the column of the reference.
		/// </summary>
		public Guid ColumnUId { get; set; }

		/// <summary>
		/// Caption of the column of the reference.
		/// </summary>
		public string ColumnCaption { get; set; }

		#endregion

	}

	#endregion

}
