/*
 * Holds a schema's using items. The copy constructor keeps the same parent schema and fills the
 * new collection with copies made by the SchemaUsing copy constructor, and GetMetaItems appends
 * each item to a collection the caller supplies.
 */
namespace DorraVex.Core
{
	using System.Collections.Generic;

	public class SchemaUsingCollection : FactoryMetaItemCollection<SchemaUsing>
	{
		public SchemaUsingCollection()
		{
		}

		public SchemaUsingCollection(SchemaUsingCollection source)
		{
			ParentMetaSchema = source.ParentMetaSchema;
			foreach (var schemaUsing in source) {
				Add(new SchemaUsing(schemaUsing));
			}
		}

		internal void GetMetaItems(ICollection<IMetaItem> metaItems)
		{
			foreach (var schemaUsing in this) {
				metaItems.Add(schemaUsing);
			}
		}
	}
}
