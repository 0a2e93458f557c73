namespace DorraVex.Core.Metadata
{
	using System;

	/// <summary>
	/// Gives the schema metadata processor of a schema manager.
	/// </summary>
	internal interface ISchemaMetadataProcessorBuilder
	{

		#region Methods: Public

		/// <summary>
		/// Sets the subscriber of the different schema content event of the processors.
		/// </summary>
		/// <param name="subscriber">Event subscriber.</param>
		void SubscribeProcessorDifferentSchemaContentEvent(Action<object, DifferentSchemaContentEventArgs> subscriber);

		/// <summary>
		/// Returns the processor of the schema manager, or null when it has none.
		/// </summary>
		/// <param name="schemaManagerName">Schema manager name.</param>
		ISchemaMetadataProcessor GetSchemaMetadataProcessor(string schemaManagerName);

		#endregion

	}
}
