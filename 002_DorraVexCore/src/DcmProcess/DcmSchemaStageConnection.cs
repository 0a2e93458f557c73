namespace DorraVex.Core.DcmProcess
{
	using System;
	using DorraVex.Common;

	/// <summary>
	/// Represents schema connection, that contains data about the source and the target elements.
	/// </summary>
	[DesignModeProperty(Name = "Source",
		MetaPropertyName = "Source",
		UsageType = DesignModeUsageType.General)]
	[DesignModeProperty(Name = "Target",
		MetaPropertyName = "Target",
		UsageType = DesignModeUsageType.General)]
	public class DcmSchemaStageConnection : MetaItem
	{
		#region Constants: Private

		private const string SourcePropertyName = "Source";
		private const string TargetPropertyName = "Target";

		#endregion

		#region Constructors: Private

		/// <summary>
		/// Copy constructor used by Clone; both endpoints are copied.
		/// </summary>
		private DcmSchemaStageConnection(DcmSchemaStageConnection source) : base(source) {
			Source = source.Source;
			Target = source.Target;
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the DcmSchemaStageConnection class.
		/// </summary>
		public DcmSchemaStageConnection() { }

		#endregion

		#region Properties: Public
		
		/// <summary>
		/// Gets or sets the connection source UID.
		/// </summary>
		public Guid Source { get; set; }

		/// <summary>
		/// Gets or sets the connection target UID.
		/// </summary>
		public Guid Target { get; set; }

		#endregion

		#region Methods: Protected

		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			// Applies the current value only; ReadMetaData advances the reader.
			if (reader.CurrentName == SourcePropertyName) {
				string className = reader.GetStringValue();
				// The stored string must be a valid Guid, or the constructor throws.
				Source = new Guid(className);
			} else if (reader.CurrentName == TargetPropertyName) {
				string className = reader.GetStringValue();
				Target = new Guid(className);
			}
		}

		#endregion

		#region Methods: Public

		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			writer.WriteValue(SourcePropertyName, Source, Guid.Empty);
			writer.WriteValue(TargetPropertyName, Target, Guid.Empty);
		}

		public override object Clone() {
			return new DcmSchemaStageConnection(this);
		}

		#endregion
	}
}
