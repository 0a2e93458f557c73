namespace DorraVex.Core.Metadata
{
	using System;
	using DorraVex.Core.DesignMode;

	/// <summary>
	/// Represents schema content configurations.
	/// </summary>
	internal class SchemaContentConfig
	{
		#region Properties: Public

		/// <summary>
		/// Gets or sets schema identifier.
		/// </summary>
		public Guid SchemaId { get; set; }

		/// <summary>
		/// Gets or sets schema content.
		/// </summary>
		public string Content { get; set; }

		/// <summary>
		/// Gets or sets content type.
		/// </summary>
		public SchemaContentType ContentType { get; set; }

		#endregion
	}
}
