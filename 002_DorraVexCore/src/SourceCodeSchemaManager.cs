/*
 * Manages source code schemas in the DorraVex.Configuration namespace. Saving writes a schema's
 * body through the package's content saver and then empties the body in memory, so later reads go
 * to the content reader. When GlobalAppSettings.UseSourceCodeSchemaGenerator is off, GetGenerator
 * throws. In that case GetSchemaSources returns a collection from CreateSourcesEntityCollection
 * instead of generated sources.
 */
namespace DorraVex.Core
{
	using System;
	using System.IO;
	using DorraVex.Common;
	using DorraVex.Core.CodeGeneration;
	using DorraVex.Core.DesignMode;
	using DorraVex.Core.Entities;

	public class SourceCodeSchemaManager : FileSystemEnabledSchemaManager<SourceCodeSchema>
	{
		#region Constructors

		internal SourceCodeSchemaManager(IDesignModeFactory factory) : this()
		{
			DesignModeFactory = factory;
		}

		public SourceCodeSchemaManager()
		{
			Namespace = "DorraVex.Configuration";
		}

		#endregion

		#region Methods

		/// <inheritdoc />
		protected override string ItemTypeName => "SourceCode";

		/// <inheritdoc />
		public override string ItemCaption =>
			new LocalizableString("DorraVex.Core", "SourceCodeSchemaManager.ItemCaption");

		/// <inheritdoc />
		protected override SourceCodeSchema InitializeDefSchema()
		{
			// The default schema is blank; the SourceCodeSchema copy constructor compares against
			// it and skips copying body and parent.
			return new SourceCodeSchema(this);
		}

		protected override void SaveSchemaContent(ISchemaManagerItem<SourceCodeSchema> item)
		{
			var itemDescriptor = ItemDescriptor.GetFromSchema(item.Instance, SystemUserConnectionInject);
			SaveCs(item, itemDescriptor);
		}

		protected override EntityCollection GetSchemaSources(SourceCodeSchema schema, Guid schemaId,
			UserConnection userConnection)
		{
			return GlobalAppSettings.UseSourceCodeSchemaGenerator
				? base.GetSchemaSources(schema, schemaId, userConnection)
				: SchemaCodeGenerator<SourceCodeSchema>.CreateSourcesEntityCollection(userConnection);
		}

		protected void SaveCs(ISchemaManagerItem<SourceCodeSchema> item, ItemDescriptor itemDescriptor)
		{
			// The body is turned into a stream only for the duration of the save and is disposed
			// afterwards.
			WithSchemaContentSaver(item.PackageUId, saver => {
				using (Stream contentStream = StringUtilities.ToStream(item.Instance.Body)) {
					saver.SaveCs(itemDescriptor, contentStream);
				}
			});
			// Clearing the body after it is saved makes later Body reads fall back to the content
			// reader.
			item.Instance.Body = string.Empty;
		}

		/// <inheritdoc />
		public override SchemaCodeGenerator<SourceCodeSchema> GetGenerator(UserConnection userConnection)
		{
			if (!GlobalAppSettings.UseSourceCodeSchemaGenerator) {
				throw new NotSupportedException();
			}

			return new SourceCodeSchemaGenerator(userConnection, Namespace);
		}

		#endregion
	}
}
