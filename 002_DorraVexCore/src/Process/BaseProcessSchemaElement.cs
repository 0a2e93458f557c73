/*
 * Base for process schema elements, adding a caption, a container UId and a background-mode flag
 * to BaseProcessSchemaItem. These values are read back by their meta keys in ApplyMetaDataValue
 * and carried over by the copy constructor. The caption also feeds the localization hooks, which
 * attach resource info to it, collect it and load its culture values. Flow creation passes UId,
 * Name and BpmnElementName to the flow schema, and the outgoing-flow queries return empty arrays
 * unless a subclass overrides them.
 */
namespace DorraVex.Core.Process
{
	#region Using Directives

	using System;
	using System.Collections.Generic;
	using DorraVex.Common;
	using DorraVex.Core.Process;

	#endregion

	#region Class: BaseProcessSchemaElement

	/// <summary>
	/// Base process schema element.
	/// </summary>
	[DesignModeGroup(Name = "Appearance")]
	[DesignModeProperty(Name = "ContainerUId", UsageType = DesignModeUsageType.NotVisible, MetaPropertyName = ContainerUIdMetaIndex)]
	[DesignModeProperty(Name = "Name", IsRequired = true, Group = "General")]
	[DesignModeProperty(Name = "Caption", Position = 3, Group = "Appearance", MetaPropertyName = CaptionMetaIndex,
		ValuesProvider = "LocalizableStringProvider",
		Editor = "xtype=localizabletextedit",
		ForeignPackageEditMode = ForeignPackageEditMode.Edit)]
	[DesignModeProperty(Name = "UseBackgroundMode", MetaPropertyName = UseBackgroundModeMetaIndex, UsageType = DesignModeUsageType.NuiDesigner)]
	public class BaseProcessSchemaElement : BaseProcessSchemaItem
	{

		#region Constants: Private

		/// <summary>
		/// Keys under which Caption, ContainerUId and UseBackgroundMode are matched in
		/// ApplyMetaDataValue; the last two are also the keys WriteMetaData writes.
		/// </summary>
		private const string CaptionMetaIndex = "BL10";
		internal const string ContainerUIdMetaIndex = "IL2";
		internal const string UseBackgroundModeMetaIndex = "IL3";

		#endregion

		#region Fields: Private

		private LocalizableString _caption;

		#endregion

		#region Constructors: Protected

		protected BaseProcessSchemaElement() {}

		protected BaseProcessSchemaElement(BaseProcessSchemaElement source) : base(source) {
			ContainerUId = source.ContainerUId;
			UseBackgroundMode = source.UseBackgroundMode;
			// A null source caption leaves this one null; otherwise a new LocalizableString is
			// built from the source's rather than assigning the same object.
			if (source.Caption != null) {
				Caption = new LocalizableString(source.Caption);
			}
		}

		#endregion

		#region Properties: Internal

		/// <summary>
		/// Defaults that subclasses override: no multi-instance mode and no start type.
		/// </summary>
		internal virtual bool IsMultiInstanceModeEnabled => false;

		internal virtual ProcessStartType StartType => ProcessStartType.None;

		#endregion

		#region Properties: Public

		[MetaTypeProperty("{986581DA-EF45-45ee-9A1C-D37BA84D3D24}")]
		public virtual LocalizableString Caption {
			get {
				return _caption;
			}
			set {
				// The incoming value is combined with the current caption through
				// LocalizableString.Merge rather than stored as is; the copy constructor,
				// ApplyMetaDataValue and InitializeLocalizableValues all assign through this
				// setter.
				_caption = LocalizableString.Merge(_caption, value);
			}
		}

		[MetaTypeProperty("{A95BFCE7-4970-424c-8563-751E5EC82CBA}")]
		public virtual Guid ContainerUId { get; set; }
		[MetaTypeProperty("{0A82F22E-D7BE-45CE-A50F-D651259B38FF}")]
		public virtual bool UseBackgroundMode { get; set; }
        public bool IsSequenceFlow { get; protected set; }
        public string BpmnElementName { get; protected set; }
        #endregion
        #region Methods: Protected


