namespace DorraVex.Core.Metadata
{
	using DorraVex.Common;

	/// <summary>
	/// Creates processors of schema metadata for different types of schemas.
	/// </summary>
	internal class SchemaMetadataProcessorFactory : ISchemaMetadataProcessorFactory
	{

		#region Fields

		/// <summary>
		/// Metadata content manager.
		/// </summary>
		private readonly IMetadataContentManager _contentManager;

		/// <summary>
		/// Schema configuration data saver.
		/// </summary>
		private readonly ISchemaDataSaver _configSaver;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initialize a new instance of the <see cref="SchemaMetadataProcessorFactory"/> class.
		/// </summary>
		/// <param name="contentManager">Metadata content manager.</param>
		/// <param name="configSaver">Schema configuration data saver.</param>
		public SchemaMetadataProcessorFactory(IMetadataContentManager contentManager, ISchemaDataSaver configSaver) {
			ValidateUtilities.CheckArgumentNull(contentManager, nameof(contentManager));
			ValidateUtilities.CheckArgumentNull(configSaver, nameof(configSaver));

			_contentManager = contentManager;
			_configSaver = configSaver;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Each call builds a new processor sharing the same content manager and saver; the builder
		/// caches the result.
		/// </summary>
		public ISchemaMetadataProcessor GetClientUnitSchemaMetadataProcessor() {
			return new ClientUnitSchemaMetadataProcessor(_contentManager, _configSaver);
		}

		public ISchemaMetadataProcessor GetSourceCodeSchemaMetadataProcessor() {
			return new SourceCodeSchemaMetadataProcessor(_contentManager, _configSaver);
		}

		#endregion

	}

}
