namespace DorraVex.Core.Process
{
	using System;

	#region Class: ProcessSchemaLoopCharacteristics

	/// <summary>
	/// Process schema element meta structure cycles.
	/// </summary>
	[Obsolete("7.16.1 | Class is not in use and will be removed in upcoming releases")]
	public class ProcessSchemaLoopCharacteristics
	{
		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="DorraVex.Core.Process.ProcessSchemaLoopCharacteristics"/> class.
		/// </summary>
		public ProcessSchemaLoopCharacteristics() {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessSchemaLoopCharacteristics"/> class using another <see cref="ProcessSchemaLoopCharacteristics"/>
		/// instance.
		/// </summary>
		/// <param name="source">The source object providing properties initialization.</param>
		public ProcessSchemaLoopCharacteristics(ProcessSchemaLoopCharacteristics source) {
			// LoopCounter is the only state, so this copy is complete.
			LoopCounter = source.LoopCounter;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Gets or sets the iteration counter for a multi-instance task.
		/// </summary>
		public int LoopCounter {
			// A plain auto-property that starts at 0. Any int, including a negative one, is
			// accepted.
			get;
			set;
		}

		#endregion
	}

	#endregion
}
