/*
 * Defines the shared base for process schema elements. It holds the element's diagram position,
 * its container, its manager item, its owner schema and its incoming and outgoing association
 * lists. The element data can be saved and loaded in two forms. Metadata is read key by key
 * through ApplyMetaDataValue and written through WriteMetaData under short keys. UI data is read
 * through ReadUIData, which hands each entry to ApplyUIDataValue, and written through WriteUIData
 * or WriteUIPropertyData under readable names. IsInherited and ParentSchema are computed on first
 * read and then cached. Setting CreatedInOwnerSchemaUId to a different value clears the
 * ParentSchema cache, so the next read resolves it again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using DorraVex.Common;

namespace DorraVex.Core.Process
{

	#region Class: ProcessSchemaBaseElement
	[DesignModeGroup(Name = "General", Position = 1)]
	[DesignModeGroup(Name = "Appearance", Position = 2)]
	[DesignModeProperty(Name = "CreatedInSchemaUId", UsageType = DesignModeUsageType.NotVisible)]
	[DesignModeProperty(Name = "ModifiedInSchemaUId", UsageType = DesignModeUsageType.NotVisible)]
	[DesignModeProperty(Name = "CreatedInPackageId", UsageType = DesignModeUsageType.NotVisible)]
	[DesignModeProperty(Name = "Position", UsageType = DesignModeUsageType.NotVisible, MetaPropertyName = "BL3")]
	[DesignModeProperty(Name = "ContainerItemIndex", UsageType = DesignModeUsageType.None, MetaPropertyName = "BL5")]
	[DesignModeProperty(Name = "DragGroupName", UsageType = DesignModeUsageType.None, MetaPropertyName = "BL6")]
	[DesignModeProperty(Name = "ManagerItemUId", UsageType = DesignModeUsageType.NotVisible, MetaPropertyName = "BL7")]
	[DesignModeProperty(Name = "CreatedInOwnerSchemaUId", UsageType = DesignModeUsageType.NotVisible, MetaPropertyName = "BL8")]
	[DesignModeProperty(Name = "OwnerSchemaManagerName", UsageType = DesignModeUsageType.NotVisible, MetaPropertyName = "BL9")]
	public abstract class ProcessSchemaBaseElement : BaseProcessSchemaElement, IManagerItemInstance, IUIDataSerializable, IDesignItem
	{
		#region Constants: Meta

		/// <summary>
		/// Metadata keys for this class's own values. ApplyMetaDataValue and WriteMetaData both use
		/// them, so changing one breaks reading of metadata that was saved earlier.
		/// </summary>
		private const string PositionMetaIndex = "BL3";
		private const string ContainerItemIndexMetaIndex = "BL5";
		private const string DragGroupNameMetaIndex = "BL6";
		private const string ManagerItemUIdMetaIndex = "BL7";
		private const string CreatedInOwnerSchemaUIdMetaIndex = "BL8";
		private const string OwnerSchemaManagerNameMetaIndex = "BL9";

		#endregion
		#region Constants: StatisticInfo

		/// <summary>
		/// Bounds, in pixels, of the statistic shape drawn in WriteStatisticInfoUIData; the
		/// computed size always falls between them.
		/// </summary>
		private const int StatisticInfoShapeMinSize = 20;
		private const int StatisticInfoShapeMaxSize = 60;

		#endregion

		/// <summary>
		/// Tells whether _isInherited holds a computed result, because false is also a valid
		/// result.
		/// </summary>
		private bool _isIsInheritedInitialized;
		private bool _isInherited;
		private IManagerItem _managerItem;
		private Guid _createdInOwnerSchemaUId;
		/// <summary>
		/// Tells whether _parentSchema has been resolved, since a resolved parent schema may be
		/// null.
		/// </summary>
		private bool _isParentSchemaInitialized;
		private IMetaSchema _parentSchema;
		private ProcessSchemaAssociationCollection _incomingAssociations;
		private ProcessSchemaAssociationCollection _outgoingAssociations;

		#region Constructors: Protected

		protected ProcessSchemaBaseElement()
		{
		}

		/// <summary>
		/// Copies the deserialization flag from the owning schema so the element is marked the same
		/// way as the schema that builds it.
		/// </summary>
		protected ProcessSchemaBaseElement(ProcessSchema processSchema)
		{
			ProcessSchema = processSchema;
			IsDeserializedFromMetaData = processSchema.IsDeserializedFromMetaData;
		}

		protected ProcessSchemaBaseElement(BaseProcessSchema baseProcessSchema)
		{
			ParentMetaSchema = baseProcessSchema;
			IsDeserializedFromMetaData = baseProcessSchema.IsDeserializedFromMetaData;
		}

		/// <summary>
		/// Copy constructor. The association collections are duplicated into new collection objects
		/// rather than shared with the source.
		/// </summary>
		protected ProcessSchemaBaseElement(ProcessSchemaBaseElement source)
			: base(source)
		{
			Position = source.Position;
			CreatedInOwnerSchemaUId = source.CreatedInOwnerSchemaUId;
			OwnerSchemaManagerName = source.OwnerSchemaManagerName;
			ContainerItemIndex = source.ContainerItemIndex;
			DragGroupName = source.DragGroupName;
			ManagerItemUId = source.ManagerItemUId;
			ProcessSchema = source.ProcessSchema;
			if (source._incomingAssociations != null) {
				_incomingAssociations = new ProcessSchemaAssociationCollection(source.IncomingAssociations);
			}
			if (source.OutgoingAssociations != null) {
				_outgoingAssociations = new ProcessSchemaAssociationCollection(source.OutgoingAssociations);
			}
		}

		#endregion

		#region Properties: Internal

		/// <summary>
		/// Uses ProcessSchema when it is set and falls back to ParentMetaSchema; the result is null
		/// if the chosen schema is not a BaseProcessSchema.
		/// </summary>
		internal BaseProcessSchema BaseProcessSchema => ((IMetaSchema)ProcessSchema ?? ParentMetaSchema) as BaseProcessSchema;

		#endregion

		#region Properties: Public

		/// <summary>
		/// Определяет, является ли наследуемым готовый элемент процесса.
		/// </summary>
		public bool IsInherited {
			get {
				// The result is cached only once ParentMetaSchema exists. While it is null, the
				// getter returns false and leaves the cache empty, so a parent assigned later is
				// still taken into account.
				if (_isIsInheritedInitialized) {
					return _isInherited;
				}
				if (ParentMetaSchema == null) {
					return false;
				}
				// An element counts as inherited when the schema recorded as its creator is not
				// the current parent schema.
				_isInherited = !CreatedInSchemaUId.Equals(ParentMetaSchema.UId);
				_isIsInheritedInitialized = true;
				return _isInherited;
			}
		}

		[MetaTypeProperty("{3C00990A-524D-49d8-A413-D31903FC5016}")]
		public virtual Point Position {
			get;
			set;
		}

		/// <summary>
		/// Идентификатор, используемый джиньерейтором схемы процесса
		/// </summary>
		public string ID {
			get;
			set;
		}

		/// <summary>
		/// Обозначает является ли элемент переопределенным. Используется в генераторе слоя схемы процесса.
		/// </summary>
		public bool IsOverride {
			get;
			set;
		}

		[MetaTypeProperty("{2A22A4DB-7305-4eef-AC59-8DEE481EB7BF}")]
		public int ContainerItemIndex {
			get;
			set;
		}

		[MetaTypeProperty("{D1135B52-40C8-40d8-8D3B-E9FED796C302}")]
		public string DragGroupName {
			get;
			set;
		}

		[Obsolete("Property is deprecated and will be removed in upcoming builds. Use BaseProcessSchema instead")]
		public virtual ProcessSchema ProcessSchema {
			get;
			set;
		}

		[MetaTypeProperty("{F430F20E-C38B-4937-A7D4-7DD8E37C0799}")]
		public Guid ManagerItemUId {
			get;
			set;
		}

		public IManagerItem ManagerItem {
			get {
				return _managerItem;
			}
			// Setting an item also copies its UId into ManagerItemUId. Setting null leaves the
			// previously stored UId unchanged.
			set {
				_managerItem = value;
				if (_managerItem != null) {
					ManagerItemUId = _managerItem.UId;
				}
			}
		}

		/// <summary>
		/// Manager of the element's manager item.
		/// </summary>
		IManager IManagerItemInstance.Manager => ManagerItem?.Manager;

		[MetaTypeProperty("{88B53822-DF6F-43CA-B060-A5E5858C56B1}")]
		public Guid CreatedInOwnerSchemaUId {
			get {
				return _createdInOwnerSchemaUId;
			}
			set {
				// Assigning the same value keeps the cached ParentSchema. A different value drops
				// the cache so that ParentSchema is looked up again for the new UId.
				if (Equals(_createdInOwnerSchemaUId, value)) {
					return;
				}
				_createdInOwnerSchemaUId = value;
				_parentSchema = null;
				_isParentSchemaInitialized = false;
			}
		}

		[MetaTypeProperty("{37A4F799-3EFA-40B7-BF96-6403D2076FDF}")]
		public string OwnerSchemaManagerName {
			get;
			set;
		}

		public IMetaSchema ParentSchema {
			get {
				// Resolves the parent only once. An empty OwnerSchemaManagerName caches null
				// without any lookup; otherwise the lookup needs ProcessSchema and its manager
				// chain to be available.
				if (!_isParentSchemaInitialized) {
					if (string.IsNullOrEmpty(OwnerSchemaManagerName)) {
						_isParentSchemaInitialized = true;
						return _parentSchema = null;
					}
					var schemaManager = ProcessSchema.ProcessSchemaManager.SchemaManagerProvider.GetManager(OwnerSchemaManagerName);
					var parentSchema = (Schema)schemaManager.FindInstanceByUId(CreatedInOwnerSchemaUId);
					// A ProcessSchema owner is used directly, while a ProcessBasedSchema owner
					// contributes its EventsProcessSchema. Any other result leaves the cache null.
					if (parentSchema is ProcessSchema) {
						_parentSchema = parentSchema;
					}
					if (parentSchema is ProcessBasedSchema processBasedSchema) {
						_parentSchema = processBasedSchema.EventsProcessSchema;
					}
					_isParentSchemaInitialized = true;
				}
				return _parentSchema;
			}
			set {
				// Writes the backing field directly instead of going through the
				// CreatedInOwnerSchemaUId setter, so the schema just assigned is not discarded
				// again.
				_createdInOwnerSchemaUId = value == null ? Guid.Empty : value.UId;
				_parentSchema = value;
				_isParentSchemaInitialized = true;
			}
		}

		/// <summary>
		/// Created on first access and bound to the ProcessSchema that is current at that moment.
		/// </summary>
		public ProcessSchemaAssociationCollection IncomingAssociations =>
			_incomingAssociations ?? (_incomingAssociations = new ProcessSchemaAssociationCollection {
				ParentMetaSchema = ProcessSchema
			});

		public ProcessSchemaAssociationCollection OutgoingAssociations =>
			_outgoingAssociations ?? (_outgoingAssociations = new ProcessSchemaAssociationCollection {
				ParentMetaSchema = ProcessSchema
			});

		public ProcessSchemaElementStatisticInfo StatisticInfo {
			get;
			set;
		}

		public bool IsDesignMode {
			get;
			set;
		}

		#endregion

		#region Methods: Protected

		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			// The base class reads its own keys first; any key not handled here is ignored.
			switch (reader.CurrentName) {
				case PositionMetaIndex:
					Position = reader.GetValue<Point>();
					break;
				// This key fills ContainerUId.
				case "BL4":
					ContainerUId = reader.GetGuidValue();
					break;
				case ContainerItemIndexMetaIndex:
					ContainerItemIndex = reader.GetIntValue();
					break;
				case DragGroupNameMetaIndex:
					DragGroupName = reader.GetStringValue();
					break;
				case ManagerItemUIdMetaIndex:
					ManagerItemUId = reader.GetGuidValue();
					break;
				case CreatedInOwnerSchemaUIdMetaIndex:
					CreatedInOwnerSchemaUId = reader.GetGuidValue();
					break;
				case OwnerSchemaManagerNameMetaIndex:
					OwnerSchemaManagerName = reader.GetStringValue();
					break;
			}
		}

		protected virtual void ApplyUIDataValue(DataReader reader) {
			switch (reader.CurrentName) {
				case "Id":
					UId = reader.GetGuidValue();
					break;
				case "Name":
					Name = reader.GetStringValue();
					break;
				case "Caption":
					// Caption arrives as a nested object of culture name and text pairs. Each pair
					// is set on the existing Caption, so cultures that are not in the data keep
					// their values. An empty name marks the end, and ReadOut then leaves the
					// nested object.
					if (Caption == null) {
						Caption = new LocalizableString();
					}
					reader.ReadInto();
					while (reader.CurrentName != string.Empty) {
						var cultureInfo = System.Globalization.CultureInfo.GetCultureInfo(reader.CurrentName);
						var value = reader.CurrentValue.ToString();
						Caption.SetCultureValue(cultureInfo, value);
						reader.Read();
					}
					reader.ReadOut();
					break;
				case "Position":
					Position = reader.GetValue<Point>();
					break;
				case "ContainerUId":
					ContainerUId = reader.GetGuidValue();
					break;
			}
		}

		protected virtual string GetContainerType() {
			// Returns an empty string when there is no container or when the container matches
			// none of the checked types. The checks run in order and the first match decides.
			if (ContainerUId.IsEmpty()) {
				return string.Empty;
			}
			var container = ProcessSchema.GetBaseElementByUId(ContainerUId);
			if (container is ProcessSchemaLaneSet) {
				return ProcessSchemaContainerType.Pool.ToString();
			}
			if (container is ProcessSchemaSubProcess) {
				return ProcessSchemaContainerType.SubProcess.ToString();
			}
			if (container is ProcessSchemaLane) {
				return ProcessSchemaContainerType.Lane.ToString();
			}
			if (container is ProcessSchemaGroup) {
				return ProcessSchemaContainerType.Group.ToString();
			}
			if (container is ProcessSchemaFlowElement) {
				return ProcessSchemaContainerType.FlowNode.ToString();
			}
			return string.Empty;
		}

		protected virtual void WriteStatisticInfoUIData(DataWriter writer) {
			// Nothing is written for elements that have never executed, which also keeps the
			// logarithm below defined.
			if (StatisticInfo.ExecuteCount < 1) {
				return;
			}
			writer.WriteStartObject("StatisticInfo");
			writer.WriteValue("Caption", StatisticInfo.ExecuteCount.ToString(System.Globalization.CultureInfo.InvariantCulture), "0");
			// The scale grows with the logarithm of the count and approaches, but never reaches,
			// 1. Example: 1 run gives ln 1 = 0 and a scale of 0, so size 20 and no brightness
			// change. About 22026 runs give ln = 10, 1 − 1/(1 + 1) = 0.5, size 20 + 40 × 0.5 = 40,
			// and a BrightnessDown argument of 127.
			var logValue = 1 - (1 / ((Math.Log(StatisticInfo.ExecuteCount, Math.E) / 10) + 1));
			var shapeSize = (int)(StatisticInfoShapeMinSize + ((StatisticInfoShapeMaxSize - StatisticInfoShapeMinSize) * logValue));
			writer.WriteValue("Size", typeof(Size), new Size(shapeSize, shapeSize), Size.Empty);
			var fillColor = Color.FromArgb(210, 210, 210).BrightnessDown((byte)(255 * logValue));
			writer.WriteValue("FillColor", typeof(Color), fillColor, Color.Empty);
			writer.WriteFinishObject();
		}

		#endregion
		#region Methods: Internal

		internal virtual void InitializeProperties() {
		}

		internal virtual ProcessFlowElement CreateProcessFlowElement(UserConnection userConnection) {
			return null;
		}

		#endregion

		#region Methods: Public
		/// <summary>
		/// Writes the names as Item0, Item1 and so on in argument order; an empty argument list
		/// produces an empty object.
		/// </summary>
		public static void WriteAllowedDropGroupNamesUIData(DataWriter writer, params string[] allowedDropGroupNames) {
			writer.WriteStartObject("AllowedDropGroupNames");
			int index = 0;
			foreach (var dropGroupName in allowedDropGroupNames) {
				writer.WriteValue("Item" + index, dropGroupName, string.Empty);
				index++;
			}
			writer.WriteFinishObject();
		}
		public static void WriteUnallowedDropGroupNamesUIData(DataWriter writer, params string[] unallowedDropGroupNames) {
			writer.WriteStartObject("UnallowedDropGroupNames");
			int index = 0;
			foreach (var dropGroupName in unallowedDropGroupNames) {
				writer.WriteValue("Item" + index, dropGroupName, string.Empty);
				index++;
			}
			writer.WriteFinishObject();
		}
		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			writer.WriteValue(PositionMetaIndex, typeof(Point), Position, Point.Empty);
			writer.WriteValue(ContainerItemIndexMetaIndex, ContainerItemIndex, 0);
			writer.WriteValue(DragGroupNameMetaIndex, DragGroupName, (string)null);
			writer.WriteValue(ManagerItemUIdMetaIndex, ManagerItemUId, Guid.Empty);
			writer.WriteValue(CreatedInOwnerSchemaUIdMetaIndex, CreatedInOwnerSchemaUId, Guid.Empty);
			writer.WriteValue(OwnerSchemaManagerNameMetaIndex, OwnerSchemaManagerName, (string)null);
		}

		public override FlowElement CreateFlowElement(FlowSchema flowSchema) {
			flowSchema.CheckArgumentNull("flowSchema");
			return flowSchema.CreateFlowElement(UId, Name, BpmnElementName);
		}

		/// <summary>
		/// The base version ignores the property values and delegates to the parameterless
		/// overload.
		/// </summary>
		public virtual void AddToProcessSchema(Dictionary<string, object> propertyValues) {
			AddToProcessSchema();
		}
		public abstract void AddToProcessSchema();
		public virtual void WriteUIData(DataWriter writer) {
			writer.WriteValue("ManagerElementUId", ManagerItemUId, Guid.Empty);
			writer.WriteValue("Id", UId, Guid.Empty);
			if (Caption != null && Caption.Value != null) {
				writer.WriteValue("Caption", Caption, new LocalizableString(string.Empty));
			}
			writer.WriteValue("DragGroupName", DragGroupName, string.Empty);
			writer.WriteValue("Position", typeof(Point), Position, Point.Empty);
			// Container entries are written only when a container is set, so GetContainerType is
			// not called for free-standing elements.
			if (!ContainerUId.IsEmpty()) {
				writer.WriteValue("ContainerUId", ContainerUId, Guid.Empty);
				writer.WriteValue("ContainerType", GetContainerType(), ProcessSchemaContainerType.Group.ToString());
			}
			// Reading IsInherited here may compute and cache it.
			writer.WriteValue("IsInherited", IsInherited, false);
			if (StatisticInfo != null) {
				WriteStatisticInfoUIData(writer);
			}
		}

		/// <summary>
		/// Writes a single named property. Container properties are skipped for elements without a
		/// container, and names not listed write nothing.
		/// </summary>
		public virtual void WriteUIPropertyData(DataWriter writer, string propertyName) {
			var hasVisualithyElement = !ContainerUId.IsEmpty();
			switch (propertyName) {
				case "Id":
					writer.WriteValue("Id", UId, Guid.Empty);
					break;
				case "Position":
					writer.WriteValue("Position", typeof(Point), Position, Point.Empty);
					break;
				case "Caption":
					if (Caption != null && Caption.Value != null) {
						writer.WriteValue("Caption", Caption, new LocalizableString(string.Empty));
					}
					break;
				case "ContainerUId":
					if (!hasVisualithyElement) {
						break;
					}
					writer.WriteValue("ContainerUId", ContainerUId, Guid.Empty);
					break;
				case "ContainerType":
					if (!hasVisualithyElement) {
						break;
					}
					writer.WriteValue("ContainerType", GetContainerType(), ProcessSchemaContainerType.Group.ToString());
					break;
			}
		}

		/// <summary>
		/// Reads entries until the current name is empty, passing each one to ApplyUIDataValue.
		/// That makes ApplyUIDataValue the override point for new UI keys.
		/// </summary>
		public virtual void ReadUIData(DataReader reader) {
			while (!string.IsNullOrEmpty(reader.CurrentName)) {
				ApplyUIDataValue(reader);
				reader.Read();
			}
		}

		#endregion
	}
	#endregion
}
