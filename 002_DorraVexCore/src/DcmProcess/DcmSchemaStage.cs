/*
 * Describes one stage of a DCM schema: display and permission settings, an optional parent stage,
 * a transition rule and a collection of DcmSchemaElement items. The element collection is created
 * lazily and kept on the same parent schema as the stage, and cloning deep-copies permissions and
 * elements. Metadata is read and written value by value under the constant names, with Elements as
 * a nested collection, and element resource groups are derived from the stage group. At runtime a
 * stage becomes a DcmStageUserTask through CreateProcessElement.
 */
namespace DorraVex.Core.DcmProcess
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using DorraVex.Common;
	using DorraVex.Core.Process;

	/// <summary>
	/// Represents stage in process.
	/// </summary>
	[MetaType("DB14E83F-315B-46A4-B8A2-88F0851DC5EC")]
	[DesignModeProperty(Name = "Elements",
		MixedCollectionItemTypesProvider = typeof(ProcessSchemaFlowElementTypesProvider))]
	[DesignModeProperty(Name = "ParentStageUId")]
	[DesignModeProperty(Name = "Color")]
	[DesignModeProperty(Name = "Permissions")]
	[DesignModeProperty(Name = "UsePermissions")]
	[DesignModeProperty(Name = "StageRecordId")]
	[DesignModeProperty(Name = "IsSuccessful")]
	[DesignModeProperty(Name = "TransitionType")]
	public class DcmSchemaStage : BaseProcessSchemaElement, IProcessElementInstanceFactory
	{
		#region Constants: Private

		private const string ColorPropertyName = "Color";
		private const string ElementsPropertyName = "Elements";
		private const string PermissionsPropertyName = "Permissions";
		private const string IsSuccessfulPropertyName = "IsSuccessful";
		private const string StageRecordIdPropertyName = "StageRecordId";
		private const string UsePermissionsPropertyName = "UsePermissions";
		private const string TransitionTypePropertyName = "TransitionType";
		private const string ParentStageUIdPropertyName = "ParentStageUId";

		#endregion

		#region Fields: Private

		/// <summary>
		/// Null until Elements is first read.
		/// </summary>
		private BaseProcessSchemaFactoryMetaItemCollection<DcmSchemaElement> _elements;

		#endregion

		#region Properties: Metadata

		/// <summary>
		/// Gets or sets the permission.
		/// </summary>
		[MetaTypeProperty("{B7ED391A-C71A-425D-BF71-4EE0DFD6DEF2}")]
		public DcmSchemaStagePermission Permissions { get; set; } = new DcmSchemaStagePermission();

		#endregion

		#region Constructors: Protected

		protected DcmSchemaStage(DcmSchemaStage source) : base(source) {
			Color = source.Color;
			ParentStageUId = source.ParentStageUId;
			StageRecordId = source.StageRecordId;
			IsSuccessful = source.IsSuccessful;
			TransitionType = source.TransitionType;
			UsePermissions = source.UsePermissions;
			// Permissions and elements are cloned rather than shared, so editing the copy leaves
			// the source untouched; IsDefault is not copied.
			Permissions = (DcmSchemaStagePermission)source.Permissions.Clone();
			CloneElements(source);
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the DcmSchemaStage class.
		/// </summary>
		public DcmSchemaStage() {
			// True matches the default that WriteMetaData uses, so a new stage writes no
			// IsSuccessful value.
			IsSuccessful = true;
		}

		#endregion

		#region Properties: Public

		/// <inheritdoc />
		public override IMetaSchema ParentMetaSchema {
			get {
				return base.ParentMetaSchema;
			}
			set {
				// Base is assigned first so that, if Elements is created here for the first time,
				// the new collection gets the new schema; every existing element is then repointed
				// as well.
				base.ParentMetaSchema = value;
				foreach (DcmSchemaElement element in Elements) {
					element.ParentMetaSchema = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the parent stage UID.
		/// </summary>
		[MetaTypeProperty("{4CB17F68-40C8-4198-AA2B-0AE752BE2FA1}")]
		public Guid ParentStageUId { get; set; }

		/// <summary>
		/// Gets or sets the color.
		/// </summary>
		[MetaTypeProperty("{2FD5ACA7-9B7C-4E08-B178-77A417FC00DF}")]
		public string Color { get; set; }

		/// <summary>
		/// Gets or sets usage of permissions.
		/// </summary>
		[MetaTypeProperty("{EA1C19CD-1525-4409-9748-3A11E69F86E9}")]
		public bool UsePermissions { get; set; }

		/// <summary>
		/// Gets or sets the stage record id.
		/// </summary>
		[MetaTypeProperty("{E75C4062-A69E-47A4-A7E5-E3085B5EF912}")]
		public Guid StageRecordId { get; set; }

		/// <summary>
		/// Gets or sets whether the stage was successful or not.
		/// </summary>
		[MetaTypeProperty("{EC46304D-CD42-42A7-9130-1E379BDF7CF3}")]
		public bool IsSuccessful { get; set; }

		/// <summary>
		/// Gets or sets type of transition for stage.
		/// </summary>
		[MetaTypeProperty("{D45B9E7E-9214-4F9C-A469-82A98C0A29EA}")]
		public TransitionType TransitionType { get; set; }

		/// <summary>
		/// Gets the stage elements.
		/// </summary>
		public BaseProcessSchemaFactoryMetaItemCollection<DcmSchemaElement> Elements {
			// Created on first access with the ParentMetaSchema of that moment; the cast requires
			// it to be a MetaSchema or null.
			get { return _elements ?? (_elements = new BaseProcessSchemaFactoryMetaItemCollection<DcmSchemaElement> {
					ParentMetaSchema = (MetaSchema)ParentMetaSchema
				});
			}
		}

		/// <summary>
		/// Gets whether the stage is the default one.
		/// </summary>
		public bool IsDefault { get; set; }

		/// <summary>
		/// Gets whether the stage is the alternative one.
		/// </summary>
		public bool IsAlternative {
			get {
				// A stage counts as alternative whenever it names a parent stage.
				return ParentStageUId.IsNotEmpty();
			}
		}

		#endregion

		#region Methods: Private

		private void CloneElements(DcmSchemaStage source) {
			// Existing elements are dropped first; each clone is attached to this stage's current
			// schema rather than the source's.
			Elements.Clear();
			foreach (DcmSchemaElement element in source.Elements) {
				var el = (DcmSchemaElement)element.Clone();
				el.ParentMetaSchema = ParentMetaSchema;
				Elements.Add(el);
			}
		}

		#endregion

		#region Methods: Protected

		/// <inheritdoc />
		protected override void ApplyMetaDataValue(DataReader reader) {
			// Base values are applied first; names not listed below are ignored at this level.
			base.ApplyMetaDataValue(reader);
			switch (reader.CurrentName) {
				case ParentStageUIdPropertyName:
					ParentStageUId = reader.GetGuidValue();
					break;
				case ColorPropertyName:
					Color = reader.GetStringValue();
					break;
				case PermissionsPropertyName:
					// The permission object reads the value at the current position itself,
					// replacing its list.
					Permissions.ReadMetaData(reader);
					break;
				case UsePermissionsPropertyName:
					UsePermissions = reader.GetBoolValue();
					break;
				case StageRecordIdPropertyName:
					StageRecordId = reader.GetGuidValue();
					break;
				case ElementsPropertyName:
					// Elements is a nested collection, so the reader enters it before reading and
					// leaves it afterwards.
					reader.ReadInto();
					Elements.ReadMetaData(reader);
					reader.ReadOut();
					break;
				case IsSuccessfulPropertyName:
					IsSuccessful = reader.GetBoolValue();
					break;
				case TransitionTypePropertyName:
					TransitionType = reader.GetEnumValue<TransitionType>();
					break;
			}
		}

		#endregion

		#region Methods: Protected

		protected internal override void InitializeLocalizableValues(IResourceStorage storage,
				string resourceManagerName, string resourceGroupName) {
			base.InitializeLocalizableValues(storage, resourceManagerName, resourceGroupName);
			// For group "Stages.S1" and an element named "Call", the element group is
			// "Stages.S1.Elements.Call".
			string elementsGroupName = resourceGroupName + ".Elements";
			Elements.ForEach(element => {
				element.InitializeLocalizableValues(storage, resourceManagerName, elementsGroupName + "." + element.Name);
			});
		}

		protected internal override void GetLocalizableValues(ICollection<LocalizableValue> values, bool includeInherited) {
			base.GetLocalizableValues(values, includeInherited);
			Elements.ForEach(item => {
				item.GetLocalizableValues(values, includeInherited);
			});
		}

		protected internal override void LoadLocalizableValues() {
			base.LoadLocalizableValues();
			Elements.ForEach(element => {
				element.LoadLocalizableValues();
			});
		}

		#endregion

		#region Methods: Protected Internal

		protected internal bool CanSkipAutoTransition() {
			// A stage with no elements may be skipped with any transition type other than
			// Standard.
			if (Elements.IsEmpty() && TransitionType != TransitionType.Standard) {
				return true;
			}
			// Otherwise it may be skipped only with AfterRequired and every element Optional:
			// AfterRequired with [Optional, Optional] gives true, with [Optional, Required] false,
			// and Standard with elements gives false.
			return TransitionType == TransitionType.AfterRequired && Elements
				.All(element => element.RequiredType == RequiredType.Optional);
		}

		#endregion

		#region Methods: Public

		public override FlowElement CreateFlowElement(FlowSchema flowSchema) {
			// The flow element carries the stage's UId and Name together with a fixed code
			// argument.
			return flowSchema.CreateFlowElement(UId, Name, "UT");
		}

		/// <inheritdoc />
		public override void GetMetaItems(ICollection<IMetaItem> metaItems) {
			base.GetMetaItems(metaItems);
			Elements.GetMetaItems(metaItems);
		}

		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			// Each value is skipped when it equals its given default, except Elements, which is
			// always written as a collection, even when empty.
			writer.WriteValue(ParentStageUIdPropertyName, ParentStageUId, Guid.Empty);
			writer.WriteValue(ColorPropertyName, Color, (string)null);
			writer.WriteValue(StageRecordIdPropertyName, StageRecordId, Guid.Empty);
			writer.WriteStartCollection(ElementsPropertyName);
			Elements.WriteMetaData(writer);
			writer.WriteFinishCollection();
			writer.WriteValue(IsSuccessfulPropertyName, IsSuccessful, true);
			writer.WriteValue(TransitionTypePropertyName,
				(int)TransitionType, (int)DorraVex.Core.DcmProcess.TransitionType.Standard);
			writer.WriteValue(UsePermissionsPropertyName, UsePermissions,
				false);
			// Permissions writes its value at this same level under the Permissions key, which
			// ApplyMetaDataValue routes back to it.
			Permissions.WriteMetaData(writer);
		}

		public override object Clone() {
			return new DcmSchemaStage(this);
		}

		public ProcessFlowElement CreateProcessElement(UserConnection userConnection) {
			var userTask = new DcmStageUserTask(userConnection);
			// A default stage's task is neither logged nor serialized to the database; a new task
			// is created on every call.
			if (IsDefault) {
				userTask.IsLogging = false;
				userTask.SerializeToDB = false;
			}
			return userTask;
		}

		#endregion
	}
}
