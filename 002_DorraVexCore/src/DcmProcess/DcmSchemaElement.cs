/*
 * Wraps one process flow element inside a DCM stage and adds a requirement type and a conditions
 * string, passing most behaviour on to the wrapped element. When metadata is read, the wrapped
 * element is rebuilt from a type name stored in its nested object. When metadata is written, that
 * nested object comes after the two values this class adds. Localization, flow creation and
 * outgoing flows all go through ProcessFlowElement, so it must be set before they are called.
 */
namespace DorraVex.Core.DcmProcess
{
	using System.Collections.Generic;
	using DorraVex.Common;
	using DorraVex.Core.Process;

	#region Class: DcmSchemaElement

	/// <summary>
	/// Represents a DCM process element meta info.
	/// </summary>
	[MetaType("7B018E97-BB5D-45C4-A639-8C4C9D77D464")]
	public class DcmSchemaElement : BaseProcessSchemaElement, IProcessElementMetaInfo, IProcessParametersMetaInfo, IMetaItem
	{
		#region Fields: Private

		private const string ProcessFlowElementPropertyName = "ProcessFlowElement";
		private const string RequiredTypePropertyName = "RequiredType";
		private const string ConditionsPropertyName = "Conditions";

		#endregion

		#region Constructors: Private

		/// <summary>
		/// The wrapped element is deep-cloned so the copy and the source never share it; a null
		/// source element leaves the copy's ProcessFlowElement null.
		/// </summary>
		private DcmSchemaElement(DcmSchemaElement source) : base(source) {
			RequiredType = source.RequiredType;
			Conditions = source.Conditions;
			BaseProcessSchemaElement sourceFlowElement = source.ProcessFlowElement;
			if (sourceFlowElement != null) {
				ProcessFlowElement = (BaseProcessSchemaElement)sourceFlowElement.Clone();
			}
		}

		#endregion

		#region Constructors: Internal

