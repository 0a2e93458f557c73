namespace DorraVex.Core.Process
{

	#region Enum: ProcessSchemaSequenceFlowVisualType

	/// <summary>
	/// Types of sequential arrow visual display.
	/// </summary>
	public enum ProcessSchemaSequenceFlowVisualType
	{

		/// <summary>
		/// Custom.
		/// </summary>
		Polyline,

		/// <summary>
		/// Automatic.
		/// </summary>
		AutoPolyline,

		/// <summary>
		/// Curve.
		/// </summary>
		Curve
	}

	#endregion
}
