/*
 * Fills a process schema with starter content. GenerateDefaultEventHandlerSchema turns each
 * argument of a design-mode event into a schema parameter, then builds one lane set holding one
 * lane, with a start event joined to a terminate event by a single sequence flow.
 * GenerateEventHandler instead adds a new lane to the schema's first non-inherited lane set,
 * creating that set if there is none. In the lane it places an event subprocess started by a
 * message event named after the event, which leads to either a message event thrown to the base or
 * a script task. Both methods only add content and leave existing elements in place.
 */
namespace DorraVex.Core.Process
{
	#region Using Directives:

	using System;
	using System.Drawing;
	using DorraVex.Common;
	using DorraVex.Core.Process.Configuration;

	#endregion

	/// <summary>
	/// Class for generating process schema content.
	/// </summary>
	internal class ProcessSchemaContentGenerator
	{
		#region Constants: Private

		/// <summary>
		/// Lane size used by the default handler layout; the terminate event's X is derived from
		/// this width and from InitialFlowElementXPosition, so changing either moves it.
		/// </summary>
		private const int LaneWidth = 700;

		private const int LaneHeight = 400;

		private const int InitialFlowElementXPosition = 50;

		private const int RootInitialFlowElementYPosition = 184;

		#endregion

		#region Methods: Public

		/// <summary>
		/// Generates default event handler schema.
		/// </summary>
		/// <param name="processSchema">Process schema.</param>
		/// <param name="userConnection">User connection.</param>
		/// <param name="eventDescriptor">Design mode event descriptor.</param>
		public virtual void GenerateDefaultEventHandlerSchema(ProcessSchema processSchema,
				DesignModeEventDescriptor eventDescriptor, UserConnection userConnection) {
			DataValueTypeManager dataValueTypeManager = userConnection.DataValueTypeManager;
			processSchema.SerializeToDB = true;
			processSchema.SerializeToMemory = true;
			foreach (DesignModeEventArgumentDescriptor argument in eventDescriptor.Arguments) {
				DataValueType dataValueType =
					dataValueTypeManager.FindDataValueTypeByType(argument.PropertyInfo.PropertyType);
				// When no registered type matches the argument's property type, the "Object" type
				// instance is fetched and its ValueType is set to that property type, so every
				// argument still yields a typed parameter.
				if (dataValueType == null) {
					var objectDataValueType = (ObjectDataValueType)dataValueTypeManager.GetInstanceByName("Object");
					objectDataValueType.ValueType = argument.PropertyInfo.PropertyType;
					dataValueType = objectDataValueType;
				}

				// Each parameter gets a fresh UId and the argument's name, but all of them share
				// the same caption resource key.
				processSchema.Parameters.Add(new ProcessSchemaParameter(processSchema.SchemaManagerProvider) {
					UId = Guid.NewGuid(),
					Name = argument.Name,
					Caption = new LocalizableString("DorraVex.Core", $"ProcessSchemaParameter.Caption"),
					DataValueType = dataValueType
				});
			}
			Guid laneSetUId = Guid.NewGuid();
			var laneSet = new ProcessSchemaLaneSet(processSchema) {
				UId = laneSetUId,
				IsExpanded = true,
				DragGroupName = "LaneSet",
				ManagerItemUId = ProcessSchemaElementManager.LaneSetUId,
			};
			processSchema.LaneSets.Add(laneSet);
			// CreatedInSchemaUId is filled only if it is still empty after the element joins its
			// collection, so any value already present is kept; the same check repeats for the
			// lane, both events and the flow.
			if (laneSet.CreatedInSchemaUId.Equals(Guid.Empty)) {
				laneSet.CreatedInSchemaUId = processSchema.UId;
			}
			Guid laneUId = Guid.NewGuid();
			var lane = new ProcessSchemaLane(processSchema) {
				UId = laneUId,
				ContainerUId = laneSetUId,
				Size = new Size(LaneWidth, LaneHeight),
				IsExpanded = true,
				DragGroupName = "Lane",
				ManagerItemUId = ProcessSchemaElementManager.LaneUId,
			};
			// Default user contexts are assigned only to lanes of non-embedded schemas.
			if (!processSchema.IsEmbedded) {
				lane.AssignDefaultUserContexts(userConnection);
			}
			laneSet.Lanes.Add(lane);
			if (lane.CreatedInSchemaUId.Equals(Guid.Empty)) {
				lane.CreatedInSchemaUId = processSchema.UId;
			}
			Guid startEventUId = Guid.NewGuid();
			var startEvent = new ProcessSchemaStartEvent(processSchema) {
				UId = startEventUId,
				ContainerUId = laneUId,
				Position = new Point(InitialFlowElementXPosition,
					RootInitialFlowElementYPosition),
				DragGroupName = "Event",
				ManagerItemUId = ProcessSchemaElementManager.StartEventUId
			};
			// InitializeProperties runs on the start event before it is added; the terminate event
			// is added without it.
			startEvent.InitializeProperties();
			processSchema.FlowElements.Add(startEvent);
			if (startEvent.CreatedInSchemaUId.Equals(Guid.Empty)) {
				startEvent.CreatedInSchemaUId = processSchema.UId;
			}
			Guid terminateEventUId = Guid.NewGuid();
			// Worked example: with a lane width of 700 and the start event at X 50, the terminate
			// event lands at 700 - 50 * 2 = 600, on the same Y of 184.
			var terminateEvent = new ProcessSchemaTerminateEvent(processSchema) {
				UId = terminateEventUId,
				ContainerUId = laneUId,
				Position = new Point(lane.Size.Width
					- (startEvent.Position.X * 2), RootInitialFlowElementYPosition),
				DragGroupName = "Event",
				ManagerItemUId = ProcessSchemaElementManager.TerminateEventUId
			};
			processSchema.FlowElements.Add(terminateEvent);
			if (terminateEvent.CreatedInSchemaUId.Equals(Guid.Empty)) {
				terminateEvent.CreatedInSchemaUId = processSchema.UId;
			}
			// The flow refers to both events only by the UIds captured when they were created.
			var sequenceFlow = new ProcessSchemaSequenceFlow(processSchema, ProcessSchemaEditSequenceFlowType.Sequence) {
				UId = Guid.NewGuid(),
				SourceRefUId = startEventUId,
				SourceSequenceFlowPointLocalPosition = new Point(1, 0),
				TargetRefUId = terminateEventUId,
				TargetSequenceFlowPointLocalPosition = new Point(-1, 0),
				DragGroupName = "SequenceFlow",
				ManagerItemUId = ProcessSchemaElementManager.SequenceFlowUId,
				Name = null
			};
			processSchema.FlowElements.Add(sequenceFlow);
			if (sequenceFlow.CreatedInSchemaUId.Equals(Guid.Empty)) {
				sequenceFlow.CreatedInSchemaUId = processSchema.UId;
			}
		}

