/*
 * Defines the base for gateway nodes, which the flow-node queries pass through, and makes its UI
 * data always report a rhomb shape.
 */
namespace DorraVex.Core.Process {
	using DorraVex.Common;

	#region Class: ProcessSchemaGateway

	/// <summary>
	/// Creates instance of <see cref="ProcessSchemaGateway" />.
	/// </summary>
	public class ProcessSchemaGateway : ProcessSchemaFlowNode {

		#region Constructors: Public

		public ProcessSchemaGateway() {
		}

		public ProcessSchemaGateway(ProcessSchemaGateway source) : base(source) {
		}

		public ProcessSchemaGateway(ProcessSchema processSchema) : base(processSchema) {
		}

		#endregion

		#region Methods: Public

		public override void WriteUIData(DataWriter writer) {
			base.WriteUIData(writer);
			// Written after the base output, so the rhomb shape is present whatever the base
			// wrote.
			writer.WriteValue("ShapeType", ProcessSchemaEditShapeType.Rhomb.ToString(), string.Empty);
		}

		public override void WriteUIPropertyData(DataWriter writer, string propertyName) {
			base.WriteUIPropertyData(writer, propertyName);
			// The shape is added only when ShapeType is requested; any other property name gets
			// just the base output.
			if (propertyName == "ShapeType") {
				writer.WriteValue("ShapeType", ProcessSchemaEditShapeType.Rhomb.ToString(), string.Empty);
			}
		}

		public override object Clone() {
			return new ProcessSchemaGateway(this);
		}

		#endregion
	}
	#endregion
}
