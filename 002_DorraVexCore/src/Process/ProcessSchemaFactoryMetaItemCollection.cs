/*
 * Serializes a collection of process elements, each wrapped as an object between start and finish
 * markers. WriteMetaData writes all other items first and sequence flows and associations last.
 * ReadMetaData clears the collection and rebuilds items in stream order. Artifacts and
 * associations can also be written separately, and ReadAssociationMetaData appends to the
 * collection without clearing it.
 */
namespace DorraVex.Core.Process
{
	#region Class: ProcessSchemaFactoryMetaItemCollection

	public class ProcessSchemaFactoryMetaItemCollection<T> : BaseProcessSchemaFactoryMetaItemCollection<T>
		where T : ProcessSchemaBaseElement, new()
	{

		#region Methods: Public

		/// <inheritdoc />
		public override void WriteMetaData(DorraVex.Common.DataWriter writer) {
			foreach (var item in this) {
				if (item is ProcessSchemaSequenceFlow || item is ProcessSchemaAssociation) {
					continue;
				}
				writer.WriteStartObject();
				item.WriteMetaData(writer);
				writer.WriteFinishObject();
			}
			// Second pass: only sequence flows and associations, so they follow every other item
			// in the output.
			foreach (var item in this) {
				if (!(item is ProcessSchemaSequenceFlow) && !(item is ProcessSchemaAssociation)) {
					continue;
				}
				writer.WriteStartObject();
				item.WriteMetaData(writer);
				writer.WriteFinishObject();
			}
		}

		/// <summary>
		/// Reads collection data into metainformation.
		/// </summary>
		/// <param name="reader">Designer item reader</param>
		public override void ReadMetaData(DorraVex.Common.DataReader reader)
		{
			Clear();
			while (reader.ReadNextCollectionItem()) {
				reader.ReadInto();
				var item = CreateItem(reader);
				Add(item);
				// The item is added before its metadata is read, so it is already in the
				// collection while the read runs.
				item.ReadMetaData(reader);
				reader.ReadOut();
			}
		}

		public void WriteArtifactsMetaData(DorraVex.Common.DataWriter writer) {
			// Writes every item except associations, sequence flows included, in collection order.
			foreach (var item in this) {
				if (item is ProcessSchemaAssociation) {
					continue;
				}
				writer.WriteStartObject();
				item.WriteMetaData(writer);
				writer.WriteFinishObject();
			}
		}

		public void WriteAssociationMetaData(DorraVex.Common.DataWriter writer) {
			foreach (var item in this) {
				if (!(item is ProcessSchemaAssociation)) {
					continue;
				}
				writer.WriteStartObject();
				item.WriteMetaData(writer);
				writer.WriteFinishObject();
			}
		}

		public void ReadAssociationMetaData(DorraVex.Common.DataReader reader) {
			// Unlike ReadMetaData, existing items are kept and the items read are appended.
			while (reader.ReadNextCollectionItem()) {
				reader.ReadInto();
				var item = CreateItem(reader);
				Add(item);
				item.ReadMetaData(reader);
				reader.ReadOut();
			}
		}

		#endregion

	}
	#endregion
}
