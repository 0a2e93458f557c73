using DorraVex.Common;
using System;
using System.Text;

namespace DorraVex.Core.Process {

	#region Class: ProcessSchemaScriptTask

	/// <summary>
	/// Represents a class containing a definition of a script task process element.
	/// </summary>
	[MetaType("{0770FBE1-633F-424a-B45C-A712B7AAFF0A}")]
	[DesignModeClass(ResourceManager = "DorraVex.Core", DefNamePrefix = "ScriptTask")]
	[DesignModeProperty(Name = "Body",
		DefValue = BodyDefaultValue,
		UsageType = DesignModeUsageType.None,
		Editor = "xtype=memoedit;height=440;margin=1;isScriptEditor=true;",
		MetaPropertyName = BodyPropertyName)]
	[DesignModeProperty(Name = "SerializeToDB",
		UsageType = DesignModeUsageType.None)]
	[DesignModeProperty(Name = "UseFlowEngineScriptVersion",
		UsageType = DesignModeUsageType.General,
		MetaPropertyName = UseFlowEngineScriptVersionPropertyName,
		Group = "Behaviour")]
	public class ProcessSchemaScriptTask : ProcessSchemaTask, ISchemaMethod
	{
		#region Constants: Private

		/// <summary>
		/// Stored metadata keys; ApplyMetaDataValue and WriteMetaData use the literals "CH1" and
		/// "CH2", so a change here must be made there too.
		/// </summary>
		private const string BodyPropertyName = "CH1";
		private const string UseFlowEngineScriptVersionPropertyName = "CH2";
		private const string BodyDefaultValue = "return true;";

		private const string ScriptTaskImageName = "scripttask-img-main.png";

		#endregion

		#region Fields: Private

		private ProcessSchemaParameter _bodyParameter;

		#endregion

		/// <summary>
		/// Name of the parameter that holds the script body.
		/// </summary>
		internal const string BodyParameterName = "Body";

		/// <summary>
		/// Initialize runs in every constructor so each instance gets its element name, manager
		/// item and body parameter regardless of how it was built.
		/// </summary>
		public ProcessSchemaScriptTask() {
			Initialize();
		}

		/// <summary>
		/// The collection initializer runs before any constructor body, so it already exists when
		/// Initialize adds the body parameter.
		/// </summary>
		private readonly ProcessSchemaParameterCollection _parameters = new ProcessSchemaParameterCollection();

		protected readonly Guid BodyProcessSchemaParameterUId = new Guid("1D79DE8E-5DC7-4FD9-90B1-9EF3D9F07A53");

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessSchemaScriptTask"/> class.
		/// </summary>
		/// <param name="source"><see cref="ProcessSchemaScriptTask"/> instance that its property values are copied to the current instance.</param>
		public ProcessSchemaScriptTask(ProcessSchemaScriptTask source) : base(source) {
			// Setting Body goes through the setter, which also copies the text into the body
			// parameter.
			Body = source.Body;
			UseFlowEngineScriptVersion = source.UseFlowEngineScriptVersion;
			// The body parameter is created lazily from BodyDefaultValue, and the Body setter
			// above has already overwritten its value with the copied text.
			Initialize();
		}

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessSchemaScriptTask"/> class.
		/// </summary>
		/// <param name="processSchema">Process schema element.</param>
		public ProcessSchemaScriptTask(ProcessSchema processSchema)
			: base(processSchema) {
			Initialize();
		}

		#endregion

		#region Properties: Private

		/// <summary>
		/// Provides the parameter class in order to contain the body data in following replacement in the process schema.
		/// </summary>
		internal ProcessSchemaParameter BodyParameter {
			get {
				// Created on first access and reused afterwards, so the Body setter and
				// InitializeParameters share one parameter object.
				return _bodyParameter ?? (_bodyParameter = CreateBodyParameter());
			}
		}

		/// <summary>
		/// Starts at the default script so a new task holds "return true;" even before Body is ever
		/// assigned.
		/// </summary>
		private string _body = BodyDefaultValue;

		#endregion

		#region Properties: Public

		/// <summary>
		/// Sets the archived byte array which contains the source code of C# method.
		/// </summary>
		public byte[] ZipBody {
			set {
				// Bypasses the Body setter, so the body parameter keeps its previous value until
				// Body is assigned again.
				_body = Encoding.UTF8.GetString(Compressor.UnZip(value));
			}
		}

		/// <summary>
		/// Gets or sets script source code.
		/// </summary>
		[MetaTypeProperty("{B6EFE871-F024-4550-9BAD-7A90B0C840CE}")]
		public virtual string Body {
			get {
				return _body;
			}
			set {
				_body = value;
				InitializeBodyParameterSourceValue();
			}
		}

