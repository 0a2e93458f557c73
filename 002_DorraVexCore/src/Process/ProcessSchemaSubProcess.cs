/*
 * Represents a process element that embeds another process schema, chosen by UId, and holds its
 * own nested flow elements and artifacts. Setting SchemaUId drops the cached schema and
 * synchronizes parameters again. The Schema getter then loads the referenced schema lazily through
 * the process schema manager, and the protected parameter lookups read from it. Parameter
 * synchronization runs the base step first, then clears source values that were not overridden
 * here, and also those of outputs while a feature setting is on. Metadata is written under short
 * keys, with the two collections as nested blocks that ApplyMetaDataValue reads back by stepping
 * into and out of the reader.
 */
using System;
using System.Collections.Generic;
using DorraVex.Common;

namespace DorraVex.Core.Process
{
	#region Class: ProcessSchemaSubProcess

	/// <summary>
	/// The MetaPropertyName values in these attributes match the private key constants below, so a
	/// key must be changed in both places together.
	/// </summary>
	[DesignModeClass(DefNamePrefix = "SubProcess")]
	[DesignModeProperty(
		Name = "FlowElements", UsageType = DesignModeUsageType.None, MetaPropertyName = "CK2")]
	[DesignModeProperty(
		Name = "Artifacts", UsageType = DesignModeUsageType.None, MetaPropertyName = "CK3")]
	[DesignModeProperty(
		Name = "SchemaUId", MetaPropertyName = "CK4", IsRequired = true, Position = 2,
		ValuesProvider = "ProcessSchemaManagerExceptedUIdValuesProvider")]
	[DesignModeProperty(
		Name = "UseLastSchemaVersion", UsageType = DesignModeUsageType.General, Position = 3
		, MetaPropertyName = "CK5")]
	[DesignModeProperty(
		Name = "TriggeredByEvent", MetaPropertyName = "CK1", UsageType = DesignModeUsageType.None)]
	public class ProcessSchemaSubProcess : ProcessSchemaActivity, IProcessSchemaFlowElementsContainer
	{

		#region Constants: Private

		private const string TriggeredByEventPropertyName = "CK1";

		private const string FlowElementsPropertyName = "CK2";

		private const string ArtifactsPropertyName = "CK3";

		private const string SchemaUIdPropertyName = "CK4";
		
		private const string UseLastSchemaVersionPropertyName = "CK5";

		#endregion

		#region Fields: Private

		private Guid _schemaUId;
		/// <summary>
		/// _isSchemaInitialized tells whether _schema holds the lookup result for _schemaUId, a
		/// null result included, so a missing schema is searched only once per UId.
		/// </summary>
		private bool _isSchemaInitialized;
		private ProcessSchema _schema;
		private ProcessSchemaFlowElementCollection _flowElements;
		private ProcessSchemaArtifactCollection _artifacts;
		#endregion

		#region Constructors: Public

		public ProcessSchemaSubProcess() {
			Initialize();
		}

		/// <summary>
		/// Only this constructor sets a caption; the parameterless one does not.
		/// </summary>
		public ProcessSchemaSubProcess(ProcessSchema processSchema) : base(processSchema) {
			Caption = new LocalizableString("DorraVex.Core", "ProcessSchemaSubProcess.Caption");
			Initialize();
		}

		/// <summary>
		/// Collections are copied only when the source has already created them, so collections the
		/// source never created stay lazy in the copy. Assigning SchemaUId here also resets the
		/// schema cache and synchronizes parameters for the copy.
		/// </summary>
		public ProcessSchemaSubProcess(ProcessSchemaSubProcess source) : base(source) {
			SchemaUId = source.SchemaUId;
			TriggeredByEvent = source.TriggeredByEvent;
			UseLastSchemaVersion = source.UseLastSchemaVersion;
			if (source._flowElements != null) {
				_flowElements = new ProcessSchemaFlowElementCollection(source._flowElements);
			}
			if (source._artifacts != null) {
				_artifacts = new ProcessSchemaArtifactCollection(source._artifacts);
			}
			Initialize();
		}

		#endregion

		#region Properties: Public

		[MetaTypeProperty("{1350ADFA-8D64-40F7-B485-433058D258B0}")]
		public override Guid SchemaUId {
			get {
				return _schemaUId;
			}
			// Every assignment, even of the same value, clears the cached schema and runs
			// parameter synchronization, so the next Schema read looks the schema up again.
			set {
				_schemaUId = value;
				_isSchemaInitialized = false;
				_schema = null;
				SynchronizeParameters();
			}
		}

