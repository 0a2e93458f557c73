namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.ObjectModel;
	using System.Drawing;
	using DorraVex.Common;
	using DorraVex.Core;

	#region Class: ProcessSchemaGroup

	/// <summary>
	/// Represents a class of a group process schema item.
	/// </summary>
	[MetaType("{C36399D7-D8BC-4fdb-93E9-980091AB4728}")]
	[DesignModeClass(DefNamePrefix = "Group", DefCaptionPrefix = "")]
	[DesignModeProperty(Name = "IsExpanded", UsageType = DesignModeUsageType.None, MetaPropertyName = "BV1")]
	[DesignModeProperty(Name = "Size", UsageType = DesignModeUsageType.None, MetaPropertyName = "BV2")]
	[DesignModeProperty(Name = "CategorizedFlowElementsUIds", UsageType = DesignModeUsageType.None, MetaPropertyName = "BV3")]
	public class ProcessSchemaGroup : ProcessSchemaArtifact
	{
		#region Constants

		/// <summary>
		/// Represents a code name of the "IsExpanded" property.
		/// </summary>
		private const string IsExpandedPropertyName = "BV1";

		/// <summary>
		/// Represents a code name of the "Size" property.
		/// </summary>
		private const string SizePropertyName = "BV2";

		/// <summary>
		/// Represents a code name of the "CategorizedFlowElementsUIds" property.
		/// </summary>
		private const string CategorizedFlowElementsUIdsPropertyName = "BV3";

		#endregion

		#region Constructors: Public

		public ProcessSchemaGroup()
		{
		}

		public ProcessSchemaGroup(ProcessSchema processSchema)
			: base(processSchema)
		{
		}

		/// <summary>
		/// Copies layout only; the categorized element collections are not copied.
		/// </summary>
		public ProcessSchemaGroup(ProcessSchemaGroup source)
			: base(source)
		{
			IsExpanded = source.IsExpanded;
			Size = source.Size;
		}

		#endregion

		#region Fields: Private

		/// <summary>
		/// Both collections are cached lazily; elements are resolved from the IDs on first read.
		/// </summary>
		private Collection<Guid> _categorizedFlowElementsUIds;
		private Collection<ProcessSchemaBaseElement> _categorizedFlowElements;

		#endregion

		#region Properties: Public

		/// <summary>
		/// Gets or sets a collection of categorized element IDs.
		/// </summary>
		public Collection<Guid> CategorizedFlowElementsUIds
		{
			get
			{
				// Never returns null: an empty collection is created and kept on first access.
				return _categorizedFlowElementsUIds ?? (_categorizedFlowElementsUIds = new Collection<Guid>());
			}
			set
			{
				_categorizedFlowElementsUIds = value;
			}
		}

		/// <summary>
		/// Gets or sets a collection of categorized elements.
		/// </summary>
		public Collection<ProcessSchemaBaseElement> CategorizedFlowElements
		{
			get
			{
			    // Resolution happens once. Later changes to CategorizedFlowElementsUIds are not
			    // reflected until this cache is reset by assigning the property.
			    if (_categorizedFlowElements == null)
			    {
			        _categorizedFlowElements = new Collection<ProcessSchemaBaseElement>();
			        foreach (Guid categorizedFlowElementUId in CategorizedFlowElementsUIds)
			        {
			            _categorizedFlowElements.Add(ProcessSchema.GetBaseElementByUId(categorizedFlowElementUId));
			        }
			    }
			    return _categorizedFlowElements;
			}
			set
			{
				_categorizedFlowElements = value;
			}
		}

		/// <summary>
		/// Gets or sets the value indicating whether the group is collapsed.
		/// </summary>
		[MetaTypeProperty("{C6A802D8-BABA-4767-BFFA-0CAF556B9CF7}", DefValue = false)]
		public bool IsExpanded { get; set; }

		/// <summary>
		/// Gets or sets the group size.
		/// </summary>
		[MetaTypeProperty("{02698EF2-7CC3-41B3-AE76-7B029254DA79}")]
		public Size Size { get; set; }

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Applys meta data value.
		/// </summary>
		/// <param name="reader">Data reader.</param>
		protected override void ApplyMetaDataValue(DataReader reader)
		{
			base.ApplyMetaDataValue(reader);
			switch (reader.CurrentName)
			{
				case IsExpandedPropertyName:
					IsExpanded = reader.GetBoolValue();
					break;
				case SizePropertyName:
					Size = reader.GetValue<Size>();
					break;
				case CategorizedFlowElementsUIdsPropertyName:
					CategorizedFlowElementsUIds = reader.GetSerializableObjectValue<Collection<Guid>>();
					break;
			}
		}

		/// <summary>
		/// Applys process designer data.
		/// </summary>
		/// <param name="reader">Data reader.</param>
		protected override void ApplyUIDataValue(DataReader reader)
		{
			base.ApplyUIDataValue(reader);
			switch (reader.CurrentName)
			{
				case "IsExpanded":
					IsExpanded = reader.GetBoolValue();
					break;
				case "Size":
					Size = reader.GetValue<Size>();
					break;
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Writes a data with meta data.
		/// </summary>
		/// <param name="writer">Data writer.</param>
		public override void WriteMetaData(DataWriter writer)
		{
			base.WriteMetaData(writer);
			writer.WriteValue(IsExpandedPropertyName, IsExpanded, false);
			// Size.Empty is the default, so an unset size is not written.
			writer.WriteValue(SizePropertyName, typeof(Size), Size, Size.Empty);
			// Only non-empty groups write IDs; they are rebuilt from the resolved elements, so the
			// stored IDs match the element collection.
			if (CategorizedFlowElements.Count > 0)
			{
				CategorizedFlowElementsUIds = new Collection<Guid>();
				CategorizedFlowElements.ForEach(item => CategorizedFlowElementsUIds.Add(item.UId));
				writer.WriteSerializableObjectValue(CategorizedFlowElementsUIdsPropertyName,
					CategorizedFlowElementsUIds, null);
			}
		}

		/// <summary>
		/// Writes a design mode data with structure.
		/// </summary>
		/// <param name="writer">Data writer.</param>
		public override void WriteUIData(DataWriter writer)
		{
			base.WriteUIData(writer);
			writer.WriteValue("IsExpanded", IsExpanded, false);
			writer.WriteValue("Size", typeof(Size), Size, Size.Empty);
			// Lanes, lane sets and non-interrupting boundary events may not be dropped into a
			// group in the designer.
			ProcessSchemaBaseElement.WriteUnallowedDropGroupNamesUIData(writer,
				new[] { "Lane", "LaneSet", "BoundaryNonInterruptingEvent" });
		}

		/// <summary>
		/// Writes a design mode property data with structure.
		/// </summary>
		/// <param name="writer">Data writer.</param>
		/// <param name="propertyName">Source property name.</param>
		public override void WriteUIPropertyData(DataWriter writer, string propertyName)
		{
			base.WriteUIPropertyData(writer, propertyName);
			switch (propertyName)
			{
				case "IsExpanded":
					writer.WriteValue("IsExpanded", IsExpanded, false);
					break;
				case "Size":
					writer.WriteValue("Size", typeof(Size), Size, Size.Empty);
					break;
			}
		}

		/// <summary>
		/// Gets a copy of the current element instance.
		/// </summary>
		public override object Clone()
		{
			return new ProcessSchemaGroup(this);
		}

		#endregion
	}

	#endregion
}
