/*
 * Builds the parameters of a web-service process element from the service schema and method the
 * element names: each request parameter becomes an input and each response parameter an output. If
 * the element has no service schema, or the schema or method is not found, an empty list comes
 * back. Every call creates new parameter objects with new UIds.
 */
namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Common;
	using DorraVex.Core.Services;

	#region Class: WebServiceParametersProvider

	/// <summary>
	/// Gives a web-service element the parameters of the method that it calls: the method's request parameters as
	/// input and its response parameters as output, tagged as provided by the service.
	/// </summary>
	internal class WebServiceParametersProvider : IProcessSchemaElementParametersProvider
	{

		#region Constants: Public

		/// <summary>
		/// Tag of the parameters that the service method provides.
		/// </summary>
		public const string ParameterTag = "WebService";

		#endregion

		#region Methods: Private

		private static void AddParameters(List<ProcessSchemaParameter> parameters,
				ProcessSchemaParametrizedFlowNode element, IEnumerable<ServiceSchemaParameter> serviceParameters,
				ProcessSchemaParameterDirection direction) {
			foreach (ServiceSchemaParameter serviceParameter in serviceParameters) {
				// The parameter's type comes from the service parameter's data value type, and its
				// caption repeats its name. It belongs to the element through ContainerUId and
				// counts as created and modified in the element's base process schema.
				parameters.Add(new ProcessSchemaParameter(serviceParameter.DataValueTypeUId) {
					UId = Guid.NewGuid(),
					Name = serviceParameter.Name,
					Caption = new LocalizableString(serviceParameter.Name),
					Direction = direction,
					Tag = ParameterTag,
					ContainerUId = element.UId,
					ParentMetaSchema = element.BaseProcessSchema,
					CreatedInSchemaUId = element.BaseProcessSchema.UId,
					ModifiedInSchemaUId = element.BaseProcessSchema.UId
				});
			}
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public IReadOnlyCollection<ProcessSchemaParameter> GetActualParameters(
				ProcessSchemaParametrizedFlowNode processSchemaElement, SchemaManagerProvider schemaManagerProvider) {
			var parameters = new List<ProcessSchemaParameter>();
			// The element must be a ProcessSchemaWebService; any other element makes this cast
			// throw.
			var webService = (ProcessSchemaWebService)processSchemaElement;
			if (webService.ServiceSchemaUId.IsEmpty()) {
				return parameters;
			}
			ServiceSchema serviceSchema = schemaManagerProvider.GetManager<ServiceSchemaManager>()
				.FindInstanceFromMetaData(webService.ServiceSchemaUId);
			// The ?. also covers a service schema that the manager did not find.
			ServiceSchemaMethod method = serviceSchema?.Methods.FindByName(webService.MethodName);
			if (method == null) {
				return parameters;
			}
			// Inputs come first in the list, followed by the outputs.
			AddParameters(parameters, webService, method.Request, ProcessSchemaParameterDirection.In);
			AddParameters(parameters, webService, method.Response, ProcessSchemaParameterDirection.Out);
			return parameters;
		}

		#endregion

	}

	#endregion

}