		public override IMetaSchema ParentMetaSchema
		{
			// Pushes the new parent to both collections and to every element already in them. The
			// value is cast to MetaSchema and to ProcessSchema, so a parent of any other type
			// throws InvalidCastException, while null passes the casts.
			set {
				base.ParentMetaSchema = value;
				FlowElements.ParentMetaSchema = (MetaSchema)value;
				Artifacts.ParentMetaSchema = (MetaSchema)value;
				foreach (ProcessSchemaFlowElement item in FlowElements) {
					item.ParentMetaSchema = value;
					item.ProcessSchema = (ProcessSchema)value;
				}
				foreach (ProcessSchemaArtifact artifact in Artifacts) {
					artifact.ParentMetaSchema = value;
					artifact.ProcessSchema = (ProcessSchema)value;
				}
			}
		}

		[MetaTypeProperty("{4FD6C6B7-790C-45D3-9029-D47865EC3E29}")]
		public bool UseLastSchemaVersion { get; set; }
		
		public ProcessSchema Schema {
			// The first read looks the schema up and caches the result, even when it is null. A
			// schema found with SerializeToDB on turns that flag on for this element too.
			get {
				if (_isSchemaInitialized) {
					return _schema;
				}

				_schema = FindProcessSchemaByUId(_schemaUId);
				InitializeSerializeToDbProperty(_schema);
				_isSchemaInitialized = true;
				return _schema;
			}
			// Assigning the same instance does nothing; otherwise the UId follows the new schema,
			// and becomes Guid.Empty for null. Unlike the SchemaUId setter, this path does not
			// synchronize parameters.
			set {
				if (_schema == value) {
					return;
				}
				_schema = value;
				_schemaUId = _schema?.UId ?? Guid.Empty;
				_isSchemaInitialized = true;
			}
		}

		[MetaTypeProperty("{B10C0EE2-9A52-4984-81C6-FBBD755996DB}")]
		public bool TriggeredByEvent { get; set; }

		/// <summary>
		/// Created on first access with this element's ProcessSchema as parent; the
		/// ParentMetaSchema setter replaces that parent later.
		/// </summary>
		public ProcessSchemaFlowElementCollection FlowElements {
			get {
				return _flowElements ?? (_flowElements = new ProcessSchemaFlowElementCollection(this)
				{
					ParentMetaSchema = ProcessSchema
				});
			}
		}

		/// <summary>
		/// Created on first access; unlike FlowElements, no parent schema is assigned here.
		/// </summary>
		public ProcessSchemaArtifactCollection Artifacts {
			get {
				return _artifacts ?? (_artifacts = new ProcessSchemaArtifactCollection(this));
			}
		}

		[Obsolete("7.10 | Property is not in use and will be removed in upcoming builds")]
		public bool IsUsingTheLatestVersion {
			get;
			set;
		}
		#endregion

		#region Methods: Private

		/// <summary>
		/// A parameter counts as changed when its value was last modified in a schema other than
		/// the one that created it, and for a nested parameter the change must come from
		/// parentMetaSchemaUId. Example: created in A, modified in B, not nested gives true;
		/// created and modified in A gives false.
		/// </summary>
		private static bool GetIsChangedParameterValue(ProcessSchemaParameter parameter, Guid parentMetaSchemaUId) {
			var parameterValue = parameter.SourceValue;
			var isChangedParameter = parameter.CreatedInSchemaUId != parameterValue.ModifiedInSchemaUId;
			var isNotNestedParameter = !parameter.IsNested || parameterValue.ModifiedInSchemaUId == parentMetaSchemaUId;
			return isChangedParameter && isNotNestedParameter;
		}

		/// <summary>
		/// Returns false only for an Out parameter while
		/// FeatureClearSubProcessParametersSourceValue is on; every other case returns true.
		/// </summary>
		private static bool GetIsNotOutputDirection(ProcessSchemaParameterDirection direction) {
			return direction != ProcessSchemaParameterDirection.Out ||
				   !GlobalAppSettings.FeatureClearSubProcessParametersSourceValue;
		}

		private void Initialize() {
			BpmnElementName = "SP";
		}

		/// <summary>
		/// Only ever sets SerializeToDB to true; a schema with the flag off leaves this element's
		/// value unchanged.
		/// </summary>
		private void InitializeSerializeToDbProperty(ProcessSchema processSchema) {
			if (processSchema != null && processSchema.SerializeToDB) {
				SerializeToDB = processSchema.SerializeToDB;
			}
		}

		/// <summary>
		/// Returns null for an empty UId or when the manager has no item with it. Otherwise an
		/// element deserialized from metadata gets the instance built from metadata, and any other
		/// element gets the regular instance.
		/// </summary>
		private ProcessSchema FindProcessSchemaByUId(Guid schemaUId) {
			if (GuidUtilities.IsEmpty(schemaUId)) {
				return null;
			}
			var processManager = BaseProcessSchema.SchemaManagerProvider.GetManager<ProcessSchemaManager>();
			var schemaItem = processManager.FindItemByUId(schemaUId);
			if (schemaItem == null) {
				return null;
			}
			return !IsDeserializedFromMetaData
				? processManager.GetInstanceByUId(SchemaUId)
				: processManager.GetInstanceFromMetaData(SchemaUId);
		}

