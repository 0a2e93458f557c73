/*
 * Defines a script-task variant whose extra setting is a meta path for the formula result. Setting
 * ResultParameterMetaPath also updates the source value of a lazily created schema parameter with
 * a fixed UId, which InitializeParameters adds to the task's parameters. Every constructor sets
 * the BPMN element name, and the path is stored in metadata under a short key and restored through
 * ApplyMetaDataValue.
 */
namespace DorraVex.Core.Process
{
	using System;
	using DorraVex.Common;

	/// <summary>
	/// Class ProcessSchemaFormulaTask that provides FormulaTask.
	/// </summary>
	[MetaType("{9C9F46E6-C1EF-46D7-A7AE-E0D536EE9D34}")]
	[DesignModeClass(ResourceManager = "DorraVex.Core", DefNamePrefix = "FormulaTask")]
	[DesignModeProperty(Name = ResultParameterMetaPathName, MetaPropertyName = ResultParameterMetaPathPropertyName, UsageType = DesignModeUsageType.None)]
	[DesignModeProperty(Name = "UseFlowEngineScriptVersion", UsageType = DesignModeUsageType.None)]
	public class ProcessSchemaFormulaTask : ProcessSchemaScriptTask
	{
		#region Constants: Private

		/// <summary>
		/// Metadata key for the result path; it matches the MetaPropertyName in the class
		/// attribute.
		/// </summary>
		private const string ResultParameterMetaPathPropertyName = "HS1";
		private const string FormulaTaskImageName = "formulatask-img-main.png";

		#endregion

		#region Constants: Internal

		internal const string ResultParameterMetaPathName = "ResultParameterMetaPath";

		#endregion

		#region Fields: Private

		/// <summary>
		/// Created on first use through ResultMetaPathParameter and then reused, so the path setter
		/// and InitializeParameters work on the same object.
		/// </summary>
		private ProcessSchemaParameter _resultMetaPathParameter;
		private string _resultParameterMetaPath;

		#endregion

		#region Constructors: Public

		public ProcessSchemaFormulaTask() {
			// New tasks start with an empty body; the copy constructor keeps what the base copied
			// instead.
			Body = string.Empty;
			Initialize();
		}

		public ProcessSchemaFormulaTask(ProcessSchemaFormulaTask source) : base(source) {
			// Assigned through the property rather than the field, so the copy's own parameter
			// value is rebuilt from the path.
			ResultParameterMetaPath = source.ResultParameterMetaPath;
			Initialize();
		}

		public ProcessSchemaFormulaTask(ProcessSchema processSchema) : base(processSchema) {
			Body = string.Empty;
			Initialize();
		}

		#endregion

		#region Properties: Private

		private ProcessSchemaParameter ResultMetaPathParameter {
			get {
				return _resultMetaPathParameter ?? (_resultMetaPathParameter = CreateResultMetaPathParameter());
			}
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Returns and sets meta path to parameter of process schema values.
		/// </summary>
		[MetaTypeProperty("{3612ABAF-6EF7-4358-8FC7-27F45DAFB08F}")]
		public string ResultParameterMetaPath {
			get {
				return _resultParameterMetaPath;
			}
			set {
				_resultParameterMetaPath = value;
				InitializeResultMetaPathParameterSourceValue();
			}
		}

		#endregion

		#region Methods: Private

		private void Initialize() {
			BpmnElementName = "FT";
		}

		/// <summary>
		/// Keeps the parameter's source value in step with the path: a null or empty path sets
		/// Source to Empty, a non-empty one sets Source to Value, and Value always holds the path
		/// itself.
		/// </summary>
		private void InitializeResultMetaPathParameterSourceValue() {
			var parameterValue = ResultMetaPathParameter.SourceValue;
			parameterValue.Source = StringUtilities.IsNullOrEmpty(ResultParameterMetaPath)
				? ProcessSchemaParameterValueSource.Empty
				: ProcessSchemaParameterValueSource.Value;
			parameterValue.Value = ResultParameterMetaPath;
		}

		private ProcessSchemaParameter CreateResultMetaPathParameter() {
			var dataValueManager = new DataValueTypeManager();
			// Each parameter gets its own MetaDataText type manager, and the fixed UId gives the
			// result parameter of every formula task the same identifier.
			return new ProcessSchemaParameter(dataValueManager.GetInstanceByUId(DataValueType.MetaDataTextDataValueTypeUId)) {
				DataValueTypeManager = dataValueManager,
				Name = ResultParameterMetaPathName,
				UId = new Guid("81075146-BDBD-4C00-B601-1594866DA489")
			};
		}

		#endregion

		#region Methods: Protected
		
		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			if (reader.CurrentName == ResultParameterMetaPathPropertyName) {
				ResultParameterMetaPath = reader.GetStringValue();
			}
		}

		#endregion

		#region Methods: Internal

		internal override void InitializeProperties() {
			base.InitializeProperties();
			// Replaces whatever image the base chose with the formula-task image.
			ImageName = FormulaTaskImageName;
		}

		internal override ProcessSchemaParameterCollection InitializeParameters() {
			ProcessSchemaParameterCollection parameters = base.InitializeParameters();
			// Appends the shared result parameter to the base list, so it comes after the
			// parameters the base created.
			parameters.Add(ResultMetaPathParameter);
			return parameters;
		}

		#endregion

		#region Methods: Public
		
		public override void SynchronizeParameters() {
			//parameters not used.
		}

		/// <summary>
		/// Writes meta data.
		/// </summary>
		/// <param name="writer">Writer.</param>
		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			// Uses string.Empty as the default value for the path, the same value that marks the
			// parameter source as Empty.
			writer.WriteValue(ResultParameterMetaPathPropertyName, ResultParameterMetaPath, string.Empty);
		}
		
		public override object Clone() {
			return new ProcessSchemaFormulaTask(this);
		}

		#endregion
	}
}
