/*
 * Runs the schema's flow generator and, on success, builds the parameter stores and the parameter
 * map that callers read after generation. The generator is taken from the schema's dependency
 * factory on first use and cached. TryGenerate returns false with the generator's validation
 * result when generation fails. Otherwise it picks an instance parameter store based on a global
 * feature flag, creates the value provider and fills ParametersMapInfo. Both result properties
 * stay null until a TryGenerate call succeeds.
 */
namespace DorraVex.Core.Process
{
	#region Using Directives

	using DorraVex.Common;
	using DorraVex.Core.DI;
	using System.Collections.Generic;

	#endregion

	/// <summary>
	/// Класс для получения полезной нагрузки после генерации схемы.
	/// </summary>
	internal class FlowSchemaGeneratorWrapper
	{
		#region Fields: Private

		private readonly UserConnection _userConnection;

		private readonly BaseProcessSchema _schema;

		/// <summary>
		/// Генератор схемы процесса.
		/// </summary>
		private IFlowSchemaGenerator _flowSchemaGenerator;

		#endregion

		#region Constructors: Internal

		internal FlowSchemaGeneratorWrapper(UserConnection userConnection, BaseProcessSchema schema)
		{
			_userConnection = userConnection;
			_schema = schema;
		}

		#endregion

		#region Properties: Private 

		/// <summary>
		/// Фабрика зависимостей схемы процесса.
		/// </summary>
		private IProcessSchemaDependencyFactory DependencyFactory
		{
			get
			{
				return _schema.DependencyFactory;
			}
		}

		/// <summary>
		/// Генератор схемы процесса.
		/// </summary>
		private IFlowSchemaGenerator FlowSchemaGenerator
		{
			get
			{
				// The generator is fetched once from the schema's dependency factory and reused,
				// so TryGenerate and the value provider built from it work with the same instance.
				return _flowSchemaGenerator ?? (_flowSchemaGenerator = DependencyFactory.FlowSchemaGenerator);
			}
		}

		#endregion

		#region Properties: Internal

		/// <summary>
		/// Информация о параметрах процесса.
		/// </summary>
		internal Dictionary<string, ProcessParameterInfo> ParametersMapInfo { get; private set; }

		/// <summary>
		/// Провайдер параметров процесса.
		/// </summary>
		internal ProcessParameterValueProvider ParameterValueProvider { get; private set; }

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Генерация схемы процесса.
		/// </summary>
		/// <param name="validationResult">Результат генерации схемы.</param>
		internal bool TryGenerate(out ProcessValidationResult validationResult)
		{
			var parameterStore = new ProcessParameterMemoryStore();
			// On failure the out parameter still receives the generator's validation result, and
			// neither ParametersMapInfo nor ParameterValueProvider is assigned.
			if (!FlowSchemaGenerator.TryGenerate(out FlowSchemaGeneratorResult generatorResult)) 
			{
				validationResult = generatorResult.ProcessValidationResult;
				return false;
			}
			var flowSchema = generatorResult.FlowSchema;
			bool useProcessParameterStoreIntExpressionValidation =
				GlobalAppSettings.FeatureUseProcessParameterProviderInExpressionValidation;
			IProcessInstanceParameterStore parameterValueStore;
			Dictionary<string, ProcessParameterInfo> parametersMapInfo;
			// With the flag on, the instance store comes from a factory resolved through the
			// container, backed by a dummy data storage and the generated flow schema. With the
			// flag off, a ProcessInstanceParameterStore wraps the in-memory store created above.
			if (useProcessParameterStoreIntExpressionValidation) 
			{
				DummyParameterDataStorage parameterDataStorage = new DummyParameterDataStorage();
				var parametersValueStoreFactory = CoreApiContainer.Resolve<ProcessParameterStoreFactory>();
				parameterValueStore = parametersValueStoreFactory.Invoke(() => _schema.UId, parameterDataStorage,
					_schema, flowSchema);
			}
			else 
			{
				parameterValueStore = new ProcessInstanceParameterStore(() => _schema.UId, _schema, parameterStore);
			}
			// The provider shares the in-memory store that receives the parameter info below, so
			// info saved there later can be read through the provider.
			ParameterValueProvider = new ProcessParameterValueProvider(_userConnection, _schema.UId, parameterStore,
				FlowSchemaGenerator, parameterValueStore);
			validationResult = generatorResult.ProcessValidationResult;
			parametersMapInfo = flowSchema.ParametersMapInfo;
			// With the flag on, the map is a new dictionary copied from AllParametersMapInfo
			// instead of the schema's ParametersMapInfo. Add throws if the source repeats a key.
			if (useProcessParameterStoreIntExpressionValidation) {
				parametersMapInfo = new Dictionary<string, ProcessParameterInfo>();
				foreach (var parameterInfo in flowSchema.AllParametersMapInfo) {
					parametersMapInfo.Add(parameterInfo.Key, parameterInfo.Value);
				}
			}
			// An empty map is not saved to the store, but it is still exposed through
			// ParametersMapInfo.
			if (parametersMapInfo.IsNotEmpty()) {
				parameterStore.SaveParametersInfo(_schema.UId, parametersMapInfo);
			}
			ParametersMapInfo = parametersMapInfo;
			return true;
		}

		#endregion
	}

}
