/*
 * Keeps a schema item's flow contexts in a dictionary keyed by context Id and tracks one of them
 * as current through a separate id. Only the contexts are read and written; the current id is not
 * stored, so after a read it stays empty until SetCurrentContextId is called. CreateContext both
 * adds a context and selects it.
 */
namespace DorraVex.Core.Process
{
	#region Using Directives

	using System;
	using System.Collections.Generic;
	using System.Linq;
	using DorraVex.Common;

	#endregion

	internal class FlowContextCollection : FlowSchemaItem
	{
		private readonly Dictionary<Guid, FlowContext> _flowContexts = new Dictionary<Guid, FlowContext>();

		private const string ItemsPropertyName = "Items";

		private Guid _flowContextId;

		protected override void ReadProperties(DataReader dataReader) {
			dataReader.ReadInto();
			while (dataReader.ReadNextCollectionItem()) {
				var flowContext = new FlowContext();
				flowContext.Read(dataReader);
				// Dictionary.Add throws ArgumentException when two stored contexts share an Id.
				_flowContexts.Add(flowContext.Id, flowContext);
			}
			dataReader.ReadOut();
		}

		protected override void WriteProperties(DataWriter dataWriter) {
			dataWriter.WriteStartCollection(ItemsPropertyName);
			foreach (FlowContext flowContext in _flowContexts.Values) {
				flowContext.Write(dataWriter, null);
			}
			dataWriter.WriteFinishCollection();
		}

		#region Properties: Internal

		internal FlowContext Current {
			get {
				// Yields null when the id is unset or matches no stored context.
				return _flowContexts.TryGetValue(_flowContextId, out FlowContext flowContext) ? flowContext : null;
			}
		}

		internal bool IsContextsExists {
			get {
				return _flowContexts.Any();
			}
		}

		#endregion

		#region Methods: Internal

		internal void SetCurrentContextId(Guid flowContextId) {
			_flowContextId = flowContextId;
		}

		internal FlowContext CreateContext() {
			var context = new FlowContext();
			_flowContexts.Add(context.Id, context);
			_flowContextId = context.Id;
			return context;
		}

		internal void RemoveCurrentContext() {
			_flowContexts.Remove(_flowContextId);
			// Remove does not throw when the id is absent; the selection is then reset to
			// Guid.Empty either way.
			_flowContextId = Guid.Empty;
		}

		#endregion
	}
}
