/*
 * A catch event that adds a Condition string, visible only within this assembly and to subclasses.
 * Clone copies the event through the copy constructor.
 */
namespace DorraVex.Core.Process
{
	#region Class: ProcessSchemaCatchEvent

	public class ProcessSchemaCatchEvent : ProcessSchemaEvent
	{

		#region Constructors: Public

		public ProcessSchemaCatchEvent() {
		}

		public ProcessSchemaCatchEvent(ProcessSchemaCatchEvent source) : base(source) {
		}

		public ProcessSchemaCatchEvent(ProcessSchema processSchema) : base (processSchema) {
			
		}

		#endregion

		#region Properties: Protected

		protected internal string Condition {
			get;
			set;
		}

		#endregion
	
		#region Methods: Public

		public override object Clone() {
			return new ProcessSchemaCatchEvent(this);
		}
		#endregion
	}

	#endregion
}
