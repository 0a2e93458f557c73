namespace DorraVex.Core.Metadata
{
	using System;

	/// <summary>
	/// Represents schema metadata configurations.
	/// </summary>
	internal class SchemaMetadataConfig
	{
		#region Properties: Public

		/// <summary>
		/// Gets or sets schema identifier.
		/// </summary>
		public Guid SchemaId { get; set; }

		/// <summary>
		/// Gets or sets schema name.
		/// </summary>
		public string SchemaName { get; set; }

		/// <summary>
		/// Gets or sets metdata.
		/// </summary>
		public string Metadata { get; set; }

		/// <summary>
		/// Gets or sets manager name.
		/// </summary>
		public string SchemaManagerName { get; set; }

		#endregion
	}
}
