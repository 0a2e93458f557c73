namespace DorraVex.Core.Process
{

	#region Enum: ProcessSchemaContainerType

	/// <summary>
	/// Container types.
	/// </summary>
	public enum ProcessSchemaContainerType
	{


		/// <summary>
		/// Flow node.
		/// </summary>
		FlowNode,

		/// <summary>
		/// Pool.
		/// </summary>
		Pool,

		/// <summary>
		/// Lane.
		/// </summary>
		Lane,

		/// <summary>
		/// Group.
		/// </summary>
		Group,

		/// <summary>
		/// Sub process.
		/// </summary>
		SubProcess,

	}

	#endregion
}
