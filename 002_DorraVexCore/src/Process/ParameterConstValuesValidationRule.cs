/*
 * Validates a process schema by trying to resolve every parameter whose value source is a
 * constant, both on the schema and on each element that exposes parameter metadata, and turns any
 * exception into an error result. Validate builds a parameter store and a value provider first,
 * and the per-parameter checks depend on that provider, so Validate is the entry point.
 */
using System;
using System.Collections.Generic;
using DorraVex.Common;
using DorraVex.Core.Store;

namespace DorraVex.Core.Process
{
	#region Class: ParameterConstValuesValidationRule

	internal class ParameterConstValuesValidationRule : ProcessSchemaValidationRule<BaseProcessSchema>
	{
		#region Constructors: Public

		public ParameterConstValuesValidationRule(BaseProcessSchema schema, UserConnection userConnection) : base(schema) {
			UserConnection = userConnection;
		}

		#endregion

		#region Properties: Private

		private IFlowSchemaGenerator _flowSchemaGenerator;

		#endregion

		#region Properties: Private

		private UserConnection UserConnection { get; }

		private ProcessParameterValueProvider ValueProvider { get; set; }

		private IProcessSchemaDependencyFactory DependencyFactory => Schema.DependencyFactory;

		/// <summary>
		/// The generator is taken from the dependency factory on first use and then cached.
		/// </summary>
		private IFlowSchemaGenerator FlowSchemaGenerator => _flowSchemaGenerator ?? (_flowSchemaGenerator = DependencyFactory.FlowSchemaGenerator);

		#endregion

		#region Methods: Private

		private IList<IProcessValidationResult> ValidateSchemaParameterValues() {
			var results = new List<IProcessValidationResult>();
			ProcessSchemaParameterCollection schemaParameters = Schema.ForceGetParameters();
			// Schema-level parameters are resolved with an empty element id.
			IList<IProcessValidationResult> schemaParameterValidationResult = Validate(schemaParameters, Guid.Empty);
			results.AddRange(schemaParameterValidationResult);
			return results;
		}

		private IList<IProcessValidationResult> ValidateSchemaElementParameterValues() {
			var results = new List<IProcessValidationResult>();
			using (IEnumerator<BaseProcessSchemaElement> elementEnumerator = Schema.DependencyFactory.ElementsEnumerator) {
				while (elementEnumerator.MoveNext()) {
					// Elements that do not implement IProcessElementMetaInfo have no parameters to
					// check and are skipped.
					var elementMetaInfo = elementEnumerator.Current as IProcessElementMetaInfo;
					if (elementMetaInfo == null) {
						continue;
					}
					ProcessSchemaParameterCollection elementParameters = elementMetaInfo.ForceGetParameters();
					IList<IProcessValidationResult> elementParameterResult = Validate(elementParameters, elementMetaInfo.UId);
					results.AddRange(elementParameterResult);
				}
			}
			return results;
		}

		private IList<IProcessValidationResult> Validate(ProcessSchemaParameterCollection parameters, Guid elementUId) {
			var validationResults = new List<IProcessValidationResult>();
			foreach (ProcessSchemaParameter parameterItem in parameters) {
				Option<IProcessValidationResult> parameterValidationResult = Validate(parameterItem, elementUId);
				if (parameterValidationResult.HasValue) {
					validationResults.Add(parameterValidationResult.Value);
				}
			}
			return validationResults;
		}

		private Option<IProcessValidationResult> Validate(ProcessSchemaParameter parameter, Guid elementUId) {
			// Only constant-sourced parameters are checked; other sources yield no result. The
			// resolved value is discarded, because the call is made only to see whether it throws.
			if (parameter.SourceValue.Source == ProcessSchemaParameterValueSource.ConstValue) {
				try {
					ValueProvider.GetParameterValue(parameter, elementUId);
				} catch (Exception exception) {
					var validationResult = new ProcessValidationResult();
					validationResult.Message = exception.Message;
					validationResult.MessageType = Common.MessageType.Error;
					return Option<IProcessValidationResult>.Some(validationResult);
				}
			}
			return Option<IProcessValidationResult>.None;
		}
		
		#endregion

		#region Methods: Public

		public override IProcessValidationResult Validate() {
			var parametersStore = new ProcessParameterMemoryStore();
			IProcessInstanceParameterStore processParameterStore;
			// With the feature flag off, parameters are held in an in-memory store; with it on, a
			// store is resolved from the container using a dummy data storage and a flow schema
			// built for the current user's contact.
			if (!GlobalAppSettings.FeatureUseProcessParameterProviderInExpressionValidation) {
				processParameterStore = new ProcessInstanceParameterStore(() => Schema.UId, Schema, parametersStore);
			}
			else {
				ProcessParameterStoreFactory storeFactory = Core.DI.CoreApiContainer.Resolve<ProcessParameterStoreFactory>();
				var parametersDataStorage = new DummyParameterDataStorage();
				Core.Configuration.SysUserInfo currentUser = UserConnection.CurrentUser;
				FlowSchema flowSchema = Schema.ForceGetFlowSchema(currentUser.ContactId, true);
				processParameterStore = storeFactory(() => Schema.UId, parametersDataStorage, Schema, flowSchema);
			}
			// Must be assigned before the checks below, which call it.
			ValueProvider = new ProcessParameterValueProvider(UserConnection, Schema.UId,
				parametersStore, FlowSchemaGenerator, processParameterStore);
			var result = new ProcessValidationResult {Results = new LinkedList<IProcessValidationResult>()};
			LinkedList<IProcessValidationResult> toList = result.Results;
			// Schema parameter errors come first, then element errors in enumeration order; the
			// result is returned even when the list is empty.
			toList.AddRange(ValidateSchemaParameterValues());
			toList.AddRange(ValidateSchemaElementParameterValues());
			return result;
		}
		#endregion
	}
	#endregion
}
