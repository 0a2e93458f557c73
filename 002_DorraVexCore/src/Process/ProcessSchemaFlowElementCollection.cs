namespace DorraVex.Core.Process
{
	#region Class: ProcessSchemaFlowElementCollection

	public class ProcessSchemaFlowElementCollection : ProcessSchemaFactoryMetaItemCollection<ProcessSchemaFlowElement>
	{
		#region Fields: Private

		/// <summary>
		/// Container of the process flow elements.
		/// </summary>
		private readonly IProcessSchemaFlowElementsContainer _container;
		
		#endregion

		#region Constructor: Public

		public ProcessSchemaFlowElementCollection(IProcessSchemaFlowElementsContainer container) {
			_container = container;
		}

		/// <summary>
		/// Creates a copy of collection of the process flow elements.
		/// Sequence flows are cloned after all other elements.
		/// </summary>
		/// <param name="source">Source collection of the process flow elements.</param>
		public ProcessSchemaFlowElementCollection(ProcessSchemaFlowElementCollection source) {
			// Two passes: every non-flow element is cloned and added before any sequence flow. The
			// copy gets no container, so its Container is null.
			foreach (var item in source) {
				if (!(item is ProcessSchemaSequenceFlow)) {
					Add((ProcessSchemaFlowElement)item.Clone());
				}
			}
			foreach (var item in source) {
				if (item is ProcessSchemaSequenceFlow) {
					Add((ProcessSchemaFlowElement)item.Clone());
				}
			}
		}

		#endregion
		
		#region Properties: Public
		
		/// <summary>
		/// Gets container of the process flow elements.
		/// </summary>
		public IProcessSchemaFlowElementsContainer Container => _container;

		#endregion
		
		#region Methods: Protected

		/// <inheritdoc />
		protected override void InsertItem(int index, ProcessSchemaFlowElement item) {
			// Items adopt this collection's process schema only when the parent is a
			// ProcessSchema; otherwise they keep their own.
			if (ParentMetaSchema is ProcessSchema processSchema) {
				item.ProcessSchema = processSchema;
			}
			base.InsertItem(index, item);
		}

		/// <inheritdoc />
		protected override void RemoveItem(int index) {
			// The item is taken before removal so it can be detached from its parent schema
			// afterwards.
			var item = this[index];
			base.RemoveItem(index);
			item.ParentMetaSchema = null;
		}

		#endregion

		#region Methods: Public
		
		/// <summary>
		/// Creates a copy of the current  <see cref="ProcessSchemaFlowElementCollection"/>.
		/// </summary>
		/// <returns>A copy of <see cref="ProcessSchemaFlowElementCollection"/> object.</returns>
		public object Clone() => new ProcessSchemaFlowElementCollection(this);
		
		#endregion
	}
	#endregion
}