		/// <summary>
		/// Gets or sets whether will use the flow engine script version. 
		/// </summary>
		[MetaTypeProperty("{E49FAA08-70EE-11E5-9D5C-854A1E5D46B0}")]
		public bool UseFlowEngineScriptVersion { get; set; }

		#endregion

		#region Methods: Private

		private void Initialize() {
			BpmnElementName = "ST";
			ManagerItemUId = ProcessSchemaElementManager.ScriptTaskUId;
			InitializeParameters();
		}

		/// <summary>
		/// An empty or null body is marked as a constant value; any other text is marked as a
		/// script.
		/// </summary>
		private void InitializeBodyParameterSourceValue() {
			var sourceValue = BodyParameter.SourceValue;
			sourceValue.Value = Body;
			sourceValue.Source = StringUtilities.IsNullOrEmpty(Body) ?
					ProcessSchemaParameterValueSource.Constant : ProcessSchemaParameterValueSource.Script;
		}

		/// <summary>
		/// Create a process parameter for metadata contained the script task body for the replacement in the process schema.
		/// </summary>
		private ProcessSchemaParameter CreateBodyParameter() {
			// The parameter has a fixed UId, so every script task's body parameter shares
			// BodyProcessSchemaParameterUId.
			var schemaDataValueTypeManager = new DataValueTypeManager();
			var bodyParameter = new ProcessSchemaParameter(
					schemaDataValueTypeManager.GetInstanceByUId(DataValueType.MetaDataTextDataValueTypeUId)) {
				DataValueTypeManager = schemaDataValueTypeManager,
				Name = BodyParameterName,
				UId = BodyProcessSchemaParameterUId
			};
			ProcessSchemaParameterValue sourceValue = bodyParameter.SourceValue;
			sourceValue.Source = ProcessSchemaParameterValueSource.Script;
			sourceValue.Value = BodyDefaultValue;
			return bodyParameter;
		}

		#endregion

		#region Methods: Protected

		protected override void ApplyMetaDataValue(DataReader reader) {
			// Stored parameters are skipped because the body parameter is rebuilt from Body rather
			// than read from metadata.
			if (reader.CurrentName == ParametersPropertyName) {
				return;
			}
			base.ApplyMetaDataValue(reader);
			switch (reader.CurrentName) {
				case "CH1":
					Body = reader.GetStringValue();
					break;
				case "CH2":
					UseFlowEngineScriptVersion = reader.GetBoolValue();
					break;
			}
		}

		#endregion

		#region Methods: Internal

		internal override void InitializeProperties() {
			base.InitializeProperties();
			if (string.IsNullOrEmpty(ImageName)) {
				// set default image
				ImageName = ScriptTaskImageName;
			}
		}

		/// <summary>
		/// Called from Initialize in every constructor; each call adds the body parameter to
		/// _parameters again.
		/// </summary>
		internal virtual ProcessSchemaParameterCollection InitializeParameters() {
			ProcessSchemaParameter bodyParameter = BodyParameter;
			_parameters.Add(bodyParameter);
			return _parameters;
		}

		public override void WriteMetaData(DataWriter writer) {
			// Parameters are cleared before writing so the body is stored only as the "CH1" value,
			// matching ApplyMetaDataValue skipping stored parameters on load.
			Parameters.Clear();
			base.WriteMetaData(writer);
			// Passed with string.Empty as the default, so an empty body is written together with
			// that default.
			writer.WriteValue("CH1", Body, string.Empty);
			writer.WriteValue("CH2", UseFlowEngineScriptVersion, false);
		}

		public override void WriteUIData(DataWriter writer)
		{
			base.WriteUIData(writer);
			writer.WriteValue("TaskType", ProcessSchemaEditTaskType.Script.ToString(),
				ProcessSchemaEditTaskType.Task.ToString());
			// For an inherited element the body is compared with the base schema's element of the
			// same UId; IsModified is written only when the text differs.
			if (IsInherited) {
				var baseSchemaElement = (ProcessSchemaScriptTask)ProcessSchema.GetBaseElementByUId(UId, true);
				if (!string.Equals(baseSchemaElement.Body, Body)) {
					writer.WriteValue("IsModified", true, false);
				}
			}
		}
		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns a deep clone of the current instance.
		/// </summary>
		public override object Clone() {
			return new ProcessSchemaScriptTask(this);
		}

		public override ProcessSchemaParameterCollection ForceGetParameters() {
			return _parameters;
		}

		#endregion

	}

	#endregion
}
