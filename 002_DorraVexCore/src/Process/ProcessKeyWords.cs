/*
 * Holds the string keys used to name process schema collections and element properties, grouped by
 * the element kind they belong to. The class has only public const fields and no behaviour. C#
 * copies each const value into the calling code at compile time, so changing a string here reaches
 * only callers built against the new value. Several constants share one string, and reading or
 * writing under either name then touches the same key.
 */
namespace DorraVex.Core.Process
{
	/// <summary>
	/// Can be instantiated, but it has no instance members; everything is reached through the const
	/// fields on the type.
	/// </summary>
	public class ProcessKeyWords
	{
		// Свойства коллекций
		public const string ManagerElementUIdName = "ManagerElementUId";
		public const string DefLinkManagerElementUIdName = "DefLinkManagerElementUId";
		public const string DragGroupNamePropertyName = "DragGroupName";

		// Имена коллекций
		public const string ItemsCollectionName = "Items";
		/// <summary>
		/// A prefix rather than a full collection name. "Items".StartsWith("Item") is true, so a
		/// prefix test with this value also matches ItemsCollectionName.
		/// </summary>
		public const string ItemCollectionPrefix = "Item";
		/// <summary>
		/// The value is singular, "SequenceFlow", while the other collection names here are plural;
		/// lookups must use this exact spelling.
		/// </summary>
		public const string SequenceFlowsCollectionName = "SequenceFlow";
		public const string ElementManagerItemsCollectionName = "ElementManagerItems";
		/// <summary>
		/// Same string as FlowElementsPropertyName in the process schema group, so the two
		/// constants name one key.
		/// </summary>
		public const string FlowElementsCollectionName = "FlowElements";
		public const string ContainersCollectionName = "Containers";
		public const string EventsCollectionName = "Events";
		public const string TasksCollectionName = "Tasks";
		public const string ShortcutsCollectionName = "Shortcuts";
		public const string GatewaysCollectionName = "Gateways";
		public const string DataObjectsCollectionName = "DataObjects";
		public const string GroupsCollectionName = "Groups";
		public const string TextAnnotationsCollectionName = "TextAnnotations";
		public const string AssociationsCollectionName = "Associations";
		public const string SubProcessesCollectionName = "SubProcesses";
		public const string EventSubProcessesCollectionName = "EventSubProcesses";
		public const string LaneSetsCollectionName = "LaneSets";
		public const string LanesCollectionName = "Lanes";

		// Общие
		public const string UIdPropertyName = "Id";
		/// <summary>
		/// The constant says UId, but the key it produces is "Id".
		/// </summary>
		public const string CaptionPropertyName = "Caption";
		public const string PositionPropertyName = "Position";
		public const string DirectionPropertyName = "Direction";
		public const string IsExpandedPropertyName = "IsExpanded";
		public const string ToolTipPropertyName = "ToolTip";
		public const string StatisticInfoPropertyName = "StatisticInfo";
		public const string TextPropertyName = "Text";
		public const string SizePropertyName = "Size";

		// Привязка к контейнеру
		public const string ContainerUIdPropertyName = "ContainerUId";
		/// <summary>
		/// ContainerUId, ContainerType and ContainerItemIndex are three separate keys; this class
		/// does not tie them together.
		/// </summary>
		public const string ContainerTypePropertyName = "ContainerType";
		public const string ContainerItemIndexPropertyName = "ContainerItemIndex";

		// Пограничное событие
		public const string IsBoundaryItemPropertyName = "IsBoundaryItem";
		public const string BoundaryItemAlignmentPropertyName = "BoundaryItemAlignment";

		// SequenceFlow
		public const string ConditionExpressionPropertyName = "ConditionExpression";
		public const string SourceRefUIdPropertyName = "SourceRefUId";
		public const string TargetRefUIdPropertyName = "TargetRefUId";
		public const string TargetSequenceFlowPointLocalPositionPropertyName = "TargetSequenceFlowPointLocalPosition";
		/// <summary>
		/// Has the same value as TargetSequenceFlowPointLocalPositionPropertyName, so an
		/// association's target point and a sequence flow's target point are stored under one key.
		/// Changing only one of the two values gives them different keys.
		/// </summary>
		public const string TargetAssociationPointLocalPositionPropertyName = "TargetSequenceFlowPointLocalPosition";
		public const string SourceSequenceFlowPointLocalPositionPropertyName = "SourceSequenceFlowPointLocalPosition";
		/// <summary>
		/// Same value as SourceSequenceFlowPointLocalPositionPropertyName, for the same reason as
		/// the target-point pair above.
		/// </summary>
		public const string SourceAssociationPointLocalPositionPropertyName = "SourceSequenceFlowPointLocalPosition";
		public const string SequenceFlowVisualTypePropertyName = "VisualType";
		/// <summary>
		/// "VisualType" is shared by the sequence-flow and association constants.
		/// "CurveCenterPosition" and "PolylinePointPositions" are shared the same way just below.
		/// </summary>
		public const string AssociationVisualTypePropertyName = "VisualType";
		public const string SequenceFlowFlowTypePropertyName = "FlowType";
		public const string SequenceFlowCurveCenterPositionPropertyName = "CurveCenterPosition";
		public const string AssociationCurveCenterPositionPropertyName = "CurveCenterPosition";
		public const string AssociationPolylinePointPositionsPropertyName = "PolylinePointPositions";
		public const string SequenceFlowPolylinePointPositionsPropertyName = "PolylinePointPositions";
		/// <summary>
		/// These start and end point keys keep the SequenceFlow prefix in their values, unlike the
		/// shared local-position keys above.
		/// </summary>
		public const string SequenceFlowEndPointPositionPropertyName = "SequenceFlowEndPointPosition";
		public const string SequenceFlowStartPointPositionPropertyName = "SequenceFlowStartPointPosition";