		/// <summary>
		/// Keeps a source value only when it was changed outside its creating schema and is not an
		/// output covered by the feature setting. Example: an Out parameter changed in another
		/// schema is cleared when the setting is on and kept when it is off. Reads
		/// ParentMetaSchema.UId, so a parent must be set.
		/// </summary>
		private void ClearParametersSourceValue() {
			foreach (var parameter in Parameters) {
				var parameterValue = parameter.SourceValue;
				var isChangedParameterValue = GetIsChangedParameterValue(parameter, ParentMetaSchema.UId);
				var isNotOutputDirection = GetIsNotOutputDirection(parameter.Direction);
				if (!isChangedParameterValue || !isNotOutputDirection) {
					parameterValue.ClearParameterSourceValue();
				}
			}
		}

		#endregion

		#region Methods: Protected
		
		/// <summary>
		/// Both lookups go through Schema and so trigger the lazy load; with no referenced schema
		/// the search yields null and the list is a new empty collection.
		/// </summary>
		protected override ProcessSchemaParameter FindSchemaParameterByUId(Guid schemaParameterUId) {
			return (ProcessSchemaParameter)Schema?.FindBaseElementByUId(schemaParameterUId);
		}

		protected override ProcessSchemaParameterCollection GetSchemaParameters() {
			return Schema != null ? Schema.Parameters : new ProcessSchemaParameterCollection();
		}

		/// <summary>
		/// Each call handles the one property the reader is on. Collection keys step into the
		/// nested block, let the collection read it, then step back out. SchemaUId goes to the
		/// field, not the property, so reading metadata neither clears the cached schema nor
		/// synchronizes parameters.
		/// </summary>
		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			switch (reader.CurrentName) {
				case TriggeredByEventPropertyName:
					TriggeredByEvent = reader.GetBoolValue();
					break;
				case FlowElementsPropertyName:
					reader.ReadInto();
					FlowElements.ReadMetaData(reader);
					reader.ReadOut();
					break;
				case ArtifactsPropertyName:
					reader.ReadInto();
					Artifacts.ReadMetaData(reader);
					reader.ReadOut();
					break;
				case SchemaUIdPropertyName:
					_schemaUId = reader.GetGuidValue();
					break;
				case UseLastSchemaVersionPropertyName:
					UseLastSchemaVersion = reader.GetBoolValue();
					break;
			}
		}
		#endregion

		#region Methods: Public

		/// <summary>
		/// Clearing runs after the base step, on whatever parameters that step leaves.
		/// </summary>
		public override void SynchronizeParameters() {
			base.SynchronizeParameters();
			ClearParametersSourceValue();
		}

		/// <summary>
		/// Scalars come first; each collection is then wrapped in start and finish markers under
		/// its key, which is the nesting ApplyMetaDataValue steps into.
		/// </summary>
		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			writer.WriteValue(TriggeredByEventPropertyName, TriggeredByEvent, false);
			writer.WriteValue(SchemaUIdPropertyName, SchemaUId, Guid.Empty);
			writer.WriteValue(UseLastSchemaVersionPropertyName, UseLastSchemaVersion, false);
			writer.WriteStartCollection(FlowElementsPropertyName);
			FlowElements.WriteMetaData(writer);
			writer.WriteFinishCollection();
			writer.WriteStartCollection(ArtifactsPropertyName);
			Artifacts.WriteMetaData(writer);
			writer.WriteFinishCollection();
		}

		/// <summary>
		/// Lanes and lane sets are listed as groups that cannot be dropped here; an event-triggered
		/// subprocess gets a dotted border, with solid passed as the default.
		/// </summary>
		public override void WriteUIData(DataWriter writer) {
			base.WriteUIData(writer);
			WriteUnallowedDropGroupNamesUIData(writer, new[] {"Lane", "LaneSet"});
			if (TriggeredByEvent) {
				writer.WriteValue("ShapeBorderStrokeType",
					ProcessSchemaEditShapeBorderStrokeType.Dotted.ToString(),
					ProcessSchemaEditShapeBorderStrokeType.Solid.ToString());
			}
		}

		public override object Clone() {
			return new ProcessSchemaSubProcess(this);
		}

		/// <summary>
		/// Nested flow elements and artifacts are added after the base items.
		/// </summary>
		public override void GetMetaItems(ICollection<IMetaItem> metaItems) {
			base.GetMetaItems(metaItems);
			FlowElements.GetMetaItems(metaItems);
			Artifacts.GetMetaItems(metaItems);
		}

		#endregion

	}

	#endregion

}
