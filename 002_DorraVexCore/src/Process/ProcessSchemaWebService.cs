/*
 * Describes a process element that calls a web-service method, storing the service schema UId,
 * method name and timeout in seconds. These persist as metadata under IX1, IX2 and IX3 and are
 * copied onto a runtime ProcessWebService when the element is executed. The element owns its
 * parameter collection. SynchronizeParameters merges that collection with the list from a
 * parameters provider resolved from the container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorraVex.Common;
using DorraVex.Core.DI;
using DorraVex.Core.Entities;

namespace DorraVex.Core.Process
{
	[DesignModeClass(DefNamePrefix = "WebService")]
	[DesignModeProperty(Name = nameof(ServiceSchemaUId), UsageType = DesignModeUsageType.NuiDesigner,
		MetaPropertyName = ServiceSchemaUIdPropertyName)]
	[DesignModeProperty(Name = nameof(MethodName), UsageType = DesignModeUsageType.NuiDesigner,
		MetaPropertyName = MethodNamePropertyName)]
	[DesignModeProperty(Name = nameof(Timeout), UsageType = DesignModeUsageType.NuiDesigner,
		MetaPropertyName = TimeoutPropertyName)]
	public class ProcessSchemaWebService : ProcessSchemaActivity
	{

		#region Constants: Private

		/// <summary>
		/// Имя свойства UId схемы веб-сервиса
		/// </summary>
		private const string ServiceSchemaUIdPropertyName = "IX1";
		/// <summary>
		/// Имя свойства названия метода веб-сервиса
		/// </summary>
		private const string MethodNamePropertyName = "IX2";
		/// <summary>
		/// Имя свойства таймаута веб-сервиса
		/// </summary>
		private const string TimeoutPropertyName = "IX3";

		#endregion

		#region Constructors: Public

		public ProcessSchemaWebService() {
			Initialize();
		}

		/// <summary>
		/// Initialize runs after the base copy, so the clone has SerializeToDB and IsLogging set to
		/// true regardless of the source's values.
		/// </summary>
		public ProcessSchemaWebService(ProcessSchemaWebService source) : base(source) {
			Initialize();
			ServiceSchemaUId = source.ServiceSchemaUId;
			MethodName = source.MethodName;
			Timeout = source.Timeout;
		}

		#endregion

		#region Fields: Private

		private IProcessSchemaElementParametersProvider _parametersProvider;

		#endregion

		#region Properties: Public

		/// <summary>
		/// Идентификатор веб-сервиса.
		/// </summary>
		[MetaTypeProperty("{34CD5A1C-C1A2-448F-8C71-EFCE2F3F67D4}")]
		public Guid ServiceSchemaUId { get; set; }

		/// <summary>
		/// Название метода веб-сервиса.
		/// </summary>
		[MetaTypeProperty("{30101DFC-414E-4755-805D-AE945693B2C1}")]
		public string MethodName { get; set; } = string.Empty;

		/// <summary>
		/// Временной интервал ожидания, рассчитывается в секундах.
		/// </summary>
		[MetaTypeProperty("{D5031394-A0C3-4011-9135-3206B151F5DA}")]
		public int Timeout { get; set; }

		#endregion

		#region Methods: Private

		private void Initialize() {
			BpmnElementName = "CUT";
			// The provider is resolved per instance and is used only by SynchronizeParameters.
			_parametersProvider = CoreApiContainer.Resolve<IProcessSchemaElementParametersProvider>();
			SerializeToDB = true;
			IsLogging = true;
		}

		#endregion

		#region Methods: Protected

		/// <inheritdoc />
		protected override ProcessSchemaParameter FindSchemaParameterByUId(Guid schemaParameterUId) {
			// Parameters live on the element itself, not on a referenced schema, so lookups go
			// straight to this collection.
			return Parameters.FindByUId(schemaParameterUId);
		}

		/// <inheritdoc />
		protected override ProcessSchemaParameterCollection GetSchemaParameters() {
			return Parameters;
		}

		/// <inheritdoc />
		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			var propertyName = reader.CurrentName;
			// These keys mirror WriteMetaData; unknown names are left to the base reader.
			switch (propertyName) {
				case ServiceSchemaUIdPropertyName:
					ServiceSchemaUId = reader.GetGuidValue();
					break;
				case MethodNamePropertyName:
					MethodName = reader.GetStringValue();
					break;
				case TimeoutPropertyName:
					Timeout = reader.GetIntValue();
					break;
			}
		}

		#endregion

		#region Methods: Internal

		/// <summary>
		/// The runtime element gets the current design-time values, including the SerializeToDB and
		/// IsLogging flags set to true by Initialize.
		/// </summary>
		internal override ProcessFlowElement CreateProcessFlowElement(UserConnection userConnection) {
			return new ProcessWebService(userConnection) {
				ServiceSchemaUId = ServiceSchemaUId,
				MethodName = MethodName,
				IsLogging = IsLogging,
				SerializeToDB = SerializeToDB,
				Timeout = Timeout
			};
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public override void SynchronizeParameters() {
			// With no service chosen, the existing parameters are cleared before the provider is
			// queried.
			if (GuidUtilities.IsEmpty(ServiceSchemaUId)) {
				ClearParameters();
			}
			var manager = (ISchemaManager)ParentMetaSchema.Manager;
			var schemaManagerProvider = manager.AppConnection.Workspace.SchemaManagerProvider;
			var parametersDict = _parametersProvider.GetActualParameters(this, schemaManagerProvider);
			var actualParameters = new List<Guid>();
			// Parameters are matched by name. New ones are added with the provider's UId, while
			// existing ones keep their own UId and are updated from the provided copy. For
			// example, if the provider returns A and B and the element holds B and a tagged C,
			// then A is added, B is updated and C is removed.
			foreach (var providedParameter in parametersDict) {
				var schemaParameter = Parameters.FindByName(providedParameter.Name);
				if (schemaParameter == null) {
					Parameters.Add(providedParameter);
					actualParameters.Add(providedParameter.UId);
				} else {
					actualParameters.Add(schemaParameter.UId);
					SynchronizeParameter(schemaParameter, providedParameter);
				}
			}
			// Only parameters with a non-blank Tag that the provider did not report are removed;
			// untagged parameters are always kept.
			var paramsToRemove = Parameters.Where(p => p.Tag.IsNotNullOrWhiteSpace() && !actualParameters.Contains(p.UId))
				.ToList();
			RemoveSchemaParameters(paramsToRemove);
		}

		/// <inheritdoc />
		public override object Clone() {
			return new ProcessSchemaWebService(this);
		}

		/// <inheritdoc />
		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			// The defaults, Guid.Empty, an empty string and 0, pair with the reads in
			// ApplyMetaDataValue.
			writer.WriteValue(ServiceSchemaUIdPropertyName, ServiceSchemaUId, Guid.Empty);
			writer.WriteValue(MethodNamePropertyName, MethodName, string.Empty);
			writer.WriteValue(TimeoutPropertyName, Timeout, 0);
		}

		#endregion

	}
}
