namespace DorraVex.Core.Process
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using DorraVex.Common;
	using DorraVex.Core;

	/// <summary>
	/// Represents a class of intermediate catch event of the process schema item.
	/// </summary>
	[DesignModeProperty(Name = "CancelActivity", UsageType = DesignModeUsageType.None,
		MetaPropertyName = "BY1")]
	[DesignModeProperty(Name = "AttachedToUId", UsageType = DesignModeUsageType.None,
		MetaPropertyName = "BY2")]
	[DesignModeProperty(Name = "BoundaryItemAlignment", UsageType = DesignModeUsageType.None,
		MetaPropertyName = "BY3")]
	[DesignModeClass(DefCaptionPrefix = "")]
	public class ProcessSchemaIntermediateCatchEvent : ProcessSchemaCatchEvent
	{
		#region Constants

		/// <summary>
		/// Represents the name of the data source element property,
		/// which contains information about the source of this event.
		/// </summary>
		private const string CancelActivityPropertyName = "BY1";

		/// <summary>
		/// Represents the name of the data source element property,
		/// which contains information about an activity which exception is handling.
		/// </summary>
		private const string AttachedToUIdPropertyName = "BY2";

		/// <summary>
		/// Represents the name of the data source element property,
		/// which contains information about an boundary item alignment.
		/// </summary>
		private const string BoundaryItemAlignmentPropertyName = "BY3";

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessSchemaIntermediateCatchEvent"/> class.
		/// </summary>
		public ProcessSchemaIntermediateCatchEvent()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessSchemaIntermediateCatchEvent"/> class.
		/// </summary>
		/// <param name="source">Source process schema.</param>
		public ProcessSchemaIntermediateCatchEvent(ProcessSchemaIntermediateCatchEvent source)
			: base(source)
		{
			CancelActivity = source.CancelActivity;
			AttachedToUId = source.AttachedToUId;
			BoundaryItemAlignment = source.BoundaryItemAlignment;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessSchemaIntermediateCatchEvent"/> class.
		/// </summary>
		/// <param name="processSchema">Source process schema.</param>
		public ProcessSchemaIntermediateCatchEvent(ProcessSchema processSchema)
			: base(processSchema)
		{
			// Only elements created for a schema default to cancelling the activity; the
			// parameterless constructor leaves CancelActivity false.
			CancelActivity = true;
		}

		#endregion

		#region Fields: Private

		private Guid _attachedToUId;
		private bool _isAttachedToInitialized;
		private ProcessSchemaActivity _attachedTo;

		#endregion

		#region Properties: Public

		/// <summary>
		/// Gets or sets a value indicating whether to cancel the own activity execution if this event is raised.
		/// </summary>
		[DefaultValue(true)]
		[MetaTypeProperty("{F9196533-5A00-4747-B6E6-ABD350C2C7BD}")]
		public bool CancelActivity { get; set; }

		/// <summary>
		/// Gets or sets a unique identifier of an attached activity.
		/// </summary>
		[MetaTypeProperty("{74463F52-1E0A-4eca-A946-0210732D3B48}")]
		public Guid AttachedToUId
		{
			get
			{
				return _attachedToUId;
			}
			set
			{
				_attachedToUId = value;
				// Changing the ID drops the cached activity, so AttachedTo resolves it again on
				// next read.
				_isAttachedToInitialized = false;
				_attachedTo = null;
			}
		}

		/// <summary>
		/// Gets or sets an attached activity.
		/// </summary>
		public ProcessSchemaActivity AttachedTo
		{
			get
			{
				if (_isAttachedToInitialized)
				{
					return _attachedTo;
				}
				// The cast throws when the ID refers to an element that is not a
				// ProcessSchemaActivity. The result, including null, is cached until the ID or the
				// activity changes.
				_attachedTo = Guid.Empty.Equals(AttachedToUId)
					? null
					: (ProcessSchemaActivity) ProcessSchema.GetBaseElementByUId(AttachedToUId);
				_isAttachedToInitialized = true;
				return _attachedTo;
			}
			set
			{
				// Assigning the already cached instance is a no-op; otherwise the ID is kept in step
				// and the cache is marked valid.
				if (_isAttachedToInitialized && ReferenceEquals(_attachedTo, value))
				{
					return;
				}
				_attachedTo = value;
				_attachedToUId = _attachedTo == null ? Guid.Empty : _attachedTo.UId;
				_isAttachedToInitialized = true;
			}
		}

		/// <summary>
		/// Gets or sets an boundary item alignment.
		/// </summary>
		[MetaTypeProperty("{5B15CDA4-152B-4fbe-9963-BFFB4F5943DF}")]
		public ProcessSchemaEditItemAlignment BoundaryItemAlignment { get; set; }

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
				case CancelActivityPropertyName:
					CancelActivity = reader.GetBoolValue();
					break;
				case AttachedToUIdPropertyName:
					AttachedToUId = reader.GetGuidValue();
					break;
				case BoundaryItemAlignmentPropertyName:
					BoundaryItemAlignment = reader.GetEnumValue<ProcessSchemaEditItemAlignment>();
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
				case "IsBoundaryItem":
					if (reader.GetBoolValue())
					{
						// A boundary item takes its container as the attached activity and
						// registers itself in that activity's BoundaryEventRefs once, with no
						// duplicates.
						AttachedToUId = ContainerUId;
						var attachedActivity = ProcessSchema.GetBaseElementByUId(AttachedToUId) as ProcessSchemaActivity;
						if (attachedActivity != null && !attachedActivity.BoundaryEventRefs.Contains(this))
						{
							attachedActivity.BoundaryEventRefs.Add(this);
						}
					}
					break;
				case "BoundaryItemAlignment":
					BoundaryItemAlignment =
						(ProcessSchemaEditItemAlignment)
							Enum.Parse(typeof (ProcessSchemaEditItemAlignment), reader.GetStringValue());
					break;
				case "ContainerItemIndex":
					ContainerItemIndex = reader.GetIntValue();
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
			// False is the written default, so a true value, the usual one for schema-created
			// events, is always stored.
			writer.WriteValue(CancelActivityPropertyName, CancelActivity, false);
			writer.WriteValue(AttachedToUIdPropertyName, AttachedToUId, Guid.Empty);
			writer.WriteValue(BoundaryItemAlignmentPropertyName, BoundaryItemAlignment, ProcessSchemaEditItemAlignment.Bottom);
		}

		/// <summary>
		/// Writes a design mode data with structure.
		/// </summary>
		/// <param name="writer">Data writer.</param>
		public override void WriteUIData(DataWriter writer)
		{
			base.WriteUIData(writer);
			writer.WriteValue("StrokeColor", typeof(Color),
				Color.FromArgb(143, 161, 182), Color.Empty);
			writer.WriteValue("FillColor", typeof(Color),
				Color.FromArgb(219, 234, 248), Color.Empty);
			// Reading AttachedTo may resolve the element and cache it; ContainerItemIndex is
			// written only for boundary items.
			bool isBoundaryItem = AttachedTo != null;
			writer.WriteValue("IsBoundaryItem", typeof(bool), isBoundaryItem,
				false);
			if (isBoundaryItem)
			{
				writer.WriteValue("ContainerItemIndex", ContainerItemIndex,
					0);
			}
			writer.WriteValue("BoundaryItemAlignment",
				BoundaryItemAlignment.ToString(), string.Empty);
			// A solid border marks an interrupting event and a dashed border a non-interrupting
			// one.
			writer.WriteValue("ShapeBorderStrokeType", CancelActivity
				? ProcessSchemaEditShapeBorderStrokeType.Solid.ToString()
				: ProcessSchemaEditShapeBorderStrokeType.Dashed.ToString(), string.Empty);
			writer.WriteValue("ShapeBorderType",
					ProcessSchemaEditShapeBorderType.DoubleBorder.ToString(), string.Empty);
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
				case "StrokeColor":
					writer.WriteValue("StrokeColor", typeof(Color),
						Color.FromArgb(143, 161, 182), Color.Empty);
					break;
				case "FillColor":
					writer.WriteValue("FillColor", typeof(Color),
						Color.FromArgb(219, 234, 248), Color.Empty);
					break;
				case "IsBoundaryItem":
					bool isBoundaryItem2 = AttachedTo != null;
					writer.WriteValue("IsBoundaryItem", typeof (bool), isBoundaryItem2,
						false);
					// Unlike WriteUIData, this case writes ContainerItemIndex even when the event
					// is not attached.
					writer.WriteValue("ContainerItemIndex", ContainerItemIndex,
						0);
					break;
				case "BoundaryItemAlignment":
					writer.WriteValue("BoundaryItemAlignment",
						BoundaryItemAlignment.ToString(), string.Empty);
					break;
				case "ShapeBorderStrokeType":
					writer.WriteValue("ShapeBorderStrokeType", CancelActivity
						? ProcessSchemaEditShapeBorderStrokeType.Solid.ToString()
						: ProcessSchemaEditShapeBorderStrokeType.Dashed.ToString(), string.Empty);
					break;
				case "ShapeBorderType":
					writer.WriteValue("ShapeBorderType",
						ProcessSchemaEditShapeBorderType.DoubleBorder.ToString(), string.Empty);
					break;
				case "ContainerItemIndex":
					writer.WriteValue("ContainerItemIndex", ContainerItemIndex,
						0);
					break;
			}
		}

		/// <summary>
		/// Returns a new object that is a copy of the current instance.
		/// </summary>
		public override object Clone()
		{
			return new ProcessSchemaIntermediateCatchEvent(this);
		}

		#endregion
	}
}
