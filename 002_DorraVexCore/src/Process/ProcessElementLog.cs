/*
 * A log record for one process element, adding its process, type, schema element and iterator
 * position to the base log fields.
 */
using DorraVex.Common;
using System;

namespace DorraVex.Core.Process
{
	internal class ProcessElementLog : BaseProcessElementLog
	{
		#region Properties: Public

		public Guid SysProcessId {
			get;
			set;
		}

		public string Type {
			get;
			set;
		}

		public Guid SchemaElementUId {
			get;
			set;
		}

		public Guid IteratorElementUId {
			get;
			set;
		}

		public int IterationNumber {
			get;
			set;
		}
		#endregion
	}
}
