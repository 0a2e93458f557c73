/*
 * Defines an embedded sub-process that adds only a localized default caption and a clone built
 * with its copy constructor.
 */
namespace DorraVex.Core.Process
{
	using Common;

	#region Class: ProcessSchemaEmbeddedSubProcess

	public class ProcessSchemaEmbeddedSubProcess : ProcessSchemaSubProcess
	{

		#region Constructors: Public

		public ProcessSchemaEmbeddedSubProcess() { }

		public ProcessSchemaEmbeddedSubProcess(ProcessSchema processSchema) : base(processSchema) {
			// Only the schema-bound constructor assigns this localized caption.
			Caption = new LocalizableString("DorraVex.Core", "ProcessSchemaEmbeddedSubProcess.Caption");
		}

		public ProcessSchemaEmbeddedSubProcess(ProcessSchemaEmbeddedSubProcess source) : base(source) { }
		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public override object Clone() => new ProcessSchemaEmbeddedSubProcess(this);

		#endregion

	}
	#endregion
}
