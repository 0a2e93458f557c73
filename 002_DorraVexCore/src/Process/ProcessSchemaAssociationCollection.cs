namespace DorraVex.Core.Process
{

	#region Class: ProcessSchemaAssociationCollection

	/// <summary>
	/// Collection of the associations of a process schema element.
	/// </summary>
	public class ProcessSchemaAssociationCollection : ProcessSchemaFactoryMetaItemCollection<ProcessSchemaAssociation>
	{

		#region Constructors: Public

		/// <summary>
		/// .Ctor.
		/// </summary>
		public ProcessSchemaAssociationCollection() {
		}

		/// <summary>
		/// Creates the collection that holds the same associations as the source collection.
		/// </summary>
		/// <param name="source">Source collection.</param>
		public ProcessSchemaAssociationCollection(ProcessSchemaAssociationCollection source) {
			ParentMetaSchema = source.ParentMetaSchema;
			foreach (ProcessSchemaAssociation item in source) {
				Add(item);
			}
		}

		#endregion

	}

	#endregion

}
