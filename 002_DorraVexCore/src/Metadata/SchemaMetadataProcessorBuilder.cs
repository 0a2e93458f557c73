/*
 * Hands out metadata processors by schema manager name. Each of the two kinds is created lazily
 * through the factory and cached for the builder's lifetime. The subscriber set by
 * SubscribeProcessorDifferentSchemaContentEvent is attached to a processor's
 * DifferentSchemaContent event only when that processor is created. It must therefore be set
 * before the first GetSchemaMetadataProcessor call for a name; processors created earlier get no
 * handler.
 */
namespace DorraVex.Core.Metadata
{
	using System;
	using DorraVex.Common;

	/// <summary>
	/// Builds schema metadata processors instances.
	/// </summary>
	internal class SchemaMetadataProcessorBuilder : ISchemaMetadataProcessorBuilder
	{
		#region Constants

		/// <summary>
		/// These are the exact, case-sensitive names that GetSchemaMetadataProcessor matches with
		/// its string switch.
		/// </summary>
		internal const string ClientUnitSchemaManagerName = "ClientUnitSchemaManager";
		internal const string SourceCodeSchemaManagerName = "SourceCodeSchemaManager";

		#endregion

		#region Fields

		/// <summary>
		/// Processor factory.
		/// </summary>
		private readonly ISchemaMetadataProcessorFactory _processorFactory;

		/// <summary>
		/// Different schema content event subscriber.
		/// </summary>
		private Action<object, DifferentSchemaContentEventArgs> _differentSchemaContentSubscriber;

		/// <summary>
		/// Client unit schema metadata processor.
		/// </summary>
		private ISchemaMetadataProcessor _clientUnitSchemaMetadataProcessor;

		/// <summary>
		/// Source code schema metadata processor.
		/// </summary>
		private ISchemaMetadataProcessor _sourceCodeSchemaMetadataProcessor;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initialize a new instance of the <see cref="SchemaMetadataProcessorBuilder"/> class.
		/// </summary>
		/// <param name="processorFactory">Processor factory.</param>
		public SchemaMetadataProcessorBuilder(ISchemaMetadataProcessorFactory processorFactory) {
			ValidateUtilities.CheckArgumentNull(processorFactory, nameof(processorFactory));
			_processorFactory = processorFactory;
		}

		#endregion

		#region Properties: Private

		/// <summary>
		/// The first access asks the factory for a processor and subscribes it; later accesses
		/// return the cached instance.
		/// </summary>
		private ISchemaMetadataProcessor ClientUnitSchemaMetadataProcessor {
			get {
				if (_clientUnitSchemaMetadataProcessor == null) {
					_clientUnitSchemaMetadataProcessor = _processorFactory.GetClientUnitSchemaMetadataProcessor();
					SubscribeDifferentSchemaContentEvent(_clientUnitSchemaMetadataProcessor);
				}
				return _clientUnitSchemaMetadataProcessor;
			}
		}

		private ISchemaMetadataProcessor SourceCodeSchemaMetadataProcessor {
			get {
				if (_sourceCodeSchemaMetadataProcessor == null) {
					_sourceCodeSchemaMetadataProcessor = _processorFactory.GetSourceCodeSchemaMetadataProcessor();
					SubscribeDifferentSchemaContentEvent(_sourceCodeSchemaMetadataProcessor);
				}
				return _sourceCodeSchemaMetadataProcessor;
			}
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// The handler reads the subscriber field when the event fires, so replacing the subscriber
		/// later redirects events from processors already hooked up. A null subscriber at creation
		/// time means no handler is attached at all.
		/// </summary>
		private void SubscribeDifferentSchemaContentEvent(ISchemaMetadataProcessor schemaMetadataProcessor) {
			if (_differentSchemaContentSubscriber != null) {
				schemaMetadataProcessor.DifferentSchemaContent += (sender, args) =>
					{
						_differentSchemaContentSubscriber(sender, args);
					};
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Replaces any earlier subscriber. It only reaches processors created after this call.
		/// </summary>
		public void SubscribeProcessorDifferentSchemaContentEvent(
				Action<object, DifferentSchemaContentEventArgs> subscriber) {
			_differentSchemaContentSubscriber = subscriber;
		}

		/// <summary>
		/// Null or empty names throw. Any other unknown name returns null, and ProcessMetadata
		/// skips such configs.
		/// </summary>
		public ISchemaMetadataProcessor GetSchemaMetadataProcessor(string schemaManagerName) {
			ValidateUtilities.CheckArgumentNullOrEmpty(schemaManagerName, nameof(schemaManagerName));
			switch (schemaManagerName) {
				case ClientUnitSchemaManagerName:
					return ClientUnitSchemaMetadataProcessor;
				case SourceCodeSchemaManagerName:
					return SourceCodeSchemaMetadataProcessor;
				default:
					return null;
			}
		}

		#endregion

	}

}
