namespace DorraVex.Core.Process
{
	/// <summary>Drag groups in the node palette. Group names may refer to a single instance or a collection node types.
	/// </summary>
	public static class ProcessDragGroups
	{
		#region Constants: Public

		/// <summary>
		/// These names must match the group names used by the node palette, because groups are
		/// found by string.
		/// </summary>
		public const string LaneSetGroupName = "LaneSet";
		public const string LaneGroupName = "Lane";
		public const string SequenceFlowGroupName = "SequenceFlow";
		public const string AssociationGroupName = "Association";
		public const string EventGroupName = "Event";
		public const string BoundaryEventGroupName = "BoundaryEvent";
		public const string BoundaryNonInterruptingEventGroupName = "BoundaryNonInterruptingEvent";
		/// <summary>
		/// One group name can cover several node types, such as every task kind.
		/// </summary>
		public const string TaskGroupName = "Task";
		public const string DataGroupName = "Data";
		public const string GatewayGroupName = "Gateway";
		public const string GroupGroupName = "Group";
		public const string SubProcessGroupName = "SubProcess";
		public const string EventSubProcessGroupName = "EventSubProcess";
		public const string TextAnnotationGroupName = "TextAnnotation";

		#endregion
	}
}