		/// <summary>
		/// Generates not default event handler schema.
		/// </summary>
		/// <param name="processSchema">Process schema.</param>
		/// <param name="eventName">Event name.</param>
		/// <param name="isOverride">Sets whether this event handler is overrided or not.</param>
		public virtual void GenerateEventHandler(ProcessSchema processSchema, string eventName, bool isOverride) {
			// The first lane set not marked inherited is reused, and Guid.Empty remains as the
			// sign that none was found.
			var laneSetUId = Guid.Empty;
			foreach (ProcessSchemaLaneSet laneSet in processSchema.LaneSets) {
				if (!laneSet.IsInherited) {
					laneSetUId = laneSet.UId;
					break;
				}
			}
			// The new lane set is attached through AddToProcessSchema instead of a direct
			// LaneSets.Add, and its UId is used from here on.
			if (Guid.Empty.Equals(laneSetUId)) {
				var laneSet = new ProcessSchemaLaneSet(processSchema) {
					UId = Guid.NewGuid(),
					IsExpanded = true,
					DragGroupName = "LaneSet",
					CreatedInSchemaUId = processSchema.UId,
					ManagerItemUId = ProcessSchemaElementManager.LaneSetUId,
				};
				laneSet.AddToProcessSchema();
				laneSetUId = laneSet.UId;
			}
			ProcessSchemaLane lane = new ProcessSchemaLane(processSchema) {
				UId = Guid.NewGuid(),
				ContainerUId = laneSetUId,
				IsExpanded = true,
				DragGroupName = "Lane",
				CreatedInSchemaUId = processSchema.UId,
				ManagerItemUId = ProcessSchemaElementManager.LaneUId,
			};
			// Looking the set up again by UId covers both the reused and the newly attached set;
			// this lane gets no explicit size.
			processSchema.LaneSets.GetByUId(laneSetUId).Lanes.Add(lane);
			// The subprocess is item 0 of the new lane, 150 by 100 at (36, 10); the elements
			// inside it go into its own FlowElements, not the schema's.
			var eventSubProcess = new ProcessSchemaEventSubProcess(processSchema) {
				UId = Guid.NewGuid(),
				IsForCompensation = false,
				IsExpanded = true,
				Size = new Size(150, 100),
				Position = new Point(36, 10),
				ContainerUId = lane.UId,
				ContainerItemIndex = 0,
				DragGroupName = "EventSubProcess",
				ManagerItemUId = ProcessSchemaElementManager.EventSubProcessUId,
				CreatedInSchemaUId = processSchema.UId
			};
			processSchema.FlowElements.Add(eventSubProcess);
			var startMessageEvent = new ProcessSchemaStartMessageEvent(processSchema) {
				UId = Guid.NewGuid(),
				Message = eventName,
				IsInterrupting = false,
				Position = new Point(14, 49),
				ContainerUId = eventSubProcess.UId,
				DragGroupName = "Event",
				ManagerItemUId = ProcessSchemaElementManager.StartMessageEventUId,
				CreatedInSchemaUId = processSchema.UId
			};
			startMessageEvent.InitializeProperties();
			eventSubProcess.FlowElements.Add(startMessageEvent);
			ProcessSchemaFlowElement scriptTask;
			// With isOverride the second element rethrows the same message with ThrowToBase set;
			// otherwise it is a script task whose body returns true. Either way scriptTask holds
			// it, so the flow below can target it.
			if (isOverride) {
				scriptTask = new ProcessSchemaIntermediateThrowMessageEvent(processSchema) {
					UId = Guid.NewGuid(),
					Message = eventName,
					ThrowToBase = true,
					Position = new Point(75, 50),
					ContainerUId = eventSubProcess.UId,
					DragGroupName = "Event",
					ManagerItemUId = ProcessSchemaElementManager.IntermediateThrowMessageEventUId,
					CreatedInSchemaUId = processSchema.UId
				};
				scriptTask.InitializeProperties();
				eventSubProcess.FlowElements.Add(scriptTask);
			} else {
				scriptTask = new ProcessSchemaScriptTask(processSchema) {
					UId = Guid.NewGuid(),
					Body = "return true;",
					Position = new Point(77, 35),
					ContainerUId = eventSubProcess.UId,
					DragGroupName = "Task",
					ManagerItemUId = ProcessSchemaElementManager.ScriptTaskUId,
					CreatedInSchemaUId = processSchema.UId
				};
				eventSubProcess.FlowElements.Add(scriptTask);
			}
			// Unlike the two elements it joins, this flow is added to the schema's FlowElements;
			// the stroke color is given as a raw ARGB integer.
			var sequenceFlow = new ProcessSchemaSequenceFlow(processSchema, ProcessSchemaEditSequenceFlowType.Sequence) {
				UId = Guid.NewGuid(),
				SourceRefUId = startMessageEvent.UId,
				TargetRefUId = scriptTask.UId,
				FlowType = ProcessSchemaEditSequenceFlowType.Sequence,
				StrokeColor = Color.FromArgb(-7105128),
				VisualType = ProcessSchemaSequenceFlowVisualType.Polyline,
				CurveCenterPosition = new Point(380, 188),
				ContainerItemIndex = 0,
				DragGroupName = "SequenceFlow",
				ManagerItemUId = ProcessSchemaElementManager.SequenceFlowUId,
				CreatedInSchemaUId = processSchema.UId,
				Name = null
			};
			processSchema.FlowElements.Add(sequenceFlow);
		}

		#endregion
	}
}