		internal DcmSchemaElement(BaseProcessSchemaElement flowElement) {
			ValidateUtilities.CheckArgumentNull(flowElement, "flowElement");
			ProcessFlowElement = flowElement;
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the DcmSchemaElement class.
		/// </summary>
		public DcmSchemaElement() { }

		#endregion

		#region Properties: Internal

		/// <summary>
		/// Gets the process flow element.
		/// </summary>
		internal BaseProcessSchemaElement ProcessFlowElement { get; private set; }

		#endregion

		#region Properties: Public

		/// <summary>
		/// Gets or sets process element requirement condition by contact.
		/// </summary>
		public RequiredType RequiredType { get; set; }

		/// <summary>
		/// Gets ForceGetParameters() result.
		/// </summary>
		public ProcessSchemaParameterCollection Parameters {
			get {
				return ForceGetParameters();
			}
		}

		/// <inheritdoc />
		public string Conditions { get; set; }

		#endregion
		#region Methods: Private

		/// <summary>
		/// Reads the current value as a type name, creates it through Type.Assembly.CreateInstance
		/// cast to ProcessSchemaActivity, and sets the parent schema before the caller reads the
		/// rest of the element's metadata.
		/// </summary>
		private BaseProcessSchemaElement CreateProcessFlowElement(DataReader reader) {
			string metaValue = reader.GetStringValue();
			var instance = (ProcessSchemaActivity)Type.Assembly.CreateInstance(metaValue);
			instance.ParentMetaSchema = ParentMetaSchema;
			return instance;
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Processes each meta data node.
		/// </summary>
		/// <param name="reader">Meta data reader.</param>
		protected override void ApplyMetaDataValue(DataReader reader) {
			switch (reader.CurrentName) {
				// Both PascalCase and camelCase names are accepted; WriteMetaData emits only the
				// PascalCase form.
				case ProcessFlowElementPropertyName:
				case "processFlowElement":
					// After ReadInto the reader sits inside the nested object, so its current
					// value is taken as the type name before the element reads its own metadata;
					// ReadOut then returns to this element's level.
					reader.ReadInto();
					ProcessFlowElement = CreateProcessFlowElement(reader);
					ProcessFlowElement.ReadMetaData(reader);
					reader.ReadOut();
					break;
				case RequiredTypePropertyName:
				case "requiredType":
					RequiredType = reader.GetEnumValue<RequiredType>();
					break;
				case ConditionsPropertyName:
				case "conditions":
					Conditions = reader.GetStringValue();
					break;
				default:
					base.ApplyMetaDataValue(reader);
					break;
			}
		}

		#endregion

		#region Methods: Internal

		internal void SynchronizeParameters() {
			// Does nothing when the wrapped element is null or not parametrized.
			var parametrizedElement = ProcessFlowElement as IParametrizedProcessSchemaElement;
			parametrizedElement?.SynchronizeParameters();
		}

		#endregion

		#region Methods: Protected

		protected internal override void InitializeLocalizableValues(IResourceStorage storage,
				string resourceManagerName, string resourceGroupName) {
			base.InitializeLocalizableValues(storage, resourceManagerName, resourceGroupName);
			// The wrapped element's resources are grouped under this element's group joined with
			// the ProcessFlowElement name, apart from this element's own values.
			string newResourceGroupName = StringUtilities.ConcatIfNotEmpty(resourceGroupName, ProcessFlowElementPropertyName, ".");
			ProcessFlowElement.InitializeLocalizableValues(storage, resourceManagerName, newResourceGroupName);
		}

		protected internal override void GetLocalizableValues(ICollection<LocalizableValue> values, bool includeInherited) {
			base.GetLocalizableValues(values, includeInherited);
			ProcessFlowElement.GetLocalizableValues(values, includeInherited);
		}

		protected internal override void LoadLocalizableValues() {
			base.LoadLocalizableValues();
			ProcessFlowElement.LoadLocalizableValues();
		}

		#endregion

		#region Methods: Public

		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			// Written with a default of -1, so any RequiredType value other than -1 is stored; a
			// null Conditions is omitted.
			writer.WriteValue(RequiredTypePropertyName, (int)RequiredType, -1);
			writer.WriteValue(ConditionsPropertyName, Conditions, (string)null);
			if (ProcessFlowElement == null) {
				return;
			}
			writer.WriteStartObject(ProcessFlowElementPropertyName);
			ProcessFlowElement.WriteMetaData(writer);
			writer.WriteFinishObject();
		}

		public override object Clone() {
			return new DcmSchemaElement(this);
		}

		/// <summary>
		/// The flow element is built by the wrapped element, then takes this wrapper's UId and
		/// Name, so the runtime element carries the wrapper's identity.
		/// </summary>
		public override FlowElement CreateFlowElement(FlowSchema flowSchema) {
			FlowElement result = ProcessFlowElement.CreateFlowElement(flowSchema);
			result.UId = UId;
			result.Name = Name;
			return result;
		}

		public override IEnumerable<ProcessSchemaSequenceFlow> GetOutgoingsDefaultFlows() {
			// The explicit cast throws InvalidCastException when the wrapped element is not a
			// ProcessSchemaFlowNode; the same holds for the three overloads below.
			var owner = (ProcessSchemaFlowNode)ProcessFlowElement;
			return owner.GetOutgoingsDefaultFlows();
		}

		public override IEnumerable<ProcessSchemaSequenceFlow> GetOutgoingsDefaultFlows(ProcessSchemaFlowNode flowNode) {
			var owner = (ProcessSchemaFlowNode)ProcessFlowElement;
			return owner.GetOutgoingsDefaultFlows(flowNode);
		}

		public override IEnumerable<ProcessSchemaConditionalFlow> GetOutgoingsConditionalFlows() {
			var owner = (ProcessSchemaFlowNode)ProcessFlowElement;
			return owner.GetOutgoingsConditionalFlows();
		}

		public override IEnumerable<ProcessSchemaConditionalFlow> GetOutgoingsConditionalFlows(ProcessSchemaFlowNode flowNode) {
			var owner = (ProcessSchemaFlowNode)ProcessFlowElement;
			return owner.GetOutgoingsConditionalFlows(flowNode);
		}

		public ProcessSchemaParameterCollection ForceGetParameters() {
			// A null or non-parametric wrapped element yields a fresh empty collection bound to
			// the parent schema, so anything added to it is lost on the next call; Parameters also
			// goes through here on every read.
			if (!(ProcessFlowElement is IProcessParametersMetaInfo processFlowElement)) {
				return new ProcessSchemaParameterCollection {
					ParentMetaSchema = (MetaSchema)ParentMetaSchema
				};
			}

			return processFlowElement.ForceGetParameters();
		}

		#endregion
	}

	#endregion
}
