/*
 * Answers element lookups by UId and by name by delegating them to the wrapped ProcessSchema's
 * FindBaseElementByUId and FindBaseElementByName.
 */
using System;

namespace DorraVex.Core.Process
{
	#region Class: ProcessSchemaBaseElements

	internal class ProcessSchemaBaseElements : BaseProcessSchemaElements<ProcessSchema>
	{

		#region Constructors: Public

		public ProcessSchemaBaseElements(ProcessSchema schema)
			: base (schema) {
		}

		#endregion

		#region Methods: Public

		public override BaseProcessSchemaElement FindByUId(Guid uid) {
			return Schema.FindBaseElementByUId(uid);
		}

		public override BaseProcessSchemaElement FindByName(string name) {
			return Schema.FindBaseElementByName(name);
		}

		#endregion
	}

	#endregion
}