		// Event
		public const string ImageUriPropertyName = "ImageUri";
		public const string ShapeTypePropertyName = "ShapeType";
		public const string ShapeBorderTypePropertyName = "ShapeBorderType";
		public const string ShapeBorderStrokeTypePropertyName = "ShapeBorderStrokeType";

		// DataObject
		public const string DataObjectTypePropertyName = "DataObjectType";
		public const string StrokeThicknessPropertyName = "StrokeThickness";
		public const string StrokeColorPropertyName = "StrokeColor";
		public const string FillColorPropertyName = "FillColor";

		// Activity
		public const string LoopMarkerVisiblePropertyName = "LoopMarkerVisible";
		public const string ParallelMarkerVisiblePropertyName = "ParallelMarkerVisible";
		public const string SequentialMarkerVisiblePropertyName = "SequentialMarkerVisible";
		public const string CompensationMarkerVisiblePropertyName = "CompensationMarkerVisible";
		public const string AdHocMarkerVisiblePropertyName = "AdHocMarkerVisible";

		// ServiceTask
		public const string TaskTypePropertyName = "TaskType";

		// Drag
		public const string AllowedDropGroupNamesPropertyName = "AllowedDropGroupNames";
		public const string UnallowedDropGroupNamesPropertyName = "UnallowedDropGroupNames";
		public const string AllowedBoundaryDropGroupNamesPropertyName = "AllowedBoundaryDropGroupNames";
		/// <summary>
		/// One AllowedOutgoing key per target kind. The text annotation key is singular while the
		/// others are plural, and that exact spelling is the key.
		/// </summary>
		public const string AllowedOutgoingSequenceFlowsPropertyName = "AllowedOutgoingSequenceFlows";
		public const string AllowedOutgoingEventsPropertyName = "AllowedOutgoingEvents";
		public const string AllowedOutgoingTasksPropertyName = "AllowedOutgoingTasks";
		public const string AllowedOutgoingGatewaysPropertyName = "AllowedOutgoingGateways";
		public const string AllowedOutgoingSubProcessesPropertyName = "AllowedOutgoingSubProcesses";
		public const string AllowedOutgoingDataObjectsPropertyName = "AllowedOutgoingDataObjects";
		public const string AllowedOutgoingTextAnnotationPropertyName = "AllowedOutgoingTextAnnotation";

		// Boundary event tag
		public const string TriggeredByEventPropertyName = "TriggeredByEvent";

		// Boundary event
		public const string WidthPropertyName = "Width";

		// Schema Manager item keywords
		public const string IsInheritedPropertyName = "IsInherited";
		public const string IsModifiedPropertyName = "IsModified";
		/// <summary>
		/// Schema image keys drop the Schema prefix from their values; for example
		/// SchemaSmallImagePropertyName is stored as "SmallImage".
		/// </summary>
		public const string SchemaSmallImagePropertyName = "SmallImage";
		public const string SchemaLargeImagePropertyName = "LargeImage";
		public const string SchemaNotificationImagePropertyName = "NotificationImage";
		public const string SchemaMainLargeImagePropertyName = "MainLargeImage";
		public const string SchemaLargeSvgImagePropertyName = "LargeSvgImage";
		public const string SchemaSmallSvgImagePropertyName = "SmallSvgImage";
		public const string SchemaTitleSvgImagePropertyName = "TitleSvgImage";
		public const string SchemaDcmSmallSvgImagePropertyName = "DcmSmallSvgImage";

		public const string HasParametersEditPagePropertyName = "HasParametersEditPage";
		public const string HasSourceCodePropertyName = "HasSourceCode";

		// ScriptTask
		public const string AfterActivitySaveScriptPropertyName = "AfterActivitySaveScript";
		public const string MaxLoopCountPropertyName = "MaxLoopCount";

		// Process schema
		public const string InstanceUIdPropertyName = "InstanceUId";
		public const string SchemaUIdPropertyName = "SchemaUId";
		public const string CreatedInSchemaUIdPropertyName = "CreatedInSchemaUId";
		public const string OwnerUIdPropertyName = "OwnerUId";
		public const string SchemaManagerNamePropertyName = "SchemaManagerName";
		public const string ActivatedEventsPropertyName = "ActivatedEvents";
		/// <summary>
		/// "Name" is a separate key from "Caption" in the common group, so the two are not
		/// interchangeable.
		/// </summary>
		public const string NamePropertyName = "Name";
		public const string StatusPropertyName = "Status";
		public const string ThrowEventsPropertyName = "ThrowEvents";
		/// <summary>
		/// Same value as FlowElementsCollectionName.
		/// </summary>
		public const string FlowElementsPropertyName = "FlowElements";
		public const string IsExecutedPropertyName = "IsExecuted";
		public const string SchemaElementUIdPropertyName = "SchemaElementUId";
		public const string SerializeToDBPropertyName = "SerializeToDB";
		public const string SerializeToMemoryPropertyName = "SerializeToMemory";
		public const string IsLoggingPropertyName = "IsLogging";
		public const string ExecutionContextPropertyName = "ExecutionContext";
		public const string ExecutionDataPropertyName = "ExecutionData";
		public const string IsUserTaskPropertyName = "IsUserTask";
		public const string IsPartialPropertyName = "IsPartial";

	}
}
