using DorraVex.Common;

namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;

	#region Class: ProcessSchemaLaneSet

	/// <summary>
	/// Represents a lane set meta structure.
	/// </summary>
	[MetaType("{5E793330-C3D4-4661-8CD2-D70E5A26605D}")]
	[DesignModeClass(DefNamePrefix = "LaneSet")]
	[DesignModeProperty(Name = "Direction", UsageType = DesignModeUsageType.None, MetaPropertyName = DirectionPropertyName)]
	[DesignModeProperty(Name = "IsExpanded", UsageType = DesignModeUsageType.None, MetaPropertyName = IsExpandedPropertyName)]
	[DesignModeProperty(Name = "Size", UsageType = DesignModeUsageType.None, MetaPropertyName = SizePropertyName)]
	[DesignModeProperty(Name = "Lanes", UsageType = DesignModeUsageType.None, MetaPropertyName = LanesPropertyName)]
	public class ProcessSchemaLaneSet : ProcessSchemaBaseElement
	{
		#region Constants: Private

		/// <summary>
		/// Short stored keys, shared with the class attributes through these constants. Renaming
		/// one breaks reading lane sets saved under the old key.
		/// </summary>
		private const string DirectionPropertyName = "BM1";
		private const string IsExpandedPropertyName = "BM2";
		private const string SizePropertyName = "BM3";
		private const string LanesPropertyName = "BM4";

		#endregion

		#region Fields: Private

		private ProcessSchemaLaneCollection _lanes;
		/// <summary>
		/// Starts as true to match DefValue = true and the default used in WriteMetaData.
		/// </summary>
		private bool _isExpanded = true;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessSchemaLaneSet"/> class.
		/// </summary>
		public ProcessSchemaLaneSet() {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessSchemaLaneSet"/> class.
		/// </summary>
		/// <param name="processSchema">The <see cref="ProcessSchemaLaneSet.ProcessSchema"/>Process schema root meta structure.</param>
		public ProcessSchemaLaneSet(ProcessSchema processSchema) : base(processSchema) {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessSchemaLaneSet"/> class using another <see cref="ProcessSchemaLaneSet"/>
		/// instance.
		/// </summary>
		/// <param name="source">The source object providing properties initialization.</param>
		public ProcessSchemaLaneSet(ProcessSchemaLaneSet source) : base(source) {
			Direction = source.Direction;
			IsExpanded = source.IsExpanded;
			Size = source.Size;
			foreach (ProcessSchemaLane item in source.Lanes) {
				// Each lane is recreated, so the copy does not share lane instances with the
				// source.
				Lanes.Add(new ProcessSchemaLane(item));
			}
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Overrides <see cref="ProcessSchemaBaseElement.ParentMetaSchema"/>.
		/// </summary>
		public override IMetaSchema ParentMetaSchema {
			// The new parent is pushed down to every lane. Reading Lanes here creates the
			// collection if it did not exist.
			set {
				base.ParentMetaSchema = value;
				foreach (ProcessSchemaLane lane in Lanes) {
					lane.ParentMetaSchema = value;
					// A non-null IMetaSchema that is not a ProcessSchema makes this cast throw
					// InvalidCastException. Null passes through.
					lane.ProcessSchema = (ProcessSchema)value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the lane set orientation on a diagram  <see cref="DorraVex.Core.Process.ProcessSchemaPoolDirectionType"/>.
		/// </summary>
		[MetaTypeProperty("{379B6740-A9E0-4e6a-92FD-6E2D7FDD7398}")]
		public ProcessSchemaPoolDirectionType Direction { get; set; }

		/// <summary>
		/// Gets the child lanes collection.
		/// </summary>
		public ProcessSchemaLaneCollection Lanes {
			get {
				// Created on first access with this set as Container and the ProcessSchema current
				// at that moment.
				return _lanes ?? (_lanes = new ProcessSchemaLaneCollection(this) { ParentMetaSchema = ProcessSchema });
			}
		}

		/// <summary>
		/// Gets or sets the parent lane.
		/// </summary>
		public ProcessSchemaLane ParentLane { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether parent lanes are expanded.
		/// </summary>
		[MetaTypeProperty("{502C2F59-7D07-4CBB-B647-5B7301B01AC3}", DefValue = true)]
		public bool IsExpanded {
			get {
				return _isExpanded;
			}
			set {
				_isExpanded = value;
			}
		}

		/// <summary>
		/// Gets or sets the lane set dimensions.
		/// </summary>
		[MetaTypeProperty("{134AEA5D-586A-4C64-9A1F-7880DF9D0B59}")]
		public Size Size { get; set; }

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Sets meta data values in <see cref="ProcessSchemaLaneSet.ApplyMetaDataValue"/>.
		/// </summary>
		/// <param name="reader">Design mode meta data reader.</param>
		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			switch (reader.CurrentName) {
				case DirectionPropertyName:
					Direction = reader.GetEnumValue<ProcessSchemaPoolDirectionType>();
					break;
				case IsExpandedPropertyName:
					IsExpanded = reader.GetBoolValue();
					break;
				case SizePropertyName:
					Size = reader.GetValue<Size>();
					break;
				case LanesPropertyName:
					reader.ReadInto();
					Lanes.ReadMetaData(reader);
					reader.ReadOut();
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Sets UI data values in <see cref="ProcessSchemaLaneSet.ApplyUIDataValue"/>.
		/// </summary>
		/// <param name="reader">Design mode UI data reader.</param>
		protected override void ApplyUIDataValue(DataReader reader) {
			base.ApplyUIDataValue(reader);
			switch (reader.CurrentName) {
				case "Direction":
					// Enum.Parse is case-sensitive here and throws ArgumentException for a name
					// that is not a ProcessSchemaPoolDirectionType member.
					Direction = (ProcessSchemaPoolDirectionType) Enum.Parse(typeof(ProcessSchemaPoolDirectionType), reader.GetStringValue());
					break;
				case "IsExpanded":
					IsExpanded = reader.GetBoolValue();
					break;
				case "Size":
					Size = reader.GetValue<Size>();
					break;
				case "ContainerUId":
					// The incoming value is not read. A lane set loaded from UI data always ends
					// with Guid.Empty as its container.
					ContainerUId = Guid.Empty;
					break;
				case "ContainerItemIndex":
					ContainerItemIndex = reader.GetIntValue();
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Gets element kind for UI views of Process Designer which do not support container class, e.g. context palette.
		/// </summary>
		/// <returns>Container type.</returns>
		protected override string GetContainerType() {
			return string.Empty;
		}

		/// <summary>
		/// Overrides <see cref="IMetaItem.InitializeLocalizableValues"/>.
		/// </summary>
		protected internal override void InitializeLocalizableValues(IResourceStorage storage, string resourceManagerName, string resourceGroupName) {
			// A default caption is assigned only when none is present, and before the base call,
			// so the base step already has a caption.
			if (Caption == null || !Caption.HasValue) {
				Caption = new LocalizableString("DorraVex.Core",
					"ProcessSchemaLaneSet.Caption");
			}
			base.InitializeLocalizableValues(storage, resourceManagerName, resourceGroupName);
			foreach (ProcessSchemaLane item in Lanes) {
				// Each lane gets its own resource group under this one. For example, group
				// "LaneSet1" and lane "Lane1" give "LaneSet1.Lanes.Lane1".
				item.InitializeLocalizableValues(storage, resourceManagerName, StringUtilities.ConcatIfNotEmpty(new[] { resourceGroupName, "Lanes", item.Name }, "."));
			}
		}

		/// <summary>
		/// Overrides <see cref="IMetaItem.GetLocalizableValues"/>.
		/// </summary>
		protected internal override void GetLocalizableValues(ICollection<LocalizableValue> values, bool includeInherited) {
			base.GetLocalizableValues(values, includeInherited);
			foreach (ProcessSchemaLane item in Lanes) {
				item.GetLocalizableValues(values, includeInherited);
			}
		}

		/// <summary>
		/// Overrides <see cref="IMetaItem.LoadLocalizableValues"/>.
		/// </summary>
		protected internal override void LoadLocalizableValues() {
			base.LoadLocalizableValues();
			foreach (ProcessSchemaLane item in Lanes) {
				item.LoadLocalizableValues();
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Binds object to a <see cref="ProcessSchemaLaneSet.ProcessSchema"/> root.
		/// </summary>
		public override void AddToProcessSchema() {
			// A nested lane set attaches to its parent lane. A top-level one is added to
			// ProcessSchema.LaneSets, never both.
			if (ParentLane != null) {
				ParentLane.ChildLaneSet = this;
			} else {
				ProcessSchema.LaneSets.Add(this);
			}
		}

		/// <summary>
		/// Writes meta data in <see cref="ProcessSchemaLaneSet.WriteMetaData"/>.
		/// </summary>
		/// <param name="writer">Design mode meta data writer.</param>
		public override void WriteMetaData(DataWriter writer) {
			// Cleared before the base call, so anything the base writes sees Guid.Empty. This
			// changes the object itself, not only the output.
			ContainerUId = Guid.Empty;
			base.WriteMetaData(writer);
			// Metadata defaults are Horizontal and true, while the UI data defaults are Vertical
			// and false. Each default must stay matched with its own reader, not with the other
			// format.
			writer.WriteValue(DirectionPropertyName, typeof(ProcessSchemaPoolDirectionType), Direction, ProcessSchemaPoolDirectionType.Horizontal);
			writer.WriteValue(IsExpandedPropertyName, IsExpanded, true);
			writer.WriteValue(SizePropertyName, typeof(Size), Size, Size.Empty);
			writer.WriteStartCollection(LanesPropertyName);
			Lanes.WriteMetaData(writer);
			writer.WriteFinishCollection();
		}

		/// <summary>
		/// Writes UI data in <see cref="ProcessSchemaLaneSet.WriteUIData"/>.
		/// </summary>
		/// <param name="writer">Design mode UI data writer.</param>
		public override void WriteUIData(DataWriter writer) {
			base.WriteUIData(writer);
			writer.WriteValue("Direction", typeof(ProcessSchemaPoolDirectionType), Direction, ProcessSchemaPoolDirectionType.Vertical);
			writer.WriteValue("IsExpanded", IsExpanded, false);
			writer.WriteValue("ContainerItemIndex", ContainerItemIndex, 0);
			writer.WriteValue("Size", typeof(Size), Size, Size.Empty);
			// Only Lane is passed as an accepted drop group for a lane set.
			WriteAllowedDropGroupNamesUIData(writer, new[] { "Lane" });
		}

		/// <summary>
		/// Writes UI data propeties in <see cref="ProcessSchemaLaneSet.WriteUIPropertyData"/>.
		/// </summary>
		/// <param name="writer">Design mode UI data writer.</param>
		/// <param name="propertyName">Property name.</param>
		public override void WriteUIPropertyData(DataWriter writer, string propertyName) {
			base.WriteUIPropertyData(writer, propertyName);
			switch (propertyName) {
				case "Direction":
					writer.WriteValue("Direction", typeof(ProcessSchemaPoolDirectionType), Direction, ProcessSchemaPoolDirectionType.Vertical);
					break;
				case "IsExpanded":
					writer.WriteValue("IsExpanded", IsExpanded, false);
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
		/// Clones current <see cref="ProcessSchemaLaneSet"/> instance.
		/// </summary>
		/// <returns>A copy of the current instance.</returns>
		public override object Clone() {
			return new ProcessSchemaLaneSet(this);
		}

		/// <summary>
		/// Collects meta items using the specified collection.
		/// </summary>
		/// <param name="metaItems">The specified meta items collection.</param>
		public override void GetMetaItems(ICollection<IMetaItem> metaItems) {
			base.GetMetaItems(metaItems);
			// Lanes are reported after the set's own items from the base call.
			Lanes.GetMetaItems(metaItems);
		}

		#endregion
	}

	#endregion

	#region Class: ProcessSchemaLaneSetCollection

	/// <summary>
	/// Lane sets of one schema. While attached to a ProcessSchema, inserting a set assigns it that
	/// schema.
	/// </summary>
	public class ProcessSchemaLaneSetCollection : ProcessSchemaFactoryMetaItemCollection<ProcessSchemaLaneSet>
	{
		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessSchemaLaneSetCollection"/> class.
		/// </summary>
		public ProcessSchemaLaneSetCollection() {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessSchemaLaneSetCollection"/> class from another <see cref="ProcessSchemaLaneSetCollection"/>
		/// instance.
		/// </summary>
		/// <param name="source">The source object providing properties initialization.</param>
		public ProcessSchemaLaneSetCollection(ProcessSchemaLaneSetCollection source) {
			foreach (ProcessSchemaLaneSet item in source) {
				Add(new ProcessSchemaLaneSet(item));
			}
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Inserts the new item into the collecton.
		/// </summary>
		/// <param name="index">Index of the new element.</param>
		/// <param name="item">New element.</param>
		protected override void InsertItem(int index, ProcessSchemaLaneSet item) {
			// Sets are inserted without rebinding when the collection is not attached to a
			// ProcessSchema.
			if (ParentMetaSchema is ProcessSchema processSchema) {
				item.ProcessSchema = processSchema;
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
			ProcessSchemaLaneSet activeItem = this[index];
			base.RemoveItem(index);
			activeItem.ParentMetaSchema = null;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Clones current <see cref="ProcessSchemaLaneSetCollection"/> instance.
		/// </summary>
		/// <returns>A copy of the current instance.</returns>
		public object Clone() {
			return new ProcessSchemaLaneSetCollection(this);
		}

		#endregion
	}

	#endregion
}