        protected override void ApplyMetaDataValue(DataReader reader) {
			// The base handles every key first; the switch then picks up only the three keys this
			// class owns and ignores the rest.
			base.ApplyMetaDataValue(reader);
			switch (reader.CurrentName) {
				case CaptionMetaIndex:
					Caption = (LocalizableString)reader.GetStringValue();
					break;
				case ContainerUIdMetaIndex:
					ContainerUId = reader.GetGuidValue();
					break;
                case UseBackgroundModeMetaIndex:
					UseBackgroundMode = reader.GetBoolValue();
					break;
            }
		}

		protected internal virtual void InitializeLocalizableValues(IResourceStorage storage, string resourceManagerName,
				string resourceGroupName) {
			// A missing caption is created empty so that resource info can be attached to it. The
			// resource name is the group name joined with "Caption" by ConcatIfNotEmpty.
			if (Caption == null) {
				Caption = new LocalizableString();
			}
			var resourceName = StringUtilities.ConcatIfNotEmpty(resourceGroupName, "Caption");
			Caption.SetResourceInfo(storage, resourceManagerName, resourceName);
		}

		protected internal virtual void GetLocalizableValues(ICollection<LocalizableValue> values) {
			// Defaults to excluding inherited values; at this level includeInherited is not used,
			// and only a non-null Caption is added.
			GetLocalizableValues(values, false);
		}

		protected internal virtual void GetLocalizableValues(ICollection<LocalizableValue> values, bool includeInherited)
		{
			if (Caption != null) {
				values.Add(Caption);
			}
		}

		protected internal virtual void LoadLocalizableValues() {
			if (Caption != null) {
				Caption.LoadCultureValues();
			}
		}

		#endregion

		#region Methods: Public

		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			writer.WriteValue(ContainerUIdMetaIndex, ContainerUId, Guid.Empty);
			// The background flag is written only when the global setting is on; ContainerUId is
			// always passed, with Guid.Empty as its default.
			if (GlobalAppSettings.UseBackgroundProcessMode) {
				writer.WriteValue(UseBackgroundModeMetaIndex, UseBackgroundMode, false);
			}
		}

		/// <summary>
		/// Creates the element of the flow schema for the schema element.
		/// </summary>
		/// <param name="flowSchema">Flow schema.</param>
		public override FlowElement CreateFlowElement(FlowSchema flowSchema) {
			flowSchema.CheckArgumentNull("flowSchema");
			return flowSchema.CreateFlowElement(UId, Name, BpmnElementName);
		}

		/// <summary>
		/// Returns the default outgoing flows of the element.
		/// </summary>
		public virtual IEnumerable<ProcessSchemaSequenceFlow> GetOutgoingsDefaultFlows() {
			return Array.Empty<ProcessSchemaSequenceFlow>();
		}

		/// <summary>
		/// Returns the default outgoing flows of the flow node.
		/// </summary>
		/// <param name="flowNode">Flow node.</param>
		public virtual IEnumerable<ProcessSchemaSequenceFlow> GetOutgoingsDefaultFlows(ProcessSchemaFlowNode flowNode) {
			return Array.Empty<ProcessSchemaSequenceFlow>();
		}

		/// <summary>
		/// Returns the conditional outgoing flows of the element.
		/// </summary>
		public virtual IEnumerable<ProcessSchemaConditionalFlow> GetOutgoingsConditionalFlows() {
			return Array.Empty<ProcessSchemaConditionalFlow>();
		}

		/// <summary>
		/// Returns the conditional outgoing flows of the flow node.
		/// </summary>
		/// <param name="flowNode">Flow node.</param>
		public virtual IEnumerable<ProcessSchemaConditionalFlow> GetOutgoingsConditionalFlows(
				ProcessSchemaFlowNode flowNode) {
			return Array.Empty<ProcessSchemaConditionalFlow>();
		}

		public string GetCaptionOrName()
		{
			// The cast gives the caption's text; when that is null or empty, the element's Name is
			// returned instead.
			var caption = (string) Caption;
			return StringUtilities.IsNullOrEmpty(caption) ? Name : caption;
		}

		#endregion

	}

	#endregion

}
