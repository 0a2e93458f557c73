/*
 * Models an event-based gateway whose Instantiate flag and gateway type are stored in metadata and
 * drive its picture and colors. The constructor used decides the flag. The schema-only constructor
 * sets it false, the constructor taking a gateway type sets it true, and the copy constructor
 * copies both values. InitializeProperties picks one of three image names by gateway type. The UI
 * writers use one palette for the Default type and another for every other type.
 */
namespace DorraVex.Core.Process {
	using System.ComponentModel;
	using System.Drawing;
	using DorraVex.Common;

	#region Class: ProcessSchemaEventBasedGateway

	[DesignModeClass(DefNamePrefix = "EventBasedGateway", DefCaptionPrefix = "")]
	[DesignModeProperty(
		Name = "Instantiate",
		IsReadOnly = true,
		MetaPropertyName = InstantiatePropertyName,
		UsageType = DesignModeUsageType.None)]
	[DesignModeProperty(
		Name = "EventGatewayType",
		UsageType = DesignModeUsageType.None,
		MetaPropertyName = EventGatewayTypePropertyName)]
	public class ProcessSchemaEventBasedGateway: ProcessSchemaGateway
	{

		#region Constants: Private
		/// <summary>
		/// Keys read in ApplyMetaDataValue and written in WriteMetaData.
		/// </summary>
		private const string InstantiatePropertyName = "BU1";
		private const string EventGatewayTypePropertyName = "BU2";
		
		/// <summary>
		/// Chosen by InitializeProperties according to EventGatewayType.
		/// </summary>
		private const string EventBasedGatewayImageName = "eventbasedgateway-img-main.png";
		private const string ExclusiveEventBasedGatewayImageName = "exclusiveeventbasedgateway-img-main.png";
		private const string ParallelEventBasedGatewayImageName = "paralleleventbasedgateway-img-main.png";
		#endregion

		#region Constructors: Public
		
		public ProcessSchemaEventBasedGateway() {
			Initialize();
		}

		public ProcessSchemaEventBasedGateway(ProcessSchemaEventBasedGateway source) : base(source) {
			Instantiate = source.Instantiate;
			EventGatewayType = source.EventGatewayType;
			Initialize();
		}

		/// <summary>
		/// EventGatewayType is left unassigned by this constructor.
		/// </summary>
		public ProcessSchemaEventBasedGateway(ProcessSchema processSchema) : base(processSchema) {
			Instantiate =false;
			Initialize();
		}

		/// <summary>
		/// Used when the gateway type is known, and marks the gateway as instantiating.
		/// </summary>
		public ProcessSchemaEventBasedGateway(ProcessSchema processSchema, ProcessSchemaEventBasedGatewayType eventGatewayType) : base(processSchema) {
			Instantiate = true;
			EventGatewayType = eventGatewayType;
			Initialize();
		}
		
		#endregion

		#region Properties: Public

		[MetaTypeProperty("{C0DFC384-40EB-4397-8D1B-26C8F1A56B60}")]
		public bool Instantiate { get; set; }

		/// <summary>
		/// The attribute only describes a default; it does not assign one, so a new instance holds
		/// the enum's default value until a type is set.
		/// </summary>
		[DefaultValue(ProcessSchemaEventBasedGatewayType.Default)]
		public ProcessSchemaEventBasedGatewayType EventGatewayType { get; set; }
		#endregion
		
		#region Methods: Private

		private void Initialize() {
			BpmnElementName = "EBG";
		}
		#endregion

		#region Methods: Protected

		protected override void ApplyMetaDataValue(DataReader reader)
		{
			// The base handles its own keys first; only the two gateway keys are read here.
			base.ApplyMetaDataValue(reader);
			switch (reader.CurrentName) {
				case InstantiatePropertyName:
					Instantiate = reader.GetBoolValue();
					break;
				case EventGatewayTypePropertyName:
					EventGatewayType = reader.GetEnumValue<ProcessSchemaEventBasedGatewayType>();
					break;
			}
		}

		/// <inheritdoc />
		internal override void InitializeProperties() {
			base.InitializeProperties();
			// A type outside the three listed cases leaves ImageName as the base set it.
			switch (EventGatewayType) {
				case ProcessSchemaEventBasedGatewayType.Parallel:
					ImageName = ParallelEventBasedGatewayImageName;
					break;
				case ProcessSchemaEventBasedGatewayType.Exclusive:
					ImageName = ExclusiveEventBasedGatewayImageName;
					break;
				case ProcessSchemaEventBasedGatewayType.Default:
					ImageName = EventBasedGatewayImageName;
					break;
			}
		}
		#endregion

		#region Methods: Public
		
		/// <inheritdoc />
		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			// The writer receives false as the default for Instantiate and Default as the default
			// for the gateway type.
			writer.WriteValue(InstantiatePropertyName, Instantiate, false);
			writer.WriteValue(EventGatewayTypePropertyName, typeof(ProcessSchemaEventBasedGatewayType), EventGatewayType, ProcessSchemaEventBasedGatewayType.Default);
		}

		/// <inheritdoc />
		public override void WriteUIData(DataWriter writer){
			base.WriteUIData(writer);
			// The non-Default palette is assigned first and replaced only for Default; for
			// example, a Parallel gateway keeps fill (236, 239, 234).
			var fillColor = Color.FromArgb(236, 239, 234);
			var strokeColor = Color.FromArgb(176, 201, 143);
			if (EventGatewayType == ProcessSchemaEventBasedGatewayType.Default) {
				fillColor = Color.FromArgb(234, 239, 243);
				strokeColor = Color.FromArgb(174, 189, 204);
			}
			writer.WriteValue("FillColor", typeof(Color), fillColor, Color.Empty);
			writer.WriteValue("StrokeColor", typeof(Color), strokeColor, Color.Empty);
		}

		/// <inheritdoc />
		public override void WriteUIPropertyData(DataWriter writer, string propertyName) {
			base.WriteUIPropertyData(writer, propertyName);
			// Repeats the palette choice made in WriteUIData, so a color change must be made in
			// both methods.
			var fillColor = Color.FromArgb(236, 239, 234);
			var strokeColor = Color.FromArgb(176, 201, 143);
			if (EventGatewayType == ProcessSchemaEventBasedGatewayType.Default) {
				fillColor = Color.FromArgb(234, 239, 243);
				strokeColor = Color.FromArgb(174, 189, 204);
			}
			switch (propertyName) {
				case "FillColor":
					writer.WriteValue("FillColor", typeof(Color), fillColor, Color.Empty);
					return;
				case "StrokeColor":
					writer.WriteValue("StrokeColor", typeof(Color), strokeColor, Color.Empty);
					return;
				default:
					break;
			}
		}

		/// <inheritdoc />
		public override object Clone() => new ProcessSchemaEventBasedGateway(this);

		#endregion
	}
	#endregion
}
