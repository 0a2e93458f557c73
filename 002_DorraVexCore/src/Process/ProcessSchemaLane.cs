using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using DorraVex.Common;

namespace DorraVex.Core.Process
{
	#region Class: ProcessSchemaLane

	/// <summary>
	/// Represents a process schema lane meta structure.
	/// </summary>
	[MetaType("{BF7FEE1F-4DBA-4666-BFE7-E4C5D325614A}")]
	[DesignModeClass(DefNamePrefix = "Lane")]
	[DesignModeProperty(Name = "FlowElementRefs", UsageType = DesignModeUsageType.None, MetaPropertyName = "CD1")]
	[DesignModeProperty(Name = "Artifacts", UsageType = DesignModeUsageType.None, MetaPropertyName = "CD2")]
	[DesignModeProperty(Name = "ChildLaneSetUId", UsageType = DesignModeUsageType.None, MetaPropertyName = "CD3")]
	[DesignModeProperty(Name = "LaneSetUId", UsageType = DesignModeUsageType.None, MetaPropertyName = "CD4")]
	[DesignModeProperty(Name = "IsExpanded", UsageType = DesignModeUsageType.None, MetaPropertyName = "CD5")]
	[DesignModeProperty(Name = "Size", UsageType = DesignModeUsageType.None, MetaPropertyName = "CD6")]
	[DesignModeProperty(Name = "UserContexts", UsageType = DesignModeUsageType.None, MetaPropertyName = "CD7")]
	[DesignModeProperty(Name = "IsUsedParentUserContexts", UsageType = DesignModeUsageType.None,
		MetaPropertyName = "CD8")]
	public class ProcessSchemaLane : ProcessSchemaBaseElement
	{
		#region Fields: Private

		/// <summary>
		/// These short codes are the stored metadata keys and must equal the MetaPropertyName
		/// values in the class attributes. Changing one breaks reading lanes saved under the old
		/// key.
		/// </summary>
		private const string FlowElementRefsPropertyName = "CD1";
		private const string ArtifactsPropertyName = "CD2";
		private const string ChildLaneSetUIdPropertyName = "CD3";
		private const string LaneSetUIdPropertyName = "CD4";
		private const string IsExpandedPropertyName = "CD5";
		private const string SizePropertyName = "CD6";
		private const string UserContextsPropertyName = "CD7";
		private const string IsUsedParentUserContextsPropertyName = "CD8";

