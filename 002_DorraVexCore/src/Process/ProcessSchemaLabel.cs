using System;
using DorraVex.Common;

namespace DorraVex.Core.Process
{
	#region Class: ProcessSchemaLabel

	/// <summary>
	/// Structural label object, which refers to other graphic objects.
	/// </summary>
	[DesignModeProperty(Name = "ParentUId", UsageType = DesignModeUsageType.None, MetaPropertyName = ParentUIdPropertyName)]
	[DesignModeProperty(Name = "X", UsageType = DesignModeUsageType.None, MetaPropertyName = XPropertyName)]
	[DesignModeProperty(Name = "Y", UsageType = DesignModeUsageType.None, MetaPropertyName = YPropertyName)]
	public class ProcessSchemaLabel : ProcessSchemaBaseElement
	{
		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessSchemaLabel"/> class.
		/// </summary>
		public ProcessSchemaLabel() {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessSchemaLabel"/> class using another <see cref="ProcessSchemaLabel"/>
		/// instance.
		/// </summary>
		/// <param name="source">The source object providing properties initialization.</param>
		public ProcessSchemaLabel(ProcessSchemaLabel source) : base(source) {
			ParentUId = source.ParentUId;
			X = source.X;
			Y = source.Y;
		}

		#endregion

		#region Constants: Private

		/// <summary>
		/// These names are the keys written by WriteMetaData and matched in ApplyMetaDataValue, and
		/// they also feed the MetaPropertyName of the class attributes. Renaming one changes the
		/// stored key, so previously saved labels would no longer load that property.
		/// </summary>
		private const string ParentUIdPropertyName = "ParentUId";
		private const string XPropertyName = "X";
		private const string YPropertyName = "Y";

		#endregion

		#region Properties: Public

		/// <summary>
		/// Gets or sets the parent item unique identifier.
		/// </summary>
		/// <value>The parent item unique identifier.</value>
		public Guid ParentUId { get; set; }

		/// <summary>
		/// Gets or sets the X coordinate value of the label position.
		/// </summary>
		public int X { get; set; }

		/// <summary>
		/// Gets or sets the Y coordinate value of the label position.
		/// </summary>
		public int Y { get; set; }

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Sets meta data values in <see cref="ProcessSchemaLabel.ApplyMetaDataValue"/>.
		/// </summary>
		/// <param name="reader">Design mode meta data reader.</param>
		protected override void ApplyMetaDataValue(DataReader reader) {
			// The base class reads its own keys first. Names not listed here fall to the default
			// case and are ignored, so unknown keys do not fail the read.
			base.ApplyMetaDataValue(reader);
			switch (reader.CurrentName) {
				case ParentUIdPropertyName:
					ParentUId = reader.GetGuidValue();
					break;
				case XPropertyName:
					X = reader.GetValue<int>();
					break;
				case YPropertyName:
					Y = reader.GetValue<int>();
					break;
				default:
					break;
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Writes meta data in <see cref="ProcessSchemaLabel.WriteMetaData"/>.
		/// </summary>
		/// <param name="writer">Design mode meta data writer.</param>
		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			// The last argument is the default value for the key. It matches the property's
			// initial value (Guid.Empty, 0), so a label read back without the key ends up with the
			// same state.
			writer.WriteValue(ParentUIdPropertyName, ParentUId, Guid.Empty);
			writer.WriteValue(XPropertyName, X, 0);
			writer.WriteValue(YPropertyName, Y, 0);
		}

		/// <summary>
		/// Binds object to a <see cref="ProcessSchema"/> root.
		/// </summary>
		public override void AddToProcessSchema() { }

		/// <summary>
		/// Clones current <see cref="ProcessSchemaLabel"/> instance.
		/// </summary>
		/// <returns>A copy of the current instance.</returns>
		public override object Clone() {
			// The copy constructor copies ParentUId, X and Y on top of whatever the base
			// constructor copies.
			return new ProcessSchemaLabel(this);
		}

		#endregion
	}

	#endregion
}
