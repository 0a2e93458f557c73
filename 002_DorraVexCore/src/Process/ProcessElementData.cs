using System;

namespace DorraVex.Core.Process
{
	/// <summary>
	/// Element process data linked to its process and diagram schema.
	/// </summary>
	internal class ProcessElementData : BaseProcessData
	{

		/// <summary>
		/// Process identifier.
		/// </summary>
		public Guid ProcessId { get; set; }

		/// <summary>
		/// Identifier of process element diagram.
		/// SysSchema.UId
		/// </summary>
		public Guid SchemaUId { get; set; }
	}
}
