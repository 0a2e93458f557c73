/*
 * Reads parameter values for one iteration of a multi-instance element from an item of the input
 * collection. ReadInto positions on the input collection parameter, loads the item for this
 * iteration number from the collection store, then continues the base read. GetValue calls then
 * resolve the current parameter through the value provider against that item. Calling ReadInto
 * first is needed, because until then the item is null.
 */
using System;

namespace DorraVex.Core.Process
{
	using DorraVex.Core.Store;
	using Newtonsoft.Json;
	using System;
	using DorraVex.Common;
	using DorraVex.Core.Process.Configuration;

	internal class ProcessInstanceCollectionParametersDataReader : ProcessInstanceParametersDataReader
	{

		#region Fields: Private

		private readonly int _iterationNumber;
		private readonly ProcessSchemaParameter _inputCollectionParameter;
		private readonly IInternalProcessParameterValueProvider _valueProvider;
		private readonly IProcessCollectionStore _collectionStore;
		private ICompositeObject _compositeObject;

		#endregion

		#region Constructors: Public

		public ProcessInstanceCollectionParametersDataReader(MultiInstanceParametersReaderOptions options) : base(options) {
			_iterationNumber = options.IterationNumber;
			_inputCollectionParameter = options.InputCollectionParameter;
			_valueProvider = options.ValueProvider;
			_collectionStore = options.ParameterStore.CollectionStore;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Falls back to the base name when no parameter is current.
		/// </summary>
		public override string CurrentName {
			get {
				return CurrentParameter?.Name ?? base.CurrentName;
			}
		}

		#endregion

		#region Methods: Private

		private object GetValue() {
			return _valueProvider.GetParameterValue(CurrentParameter, SchemaElementUId, _compositeObject, IsReExecution);
		}

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Returns 1 without querying the store when the mapping marks a one-element collection not
		/// forced to the parameter store. Otherwise it returns the stored count.
		/// </summary>
		internal virtual int GetIterationsCount() {
			Read(_inputCollectionParameter);
			if (CurrentParameterMappingInfo != null && CurrentParameterMappingInfo.HasCollectionWithOneElement &&
				!CurrentParameterMappingInfo.MustReadFromParameterStore) {
				return 1;
			}
			return _collectionStore.ReadCollectionCount(ParameterPath);
		}

		#endregion

		#region Methods: Public

		public override string ReadInto() {
			Read(_inputCollectionParameter);
			_compositeObject = _collectionStore.ReadCollectionItem(ParameterPath, _iterationNumber);
			return base.ReadInto();
		}

		/// <summary>
		/// The requested type is ignored, and the generic overload only casts the provider's value.
		/// </summary>
		public override object GetValue(Type type) {
			return GetValue();
		}

		public override TValue GetValue<TValue>() {
			return (TValue)GetValue();
		}

		#endregion

	}

}
