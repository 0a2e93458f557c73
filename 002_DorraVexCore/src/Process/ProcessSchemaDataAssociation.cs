namespace DorraVex.Core.Process
{
	#region Using Directives:

	using DorraVex.Common;

	#endregion

	/// <summary>
	/// Process data association schema.
	/// </summary>
	public class ProcessSchemaDataAssociation : ProcessSchemaSequenceFlow
	{
		#region Constructors: Public

		/// <summary>
		/// Initializes process data association schema.
		/// </summary>
		public ProcessSchemaDataAssociation() : base() {
			// The parameterless constructor sets the flow type itself, while the schema
			// constructor passes Data to the base.
			FlowType = ProcessSchemaEditSequenceFlowType.Data;
		}

		/// <summary>
		/// Initializes process data association schema.
		/// </summary>
		public ProcessSchemaDataAssociation(ProcessSchema processSchema)
			: base(processSchema, ProcessSchemaEditSequenceFlowType.Data) {
		}

		/// <summary>
		/// Initializes process data association schema from another object.
		/// </summary>
		/// <param name="source">Process data association schema.</param>
		public ProcessSchemaDataAssociation(ProcessSchemaSequenceFlow source)
			: base(source) {
		}

		#endregion
	}
}
