namespace DorraVex.Core.Metadata
{
	using System;
	using DorraVex.Core.DesignMode;

	/// <summary>
	/// Represents different schema content event data.
	/// </summary>
	internal class DifferentSchemaContentEventArgs : EventArgs
	{

		#region Constructors: Public

		/// <inheritdoc/>
		public DifferentSchemaContentEventArgs(Guid schemaId, string schemaName, SchemaContentType? schemaContentType = null) {
			SchemaId = schemaId;
			SchemaName = schemaName;
			// A null content type means the difference concerns the schema as a whole, not one
			// stored content item.
			SchemaContentType = schemaContentType;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Gets schema identifier.
		/// </summary>
		public Guid SchemaId { get; }

		/// <summary>
		/// Gets schema name
		/// </summary>
		public string SchemaName { get; }

		/// <summary>
		/// Gets schema content type.
		/// </summary>
		public SchemaContentType? SchemaContentType { get; }
		#endregion
	}
}