		private ProcessSchemaFactoryMetaItemCollection<ProcessSchemaFlowElement> _flowElementRefs;
		private ProcessSchemaFactoryMetaItemCollection<ProcessSchemaArtifact> _artifacts;
		/// <summary>
		/// These flags separate "not resolved yet" from "resolved to null". An id that resolves to
		/// nothing is then not looked up again on every access.
		/// </summary>
		private bool _isChildLaneSetInitialized;
		private ProcessSchemaLaneSet _childLaneSet;
		private Guid _childLaneSetUId;
		private bool _isLaneSetInitialized;
		private ProcessSchemaLaneSet _laneSet;
		private Guid _laneSetUId;
		/// <summary>
		/// Starts as true to match DefValue = true and the default passed when IsExpanded is
		/// written.
		/// </summary>
		private bool _isExpanded = true;
		private UserContextCollection _userContexts;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessSchemaLane"/> class.
		/// </summary>
		public ProcessSchemaLane() {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessSchemaLane"/> class.
		/// </summary>
		/// <param name="processSchema">The <see cref="ProcessSchemaLane.ProcessSchema"/>Process schema root meta structure.</param>
		public ProcessSchemaLane(ProcessSchema processSchema) : base(processSchema) {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessSchemaLane"/> class using another <see cref="ProcessSchemaLane"/>
		/// instance.
		/// </summary>
		/// <param name="source">The source object providing properties initialization.</param>
		public ProcessSchemaLane(ProcessSchemaLane source) : base(source) {
			IsExpanded = source.IsExpanded;
			Size = source.Size;
			// Only the ids are copied, not the lane set objects. The copy resolves ChildLaneSet
			// and LaneSet on first access through its own ProcessSchema.
			ChildLaneSetUId = source.ChildLaneSetUId;
			LaneSetUId = source.LaneSetUId;
			IsUsedParentUserContexts = source.IsUsedParentUserContexts;
			// Each user context is recreated, so the copy does not hold the source's context
			// instances.
			foreach (ProcessSchemaUserContext userContext in source.UserContexts) {
				UserContexts.Add(new ProcessSchemaUserContext(userContext));
			}
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Overrides <see cref="ProcessSchemaBaseElement.ContainerUId"/>.
		/// </summary>
		public override Guid ContainerUId {
			// ContainerUId is another view of LaneSetUId. Both read and write the same id.
			get {
				return LaneSetUId;
			}
			set {
				if (Equals(value, LaneSetUId)) {
					return;
				}
				// With no current lane set there is no membership to move, so only the id is
				// recorded. This is the path taken when the id is first assigned.
				if (Guid.Empty.Equals(LaneSetUId)) {
					LaneSetUId = value;
					return;
				}
				// Clearing the container only resets the id. The Lanes collection of the previous
				// lane set is left as it is.
				if (Guid.Empty.Equals(value)) {
					LaneSetUId = value;
					return;
				}
				// Order matters here. The lane is removed while LaneSet still resolves to the old
				// set, because assigning LaneSetUId next drops the cached LaneSet.
				// AddToProcessSchema then looks up the new set by ContainerUId.
				LaneSet.Lanes.Remove(this);
				LaneSetUId = value;
				AddToProcessSchema();
			}
		}

		/// <summary>
		/// Gets an array of references to flow elements, which are located in the current lane and pool.
		/// </summary>
		public ProcessSchemaFactoryMetaItemCollection<ProcessSchemaFlowElement> FlowElementRefs {
			// Created on first access, so callers never see null.
			get { return _flowElementRefs ?? (_flowElementRefs = new ProcessSchemaFactoryMetaItemCollection<ProcessSchemaFlowElement>()); }
		}

		/// <summary>
		/// Gets an array of artifacts that located in the current lane.
		/// </summary>
		public ProcessSchemaFactoryMetaItemCollection<ProcessSchemaArtifact> Artifacts {
			get { return _artifacts ?? (_artifacts = new ProcessSchemaFactoryMetaItemCollection<ProcessSchemaArtifact>()); }
		}

		/// <summary>
		/// Gets or sets the child <see cref="ProcessSchemaLaneSet"/> instance.
		/// </summary>
		public ProcessSchemaLaneSet ChildLaneSet {
			get {
				if (_isChildLaneSetInitialized) {
					return _childLaneSet;
				}
				// An empty id gives null without a lookup. An element that exists but is not a
				// ProcessSchemaLaneSet also gives null through the as cast. A non-empty id
				// requires ProcessSchema to be set.
				_childLaneSet = Guid.Empty.Equals(_childLaneSetUId) ? null : ProcessSchema.GetBaseElementByUId(_childLaneSetUId) as ProcessSchemaLaneSet;
				_isChildLaneSetInitialized = true;
				return _childLaneSet;
			}
			set {
				// The setter returns early only after a resolve has happened. Assigning the same
				// object before any read still marks the reference as resolved.
				if (_isChildLaneSetInitialized && ReferenceEquals(_childLaneSet, value)) {
					return;
				}
				_childLaneSet = value;
				// The id is derived from the assigned object, so ChildLaneSetUId always agrees
				// with a set ChildLaneSet.
				_childLaneSetUId = _childLaneSet == null ? Guid.Empty : _childLaneSet.UId;
				_isChildLaneSetInitialized = true;
			}
		}

		/// <summary>
		/// Gets or sets the child <see cref="ProcessSchemaLaneSet"/> unique identifier.
		/// </summary>
		public Guid ChildLaneSetUId {
			get {
				return _childLaneSetUId;
			}
			set {
				if (Equals(_childLaneSetUId, value)) {
					return;
				}
				_childLaneSetUId = value;
				// Changing the id discards the cached object. The next read of ChildLaneSet
				// resolves the new id.
				_isChildLaneSetInitialized = false;
				_childLaneSet = null;
			}
		}

		/// <summary>
		/// Gets or sets the parent lane set.
		/// </summary>
		public ProcessSchemaLaneSet LaneSet {
			get {
				if (_isLaneSetInitialized) {
					return _laneSet;
				}
				// Resolved the same way as ChildLaneSet: an empty id or a non lane set element
				// yields null.
				_laneSet = Guid.Empty.Equals(_laneSetUId) ? null : ProcessSchema.GetBaseElementByUId(_laneSetUId) as ProcessSchemaLaneSet;
				_isLaneSetInitialized = true;
				return _laneSet;
			}
			set {
				if (_isLaneSetInitialized && ReferenceEquals(_laneSet, value)) {
					return;
				}
				_laneSet = value;
				// Assigning LaneSet keeps LaneSetUId, and so ContainerUId, in step with the
				// object.
				_laneSetUId = _laneSet == null ? Guid.Empty : _laneSet.UId;
				_isLaneSetInitialized = true;
			}
		}

		/// <summary>
		/// Gets or sets the parent lane set unique identifier.
		/// </summary>
		public Guid LaneSetUId {
			get {
				return _laneSetUId;
			}
			set {
				if (Equals(_laneSetUId, value)) {
					return;
				}
				_laneSetUId = value;
				// Dropping the cache here is what lets ContainerUId remove the lane from the old
				// set before the id changes.
				_isLaneSetInitialized = false;
				_laneSet = null;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether parent lane is expanded.
		/// </summary>
		[MetaTypeProperty("{AF561A52-5F0D-42BA-BE46-E444AA5C0169}", DefValue = true)]
		public bool IsExpanded {
			get {
				return _isExpanded;
			}
			set {
				_isExpanded = value;
			}
		}

		/// <summary>
		/// Gets or sets the lane dimensions.
		/// </summary>
		[MetaTypeProperty("{04BDA286-B2F1-4473-BD9B-448145D985F0}")]
		public Size Size { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether parent element user contexts are used.
		/// </summary>
		public bool IsUsedParentUserContexts { get; set; }

		/// <summary>
		/// Gets a collection of user contexts.
		/// </summary>
		public UserContextCollection UserContexts {
			// ParentMetaSchema is taken from ProcessSchema at first access only. Touching
			// UserContexts before ProcessSchema is set leaves the collection with that earlier
			// value.
			get { return _userContexts ?? (_userContexts = new UserContextCollection { ParentMetaSchema = ProcessSchema }); }
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Sets meta data values in <see cref="ProcessSchemaLane.ApplyMetaDataValue"/>.
		/// </summary>
		/// <param name="reader">Design mode meta data reader.</param>
		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			switch (reader.CurrentName) {
				case FlowElementRefsPropertyName:
					// Nested collections are entered with ReadInto and left with ReadOut. The two
					// calls must stay paired, or the reader stays positioned inside the collection
					// for the following keys.
					reader.ReadInto();
					FlowElementRefs.ReadMetaData(reader);
					reader.ReadOut();
					break;
				case ArtifactsPropertyName:
					reader.ReadInto();
					Artifacts.ReadMetaData(reader);
					reader.ReadOut();
					break;
				case ChildLaneSetUIdPropertyName:
					// Only the id is stored. The lane set is looked up on first access, so it need
					// not be loaded yet when this key is read.
					ChildLaneSetUId = reader.GetGuidValue();
					break;
				case LaneSetUIdPropertyName:
					LaneSetUId = reader.GetGuidValue();
					break;
				case IsExpandedPropertyName:
					IsExpanded = reader.GetBoolValue();
					break;
				case SizePropertyName:
					Size = reader.GetValue<Size>();
					break;
				case UserContextsPropertyName:
					reader.ReadInto();
					UserContexts.ReadMetaData(reader);
					reader.ReadOut();
					break;
				case IsUsedParentUserContextsPropertyName:
					IsUsedParentUserContexts = reader.GetBoolValue();
					break;
			}
		}

		/// <summary>
		/// Sets UI data values in <see cref="ProcessSchemaLane.ApplyUIDataValue"/>.
		/// </summary>
		/// <param name="reader">Design mode UI data reader.</param>
		protected override void ApplyUIDataValue(DataReader reader) {
			// UI data uses plain property names, not the CD keys used for metadata.
			base.ApplyUIDataValue(reader);
			switch (reader.CurrentName) {
				case "IsExpanded":
					IsExpanded = reader.GetBoolValue();
					break;
				case "Size":
					Size = reader.GetValue<Size>();
					break;
				case "ContainerItemIndex":
					ContainerItemIndex = reader.GetIntValue();
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Overrides <see cref="IMetaItem.InitializeLocalizableValues"/>.
		/// </summary>
		protected internal override void InitializeLocalizableValues(IResourceStorage storage, string resourceManagerName, string resourceGroupName) {
			base.InitializeLocalizableValues(storage, resourceManagerName, resourceGroupName);
			// User contexts get the lane's own resource group, with no extra nesting level.
			foreach (ProcessSchemaUserContext item in UserContexts) {
				item.InitializeLocalizableValues(storage, resourceManagerName, resourceGroupName);
			}
		}

		/// <summary>
		/// Overrides <see cref="IMetaItem.GetLocalizableValues"/>.
		/// </summary>
		protected internal override void GetLocalizableValues(ICollection<LocalizableValue> values, bool includeInherited) {
			base.GetLocalizableValues(values, includeInherited);
			foreach (ProcessSchemaUserContext item in UserContexts) {
				item.GetLocalizableValues(values);
			}
		}

		/// <summary>
		/// Overrides <see cref="IMetaItem.LoadLocalizableValues"/>.
		/// </summary>
		protected internal override void LoadLocalizableValues() {
			base.LoadLocalizableValues();
			foreach (ProcessSchemaUserContext item in UserContexts) {
				item.LoadLocalizableValues();
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Binds object to a <see cref="ProcessSchemaLane.ProcessSchema"/> root.
		/// </summary>
		public override void AddToProcessSchema() {
			// Searches only ProcessSchema.LaneSets for ContainerUId and adds the lane there.
			// Lanes.InsertItem then sets LaneSet to that set.
			ProcessSchema.LaneSets.GetByUId(ContainerUId).Lanes.Add(this);
		}

		/// <summary>
		/// Writes meta data in <see cref="ProcessSchemaLane.WriteMetaData"/>.
		/// </summary>
		/// <param name="writer">Design mode meta data writer.</param>
		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			// Each collection is framed by a start/finish pair that ApplyMetaDataValue reads back
			// with ReadInto/ReadOut. Keep the framing and key in step with the reader.
			writer.WriteStartCollection(FlowElementRefsPropertyName);
			FlowElementRefs.WriteMetaData(writer);
			writer.WriteFinishCollection();
			writer.WriteStartCollection(ArtifactsPropertyName);
			Artifacts.WriteMetaData(writer);
			writer.WriteFinishCollection();
			// Each default equals the field's initial value (Guid.Empty, true, Size.Empty, false),
			// so reading back data without a key leaves the property unchanged.
			writer.WriteValue(ChildLaneSetUIdPropertyName, ChildLaneSetUId, Guid.Empty);
			writer.WriteValue(LaneSetUIdPropertyName, LaneSetUId, Guid.Empty);
			writer.WriteValue(IsExpandedPropertyName, IsExpanded, true);
			writer.WriteValue(SizePropertyName, typeof(Size), Size, Size.Empty);
			writer.WriteValue(IsUsedParentUserContextsPropertyName, IsUsedParentUserContexts, false);
			writer.WriteStartCollection(UserContextsPropertyName);
			UserContexts.WriteMetaData(writer);
			writer.WriteFinishCollection();
		}

		/// <summary>
		/// Writes UI data in <see cref="ProcessSchemaLane.WriteUIData"/>.
		/// </summary>
		/// <param name="writer">Design mode UI data writer.</param>
		public override void WriteUIData(DataWriter writer) {
			base.WriteUIData(writer);
			writer.WriteValue("IsExpanded", IsExpanded, true);
			writer.WriteValue("ContainerItemIndex", ContainerItemIndex, 0);
			writer.WriteValue("Size", typeof(Size), Size, Size.Empty);
			// Lane, LaneSet and BoundaryNonInterruptingEvent are passed as the drop groups this
			// lane does not accept.
			WriteUnallowedDropGroupNamesUIData(writer, new[] { "Lane", "LaneSet", "BoundaryNonInterruptingEvent" });
		}

		/// <summary>
		/// Writes UI data propeties in <see cref="ProcessSchemaLane.WriteUIPropertyData"/>.
		/// </summary>
		/// <param name="writer">Design mode UI data writer.</param>
		/// <param name="propertyName">Property name.</param>
		public override void WriteUIPropertyData(DataWriter writer, string propertyName) {
			base.WriteUIPropertyData(writer, propertyName);
			switch (propertyName) {
				case "IsExpanded":
					writer.WriteValue("IsExpanded", IsExpanded, true);
					break;
				case "Size":
					writer.WriteValue("Size", typeof(Size), Size, Size.Empty);
					break;
				case "ContainerItemIndex":
					writer.WriteValue("ContainerItemIndex", ContainerItemIndex, 0);
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Clones current <see cref="ProcessSchemaLane"/> instance.
		/// </summary>
		/// <returns>A copy of the current instance.</returns>
		public override object Clone() {
			return new ProcessSchemaLane(this);
		}

		/// <summary>
		/// Collects meta items using the specified collection.
		/// </summary>
		/// <param name="metaItems">The specified meta items collection.</param>
		public override void GetMetaItems(ICollection<IMetaItem> metaItems) {
			// Only flow element references and artifacts are collected. User contexts are not
			// reported as meta items.
			base.GetMetaItems(metaItems);
			FlowElementRefs.GetMetaItems(metaItems);
			Artifacts.GetMetaItems(metaItems);
		}

		/// <summary>
		/// Assigns the default user context values.
		/// </summary>
		public void AssignDefaultUserContexts(UserConnection userConnection) {
			// Appends one context per default item whose client unit schema exists. Existing
			// contexts are kept, so each call adds another set.
			UserContextCollection userContexts = UserContexts;
			List<UserContextItem> userContextItems = ProcessSchemaUserContext.ForceGetUserContextItems(userConnection);
			// With no context items at all, nothing is added.
			if (userContextItems.Count == 0) {
				return;
			}
			ClientUnitSchemaManager unitManager = userConnection.ClientUnitSchemaManager;
			foreach (UserContextItem item in userContextItems.Where(x => x.IsDefault)) {
				ClientUnitSchema unit = unitManager.FindInstanceByUId(item.ClientUnitSchemaUId);
				// Default items whose client unit schema cannot be found are skipped.
				if (unit == null) {
					continue;
				}
				var userContext = new ProcessSchemaUserContext {
					ParentMetaSchema = ProcessSchema,
					ClientUnitSchemaUId = item.ClientUnitSchemaUId
				};
				ProcessSchemaParameterCollection parameters = userContext.Parameters;
				foreach (ClientUnitSchemaParameter parameter in unit.Parameters) {
					// Each parameter keeps the unit parameter's UId, so the two can be matched by
					// id.
					parameters.Add(new ProcessSchemaParameter(ProcessSchema) {
						UId = parameter.UId,
						Name = parameter.Name,
						Caption = parameter.Caption,
						DataValueTypeUId = parameter.DataValueTypeUId,
						ReferenceSchemaUId = parameter.ReferenceSchemaUId
					});
				}
				userContexts.Add(userContext);
			}
		}

		#endregion
	}

	#endregion

	#region Class: ProcessSchemaLaneCollection

	/// <summary>
	/// Lanes owned by one lane set. While the collection belongs to a ProcessSchema, inserting a
	/// lane binds it to that schema and to the owning lane set.
	/// </summary>
	public class ProcessSchemaLaneCollection : ProcessSchemaFactoryMetaItemCollection<ProcessSchemaLane>
	{
		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessSchemaLaneCollection"/> class using <see cref="ProcessSchemaLaneCollection.Container"/> instance.
		/// </summary>
		/// <param name="container">Container <see cref="ProcessSchemaLaneSet"/> instance.</param>
		public ProcessSchemaLaneCollection(ProcessSchemaLaneSet container) {
			_container = container;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessSchemaLaneCollection"/> class from another <see cref="ProcessSchemaLaneCollection"/>
		/// instance.
		/// </summary>
		/// <param name="source">The source object providing properties initialization.</param>
		public ProcessSchemaLaneCollection(ProcessSchemaLaneCollection source) {
			// ParentMetaSchema is set before the copies are added, so InsertItem binds each copied
			// lane to that schema.
			ParentMetaSchema = source.ParentMetaSchema;
			foreach (ProcessSchemaLane item in source) {
				Add(new ProcessSchemaLane(item));
			}
		}

		#endregion

		#region Fields: Private

		private ProcessSchemaLaneSet _container;

		#endregion

		#region Properties: Public

		/// <summary>
		/// Gets a parent <see cref="ProcessSchemaLaneSet"/> object.
		/// </summary>
		public ProcessSchemaLaneSet Container {
			get {
				return _container;
			}
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Inserts the new item into the collecton.
		/// </summary>
		/// <param name="index">Index of the new element.</param>
		/// <param name="item">New element.</param>
		protected override void InsertItem(int index, ProcessSchemaLane item) {
			// Items are inserted without rebinding when the collection is not attached to a
			// ProcessSchema.
			if (ParentMetaSchema is ProcessSchema processSchema) {
				item.ProcessSchema = processSchema;
				// Assigning LaneSet also sets LaneSetUId, so the lane's ContainerUId follows the
				// collection it was added to.
				item.LaneSet = _container;
			}
			base.InsertItem(index, item);
		}

		/// <summary>
		/// Overrides <see cref="ProcessSchemaCollection{T}.RemoveItem"/>.
		/// </summary>
		/// <param name="index">The index.</param>
		protected override void RemoveItem(int index) {
			// The item is read before base removal, because the index no longer refers to it
			// afterwards.
			ProcessSchemaLane activeItem = this[index];
			if (ParentMetaSchema is ProcessSchema) {
				// Flow element references are cleared only when the collection belongs to a
				// ProcessSchema.
				activeItem.FlowElementRefs.Clear();
			}
			base.RemoveItem(index);
			// Runs after base removal, so the detached lane has no parent schema.
			activeItem.ParentMetaSchema = null;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Clones current <see cref="ProcessSchemaLaneCollection"/> instance.
		/// </summary>
		/// <returns>A copy of the current instance.</returns>
		public object Clone() {
			return new ProcessSchemaLaneCollection(this);
		}

		#endregion
	}

	#endregion
}
