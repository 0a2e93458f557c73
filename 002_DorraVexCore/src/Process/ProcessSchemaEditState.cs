namespace DorraVex.Core.Process
{
	/// <summary>
	/// Graphic schema modification states. 
	/// </summary>
	public enum ProcessSchemaEditState
	{
		/// <summary>
		/// Selection mode.
		/// </summary>
		Selecting,

		/// <summary>
		/// Zoom-in selection mode.
		/// </summary>
		ZoomInSelecting,

		/// <summary>
		/// Horizontal shift mode.
		/// </summary>
		HorizontalShift,

		/// <summary>
		/// Vertical shift mode.
		/// </summary>
		VerticalShift,

		/// <summary>
		/// Add sequential arrow mode.
		/// </summary>
		AddSequenceFlow,

		/// <summary>
		/// Add task mode.
		/// </summary>
		AddTask,

		/// <summary>
		/// Add event mode.
		/// </summary>
		AddEvent,

		/// <summary>
		/// Add gateway mode.
		/// </summary>
		AddGateway,

		/// <summary>
		/// Add group mode.
		/// </summary>
		AddGroup,

		/// <summary>
		/// Add lane set mode.
		/// </summary>
		AddLaneSet,

		/// <summary>
		/// Add lane mode.
		/// </summary>
		AddLane,

		/// <summary>
		/// Add inline process mode.
		/// </summary>
		AddSubProcess,

		/// <summary>
		/// Add event inline process mode.
		/// </summary>
		AddEventSubProcess,

		/// <summary>
		/// Add data object mode.
		/// </summary>
		AddDataObject,

		/// <summary>
		/// Add text annotation mode.
		/// </summary>
		AddTextAnnotation,

		/// <summary>
		/// Add association mode.
		/// </summary>
		AddAssociation,

		/// <summary>
		/// Add parameter mode.
		/// </summary>
		AddParameter
	}
}
