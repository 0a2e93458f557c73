/*
 * Parameter collection that marks each parameter it receives as nested: InsertItem and SetItem
 * first let the base collection store the item, then set its IsNested to true. This class does not
 * reset the flag when an item is removed.
 */
namespace DorraVex.Core.Process {
	
	/// <summary>
	/// Коллекция вложенных параметров схем процессов.
	/// </summary>
	public class ProcessSchemaNestedParameterCollection : ProcessSchemaParameterCollection {

		#region Constructors: Public

		public ProcessSchemaNestedParameterCollection() {}
		public ProcessSchemaNestedParameterCollection(ProcessSchemaParameterCollection collection) : base(collection) { }

		#endregion
		
		#region Methods: Protected

		/// <inheritdoc />
		protected override void InsertItem(int index, ProcessSchemaParameter item) {
			base.InsertItem(index, item);
			item.IsNested = true;
		}

		/// <inheritdoc />
		protected override void SetItem(int index, ProcessSchemaParameter item) {
			base.SetItem(index, item);
			item.IsNested = true;
		}

		#endregion
		
	}
}
