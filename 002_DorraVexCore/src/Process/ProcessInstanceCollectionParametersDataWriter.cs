/*
 * Gathers the values written by one iteration of a multi-instance element into a single composite
 * object. Names are resolved against the output collection's item properties. On disposal the
 * composite object is appended as a new output collection item for the flow context.
 * ActualizeResultParameters marks the output collection with the current flow context and writes
 * the total, completed and failed iteration counts. Whether the collection is touched depends on a
 * feature flag, a force-write setting and whether the parameter store knows the map path.
 */
namespace DorraVex.Core.Process
{

	using DorraVex.Core.Store;
	using Newtonsoft.Json;
	using System;
	using DorraVex.Common;

	internal class ProcessInstanceCollectionParametersDataWriter : ProcessInstanceParametersDataWriter
	{

		#region Fields: Private

		private readonly IProcessCollectionStore _collectionStore;
		private readonly Guid _flowContextId;
		/// <summary>
		/// One composite object per writer instance, so each writer contributes exactly one
		/// collection item.
		/// </summary>
		private readonly CompositeObject _compositeObject = new CompositeObject();
		private readonly ProcessSchemaParameter _outputCollectionParameter;
		private readonly ProcessSchemaParameter _totalIterationsCountParameter;
		private readonly ProcessSchemaParameter _completedIterationsCountParameter;
		private readonly ProcessSchemaParameter _terminatedIterationsCountParameter;
		private readonly bool _forceWrite;
		private bool _isDisposed;

		#endregion
		
		#region Constructors: Internal

		internal ProcessInstanceCollectionParametersDataWriter(MultiInstanceParametersWriterOptions options) : base(options) {
			_flowContextId = options.FlowContextId;
			_forceWrite = options.DataWriterSettings.ForceWrite;
			var parameters = options.ParametersInfo;
			_outputCollectionParameter = parameters.OutputCollectionParameter;
			_totalIterationsCountParameter = parameters.TotalIterationsCountParameter;
			_completedIterationsCountParameter = parameters.CompletedIterationsCountParameter;
			_terminatedIterationsCountParameter = parameters.TerminatedIterationsCountParameter;
			_collectionStore = options.ParameterStore.CollectionStore;
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Writing happens when the optimization feature is off. With it on, writing happens only
		/// if force write is set or the store already holds the map path.
		/// </summary>
		private bool GetShouldWriteCollectionParameter(string mapPath) {
			bool shouldWrite = _forceWrite || ParameterStore.GetContainsMapPath(mapPath);
			return !GlobalAppSettings.FeatureUseProcessParameterDataOptimization | shouldWrite;
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// The base is disposed first. The flag stops a second Dispose from appending the item
		/// again, and finalizer calls append nothing.
		/// </summary>
		protected override void Dispose(bool disposing) {
			base.Dispose(disposing);
			if (_isDisposed || !disposing) {
				return;
			}
			_isDisposed = true;
			var mapInfo = new ProcessParameterMapInfo(SchemaElementUId, _outputCollectionParameter.UId);
			if (GetShouldWriteCollectionParameter(mapInfo.MapPath)) {
				_collectionStore.AppendCollectionItem(_flowContextId, mapInfo.MapPath, _compositeObject);
			}
		}

		protected override ProcessSchemaParameter FindProcessSchemaParameter(string name) {
			return _outputCollectionParameter.ItemProperties.FindByName(name);
		}

		#endregion

		#region Methods: Internal

		/// <summary>
		/// The type and default value are ignored. A repeated name goes to CompositeObject.Add as
		/// written.
		/// </summary>
		internal override void WriteTypedValue(string name, Type type, object value, object defValue) {
			_compositeObject.Add(name, value);
		}

		/// <summary>
		/// The collection store update follows the same write condition as Dispose, but the three
		/// counters are always written.
		/// </summary>
		internal virtual void ActualizeResultParameters(MultiInstanceExecutionData executionData) {
			var mapInfo = new ProcessParameterMapInfo(SchemaElementUId, _outputCollectionParameter.UId);
			if (GetShouldWriteCollectionParameter(mapInfo.MapPath)) {
				_collectionStore.ActualizeCurrentContextId(mapInfo.MapPath, _flowContextId);
			}
			// Проверяемые параметры имеют тип Int32 - дефолтные значения нулл неприемлимы,
			// поэтому передаем в дефолтного параметра ноль.
			WriteValue(_totalIterationsCountParameter, executionData.TotalNumberOfIterations, 0);
			WriteValue(_completedIterationsCountParameter, executionData.CompletedIterationsCount, 0);
			WriteValue(_terminatedIterationsCountParameter, executionData.FailedIterationsCount, 0);
		}

		#endregion

	}

}
