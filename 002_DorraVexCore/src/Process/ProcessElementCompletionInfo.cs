using System;

namespace DorraVex.Core.Process
{
	/// <summary>
	/// Identifies a completed element by its own, its process's and its root process's identifiers.
	/// </summary>
	internal class ProcessElementCompletionInfo
	{

		#region Properties: Public

		/// <summary>
		/// Gets or sets Id of process element.
		/// </summary>
		public Guid ElementUId { get; set; }

		/// <summary>
		/// Gets or sets Id of process.
		/// </summary>
		public Guid ProcessUId { get; set; }

		/// <summary>
		/// Gets or sets Id of root process.
		/// </summary>
		public Guid RootProcessUId { get; set; }
		#endregion

	}
}
