/*
 * Keeps a schema's messages under unique names. An inserted message without a parent is attached
 * to the collection's parent schema, and a missing creation origin is stamped with that schema's
 * UId. Removal detaches the message from its parent. The copy constructor and Clone build a new
 * collection of fresh message copies under the same parent.
 */
namespace DorraVex.Core
{
	using System;

	using DorraVex.Common;

	///<summary>Коллекция объектов класса <see cref="DorraVex.Core.ClientUnitSchemaMessage"/>.</summary>
	[MetaType("{F4A9687D-26A5-4882-9F16-3FD7D34B352D}")]
	public class ClientUnitSchemaMessageCollection : UniqueNameMetaItemCollection<ClientUnitSchemaMessage>, ICloneable
	{
		#region Constructors: Public

		///<summary>Initializes new instance of <see cref="ClientUnitSchemaMessageCollection"/> class.</summary>
		public ClientUnitSchemaMessageCollection()
		{ }

		///<summary>Initializes new instance of <see cref="ClientUnitSchemaMessageCollection"/> class.</summary>
		public ClientUnitSchemaMessageCollection(ClientUnitSchemaMessageCollection source)
		{
			// Set before adding, so InsertItem can use it for copied messages whose own parent is
			// null.
			ParentMetaSchema = source.ParentMetaSchema;
			foreach (ClientUnitSchemaMessage schemaMessage in source)
			{
				Add(new ClientUnitSchemaMessage(schemaMessage));
			}
		}

		#endregion

		#region Methods: Protected

		///<inheritdoc/>
		protected override void InsertItem(int index, ClientUnitSchemaMessage item)
		{
			if (item.ParentMetaSchema == null)
			{
				item.ParentMetaSchema = ParentMetaSchema;
			}
			// Both created and modified markers receive the parent schema's UId only when no
			// origin is set yet.
			if (GuidUtilities.IsEmpty(item.CreatedInSchemaUId))
			{
				item.CreatedInSchemaUId = item.ModifiedInSchemaUId = ParentMetaSchema.UId;
			}
			base.InsertItem(index, item);
		}

		///<inheritdoc/>
		protected override void RemoveItem(int index)
		{
			// Fetched before removal because the index no longer points to this message
			// afterwards.
			ClientUnitSchemaMessage item = this[index];
			base.RemoveItem(index);
			item.ParentMetaSchema = null;
		}

		#endregion

		#region Methods: Public

		///<inheritdoc/>
		public object Clone()
		{
			return new ClientUnitSchemaMessageCollection(this);
		}

        #endregion
	}
}
