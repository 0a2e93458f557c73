namespace DorraVex.Core
{
	/// <summary>
	/// Мета элемент схема
	/// </summary>
	public abstract class MetaSchema : MetaItem, IMetaSchema
	{

		#region Constructors: Protected

		protected MetaSchema() {
		}

		/// <summary>
		/// Carries over the initialization flags on top of what the MetaItem copy constructor
		/// copies.
		/// </summary>
		protected MetaSchema(MetaSchema source) : base(source) {
			IsCreatedInSchemaUIdInitialized = source.IsCreatedInSchemaUIdInitialized;
			IsModifiedInSchemaUIdInitialized = source.IsModifiedInSchemaUIdInitialized;
		}

		#endregion

		#region Properties: Public

		public bool IsCreatedInSchemaUIdInitialized { get; set; }

		public bool IsModifiedInSchemaUIdInitialized { get; set; }

		#endregion
		#region Methods: Public

		public abstract void InitializeCreatedInSchemaUId();

		public abstract void InitializeModifiedInSchemaUId();

		public abstract IManager Manager { get; }

		/// <summary>
		/// Queues the rename of the localized properties of the schema or of its child item.
		/// </summary>
		public abstract void RenameLocalizedProperty(string oldName, IMetaItem childProperty);

		#endregion

	}
}
