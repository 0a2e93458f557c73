/*
 * Models a connection between two flow nodes of a process schema, holding the source and target as
 * UIds and resolving the node objects lazily through ProcessSchema.GetBaseElementByUId. Setting
 * either UId moves the flow between the nodes' Outgoings or Incomings lists, and the metadata
 * reader, UI reader and AddToProcessSchema(dictionary) all assign through those setters. Metadata
 * is written and read under short "CI" keys, while UI data uses full property names. The
 * collection class gives inserted flows the parent ProcessSchema and clears ParentMetaSchema on
 * removal. Copy constructors build new objects, and a loop characteristics class carries two plain
 * values.
 */
namespace DorraVex.Core.Process
{
	#region Using Directives

	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Drawing;

	using DorraVex.Common;

	#endregion

	#region Class: ProcessSchemaSequenceFlow

	/// <exclude/>
	[MetaType("{1954FE5C-69C6-4f08-A0C8-56D272542CED}")]
	[DesignModeClass(ResourceManager = "DorraVex.Core", DefNamePrefix = "SequenceFlow", DefCaptionPrefix = "")]
	[DesignModeGroup(Name = "Behaviour", Position = 3)]
	[DesignModeProperty(Name = "SourceRefUId", UsageType = DesignModeUsageType.NotVisible, MetaPropertyName = SourceRefUIdPropertyName)]
	[DesignModeProperty(Name = "TargetRefUId", UsageType = DesignModeUsageType.NotVisible, MetaPropertyName = TargetRefUIdPropertyName)]
	[DesignModeProperty(Name = "ConditionExpression", UsageType = DesignModeUsageType.None, MetaPropertyName = ConditionExpressionPropertyName)]
	[DesignModeProperty(Name = "FlowType", IsReadOnly = true, UsageType = DesignModeUsageType.None, MetaPropertyName = FlowTypePropertyName)]
	[DesignModeProperty(Name = "StrokeColor", MetaPropertyName = StrokeColorPropertyName, UsageType = DesignModeUsageType.None)]
	[DesignModeProperty(Name = "VisualType", IsReadOnly = true, UsageType = DesignModeUsageType.None, MetaPropertyName = VisualTypePropertyName)]
	[DesignModeProperty(Name = "SourceSequenceFlowPointLocalPosition", UsageType = DesignModeUsageType.NotVisible, MetaPropertyName = SourceSequenceFlowPointLocalPositionPropertyName)]
	[DesignModeProperty(Name = "SequenceFlowStartPointPosition", UsageType = DesignModeUsageType.NotVisible, MetaPropertyName = SequenceFlowStartPointPositionPropertyName)]
	[DesignModeProperty(Name = "SequenceFlowEndPointPosition", UsageType = DesignModeUsageType.NotVisible, MetaPropertyName = SequenceFlowEndPointPositionPropertyName)]
	[DesignModeProperty(Name = "TargetSequenceFlowPointLocalPosition", UsageType = DesignModeUsageType.NotVisible, MetaPropertyName = TargetSequenceFlowPointLocalPositionPropertyName)]
	[DesignModeProperty(Name = "CurveCenterPosition", UsageType = DesignModeUsageType.None, MetaPropertyName = CurveCenterPositionPropertyName)]
	[DesignModeProperty(Name = "PolylinePointPositions", UsageType = DesignModeUsageType.NotVisible, MetaPropertyName = PolylinePointPositionsPropertyName)]
	public class ProcessSchemaSequenceFlow : ProcessSchemaFlowElement
	{

		#region Constants: Private

		// Short keys used in metadata. ApplyMetaDataValue and WriteMetaData must use the same key
		// for each property, or saved values will not load back.
		private const string SourceRefUIdPropertyName = "CI1";
		private const string TargetRefUIdPropertyName = "CI2";
		private const string ConditionExpressionPropertyName = "CI3";
		private const string FlowTypePropertyName = "CI4";
		private const string StrokeColorPropertyName = "CI5";
		private const string VisualTypePropertyName = "CI6";
		private const string SourceSequenceFlowPointLocalPositionPropertyName = "CI7";
		private const string TargetSequenceFlowPointLocalPositionPropertyName = "CI8";
		private const string CurveCenterPositionPropertyName = "CI9";
		private const string PolylinePointPositionsPropertyName = "CI10";
		private const string SequenceFlowStartPointPositionPropertyName = "CI11";
		private const string SequenceFlowEndPointPositionPropertyName = "CI12";

		#endregion

		#region Fields: Private

		// Cache flag for SourceRef. It is true once the node has been resolved or set, including
		// when the result is null, and the SourceRefUId setter clears it.
		private bool _isSourceRefInitialized;
		private ProcessSchemaFlowNode _sourceRef;
		private Guid _sourceRefUId;

		private bool _isTargetRefInitialized;
		private ProcessSchemaFlowNode _targetRef;
		private Guid _targetRefUId;
		private Collection<Point> _polylinePointPositions;

		// Default stroke colour. WriteMetaData and WriteUIData use the same ARGB value as their
		// default argument, so a change here should be made there too.
		private Color _strokeColor = Color.FromArgb(255, 147, 149, 152);

		#endregion

		#region Constructors: Public


		public ProcessSchemaSequenceFlow() {
			Initialize();
		}

		// FlowType is assigned before Initialize, and Initialize only touches BpmnElementName and
		// IsSequenceFlow, so the given type is kept.
		public ProcessSchemaSequenceFlow(ProcessSchema processSchema, ProcessSchemaEditSequenceFlowType flowType) : base(processSchema) {
			FlowType = flowType;
			Initialize();
		}

		// The UId fields are copied directly, not through the setters, so the copy is not added to
		// any node's Outgoings or Incomings. SourceRef and TargetRef are resolved later against
		// the copy's own ProcessSchema.
		public ProcessSchemaSequenceFlow(ProcessSchemaSequenceFlow source) : base(source) {
			_sourceRefUId = source.SourceRefUId;
			_targetRefUId = source.TargetRefUId;
			ConditionExpression = source.ConditionExpression;
			FlowType = source.FlowType;
			StrokeColor = source.StrokeColor;
			VisualType = source.VisualType;
			SourceSequenceFlowPointLocalPosition = source.SourceSequenceFlowPointLocalPosition;
			TargetSequenceFlowPointLocalPosition = source.TargetSequenceFlowPointLocalPosition;
			SequenceFlowStartPointPosition = source.SequenceFlowStartPointPosition;
			SequenceFlowEndPointPosition = source.SequenceFlowEndPointPosition;
			CurveCenterPosition = source.CurveCenterPosition;
			// Points are copied into a new list, so adding or removing points on the copy leaves
			// the source's collection unchanged.
			_polylinePointPositions = new Collection<Point>(new List<Point>(source.PolylinePointPositions));
			Initialize();
		}

		#endregion



		#region Properties: Public

		[MetaTypeProperty("{9F005712-485D-4ce2-92DC-34F656062C63}")]
		public string ConditionExpression { get; set; }

		public ProcessSchemaFlowNode SourceRef {
			get {
				if (_isSourceRefInitialized) {
					return _sourceRef;
				}
				// Guid.Empty short-circuits to null without a lookup. Otherwise the element is
				// fetched by UId and cast to ProcessSchemaFlowNode, and the result is cached until
				// SourceRefUId changes.
				_sourceRef = Guid.Empty.Equals(SourceRefUId) ? null : (ProcessSchemaFlowNode)ProcessSchema.GetBaseElementByUId(SourceRefUId);
				_isSourceRefInitialized = true;
				return _sourceRef;
			}
			set {
				// Assigning the already cached node is a no-op. This setter updates only the UId
				// field and the cache; it does not touch the node's Outgoings list, unlike the
				// SourceRefUId setter.
				if (_isSourceRefInitialized && _sourceRef == value) {
					return;
				}
				_sourceRef = value;
				_sourceRefUId = _sourceRef == null ? Guid.Empty : _sourceRef.UId;
				_isSourceRefInitialized = true;
			}
		}

		[MetaTypeProperty("{5B066ADD-6D07-4909-ABDE-7E2C24E1AB35}")]
		public Guid SourceRefUId {
			get { return _sourceRefUId; }
			set {
				// An unchanged UId returns early, so the flow is not removed from and re-added to
				// the same node's Outgoings.
				if (Equals(_sourceRefUId, value)) {
					return;
				}
				// The flow leaves the old source's Outgoings before the field changes, because the
				// lookup needs the old UId.
				if (!Guid.Empty.Equals(_sourceRefUId)) {
					((ProcessSchemaFlowNode)ProcessSchema.GetBaseElementByUId(SourceRefUId)).Outgoings.Remove(this);
				}
				_sourceRefUId = value;
				// Clearing the cache makes the next SourceRef read resolve the new UId.
				_isSourceRefInitialized = false;
				_sourceRef = null;
				// With Guid.Empty the flow stays detached. For example, setting Empty on a flow
				// whose source is node A only removes it from A.Outgoings.
				if (_sourceRefUId.Equals(Guid.Empty)) {
					return;
				}
				((ProcessSchemaFlowNode)ProcessSchema.GetBaseElementByUId(_sourceRefUId)).Outgoings.Add(this);
			}
		}

		public ProcessSchemaFlowNode TargetRef {
			get {
				if (_isTargetRefInitialized) {
					return _targetRef;
				}
				// Same lazy resolution as SourceRef, using TargetRefUId.
				_targetRef = Guid.Empty.Equals(TargetRefUId) ? null : (ProcessSchemaFlowNode)ProcessSchema.GetBaseElementByUId(TargetRefUId);
				_isTargetRefInitialized = true;
				return _targetRef;
			}
			set {
				// Like the SourceRef setter, this updates only the UId field and the cache, not
				// the node's Incomings.
				if (_isTargetRefInitialized && _targetRef == value) {
					return;
				}
				_targetRef = value;
				_targetRefUId = _targetRef == null ? Guid.Empty : _targetRef.UId;
				_isTargetRefInitialized = true;
			}
		}

		[MetaTypeProperty("{05989D9B-1751-465f-A6FD-7E91EC3AB5D4}")]
		public Guid TargetRefUId {
			get { return _targetRefUId; }
			set {
				if (Equals(_targetRefUId, value)) {
					return;
				}
				// The flow is removed from the previous target's Incomings before the new UId is
				// stored.
				if (!Guid.Empty.Equals(_targetRefUId)) {
					((ProcessSchemaFlowNode)ProcessSchema.GetBaseElementByUId(_targetRefUId)).Incomings.Remove(this);
				}
				_targetRefUId = value;
				_isTargetRefInitialized = false;
				_targetRef = null;
				// For a non-empty UId the flow is then added to the new target's Incomings, so the
				// target's list follows this property.
				if (_targetRefUId.Equals(Guid.Empty)) {
					return;
				}
				((ProcessSchemaFlowNode)ProcessSchema.GetBaseElementByUId(_targetRefUId)).Incomings.Add(this);
			}
		}

		[MetaTypeProperty("{2F4EC433-ED9E-40d2-A410-1C7E42A75EFA}")]
		public ProcessSchemaEditSequenceFlowType FlowType { get; set; }

		[MetaTypeProperty("{B71B96BF-4F2B-41c9-99F6-A058D089FBCE}")]
		public Color StrokeColor {
			get { return _strokeColor; }
			set { _strokeColor = value; }
		}

		[MetaTypeProperty("{523BCBC3-415D-4a2b-A3CE-C910E15806D2}")]
		public ProcessSchemaSequenceFlowVisualType VisualType { get; set; }

		[MetaTypeProperty("{AB5D48A5-035A-4c27-8323-D0F6D9C53FD9}")]
		public Point SourceSequenceFlowPointLocalPosition { get; set; }

		[MetaTypeProperty("{082C042D-CCA6-4296-A449-688D3C85B5C8}")]
		public Point TargetSequenceFlowPointLocalPosition { get; set; }

		[MetaTypeProperty("{1BC1496A-B153-4B84-9E48-3A7294D021EF}")]
		public Point SequenceFlowStartPointPosition { get; set; }

		[MetaTypeProperty("{9242F6D1-8797-438D-AD2D-1227E89418B8}")]
		public Point SequenceFlowEndPointPosition { get; set; }

		[MetaTypeProperty("{9E76D2AB-47BA-48a7-A592-2CA230B3E956}")]
		public Point CurveCenterPosition { get; set; }

		[MetaTypeProperty("{ECB895BA-0CF1-4906-BCD1-FA206EC221EF}")]
		public Collection<Point> PolylinePointPositions {
			get {
				// Created on first read, so callers never get null. Reading this property
				// allocates an empty collection, which is why HasPolylinePointPositions checks the
				// field instead.
				return _polylinePointPositions ?? (_polylinePointPositions = new Collection<Point>());
			}
		}

		public bool HasPolylinePointPositions {
			get {
				// Checks the field directly, so asking whether points exist does not create a
				// collection.
				return _polylinePointPositions != null && _polylinePointPositions.Count > 0;
			}
		}

		#endregion

		#region Methods: Private

		private void Initialize() {
			// Every constructor calls this last to mark the element as a sequence flow with BPMN
			// name "SF".
			BpmnElementName = "SF";
			IsSequenceFlow = true;
		}

		#endregion

		#region Methods: Protected

		// A sequence flow reports an empty container type.
		protected override string GetContainerType() {
			return string.Empty;
		}

		protected override void ApplyMetaDataValue(DataReader reader) {
			// The base class handles its own keys first, and then the current key is matched
			// against this class's keys; keys that do not match are left alone here.
			base.ApplyMetaDataValue(reader);
			string propertyName = reader.CurrentName;
			switch (propertyName) {
				case SourceRefUIdPropertyName:
					// Assigning through the setter also attaches the flow to the new source's
					// Outgoings, so loading a schema builds the node links.
					SourceRefUId = reader.GetGuidValue();
					break;
				case TargetRefUIdPropertyName:
					TargetRefUId = reader.GetGuidValue();
					break;
				case ConditionExpressionPropertyName:
					ConditionExpression = reader.GetStringValue();
					break;
				case FlowTypePropertyName:
					FlowType = reader.GetEnumValue<ProcessSchemaEditSequenceFlowType>();
					break;
				case StrokeColorPropertyName:
					StrokeColor = reader.GetValue<Color>();
					break;
				case VisualTypePropertyName:
					VisualType = reader.GetEnumValue<ProcessSchemaSequenceFlowVisualType>();
					break;
				case SourceSequenceFlowPointLocalPositionPropertyName:
					SourceSequenceFlowPointLocalPosition = reader.GetValue<Point>();
					break;
				case TargetSequenceFlowPointLocalPositionPropertyName:
					TargetSequenceFlowPointLocalPosition = reader.GetValue<Point>();
					break;
				case SequenceFlowStartPointPositionPropertyName:
					SequenceFlowStartPointPosition = reader.GetValue<Point>();
					break;
				case SequenceFlowEndPointPositionPropertyName:
					SequenceFlowEndPointPosition = reader.GetValue<Point>();
					break;
				case CurveCenterPositionPropertyName:
					CurveCenterPosition = reader.GetValue<Point>();
					break;
				case PolylinePointPositionsPropertyName:
					// Polyline points are stored as a nested object, as written by WriteMetaData.
					// ReadInto steps inside it, and ReadOut returns the reader to the outer level.
					// The loaded collection replaces the field as a whole.
					reader.ReadInto();
					_polylinePointPositions = reader.GetValue<Collection<Point>>();
					reader.ReadOut();
					break;
			}
		}

		// UI data uses full property names. ConditionExpression, FlowType, StrokeColor and
		// VisualType are written to UI data but are not read back here.
		protected override void ApplyUIDataValue(DataReader reader) {
			base.ApplyUIDataValue(reader);
			string propertyName = reader.CurrentName;
			switch (propertyName) {
				case "SourceRefUId":
					SourceRefUId = reader.GetGuidValue();
					break;
				case "TargetRefUId":
					TargetRefUId = reader.GetGuidValue();
					break;
				case "SourceSequenceFlowPointLocalPosition":
					SourceSequenceFlowPointLocalPosition = reader.GetValue<Point>();
					break;
				case "TargetSequenceFlowPointLocalPosition":
					TargetSequenceFlowPointLocalPosition = reader.GetValue<Point>();
					break;
				case "SequenceFlowStartPointPosition":
					SequenceFlowStartPointPosition = reader.GetValue<Point>();
					break;
				case "SequenceFlowEndPointPosition":
					SequenceFlowEndPointPosition = reader.GetValue<Point>();
					break;
				case "CurveCenterPosition":
					CurveCenterPosition = reader.GetValue<Point>();
					break;
				case "PolylinePointPositions":
					reader.ReadInto();
					_polylinePointPositions = reader.GetValue<Collection<Point>>();
					reader.ReadOut();
					break;
				case "ContainerUId":
					// The incoming value is not read; any "ContainerUId" entry resets the
					// container to Guid.Empty.
					ContainerUId = Guid.Empty;
					break;
			}
		}

		#endregion

		#region Methods: Internal

		internal override SequenceFlow CreateSequenceFlowElement(FlowSchema flowSchema) {
			// Throws for a null flowSchema before anything is created.
			ValidateUtilities.CheckArgumentNull(flowSchema, "flowSchema");
			// The runtime flow keeps this element's UId and Name and refers to its endpoints only
			// by UId.
			var result = flowSchema.CreateSequenceFlow(UId, Name);
			result.TargetFlowElementUId = TargetRefUId;
			result.SourceFlowElementUId = SourceRefUId;
			return result;
		}

		#endregion

		#region Methods: Public

		/// <exclude/>
		public override void AddToProcessSchema() {
			ProcessSchema.FlowElements.Add(this);
		}

		// Only "SourceRefUId" and "TargetRefUId" are handled, matched ordinally and so
		// case-sensitively. A null value detaches that end, and a value that is not a Guid is
		// ignored. For example, {"TargetRefUId": null} removes the flow from its current target's
		// Incomings before the flow is added to FlowElements.
		public override void AddToProcessSchema(Dictionary<string, object> propertyValues) {
			foreach (KeyValuePair<string, object> keyValuePair in propertyValues) {
				if (string.CompareOrdinal(keyValuePair.Key, "SourceRefUId") == 0) {
					if (keyValuePair.Value == null) {
						SourceRefUId = Guid.Empty;
					} else if (keyValuePair.Value is Guid) {
						SourceRefUId = (Guid)keyValuePair.Value;
					}
				} else if (string.CompareOrdinal(keyValuePair.Key, "TargetRefUId") == 0) {
					if (keyValuePair.Value == null) {
						TargetRefUId = Guid.Empty;
					} else if (keyValuePair.Value is Guid) {
						TargetRefUId = (Guid)keyValuePair.Value;
					}
				}
			}
			AddToProcessSchema();
		}

		/// <exclude/>
		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			// Each property is written with its key, its value and a default value for comparison.
			// The keys match those read in ApplyMetaDataValue.
			writer.WriteValue(SourceRefUIdPropertyName, SourceRefUId, Guid.Empty);
			writer.WriteValue(TargetRefUIdPropertyName, TargetRefUId, Guid.Empty);
			writer.WriteValue(ConditionExpressionPropertyName, ConditionExpression, string.Empty);
			writer.WriteValue(FlowTypePropertyName, FlowType, ProcessSchemaEditSequenceFlowType.Sequence);
			writer.WriteValue(StrokeColorPropertyName, typeof(Color), StrokeColor, Color.FromArgb(255, 147, 149, 152));
			// The constant AutoPolyline is written here, not the VisualType property, and it is
			// compared against Curve.
			writer.WriteValue(VisualTypePropertyName, ProcessSchemaSequenceFlowVisualType.AutoPolyline,
				ProcessSchemaSequenceFlowVisualType.Curve);
			writer.WriteValue(SourceSequenceFlowPointLocalPositionPropertyName, typeof(Point),
				SourceSequenceFlowPointLocalPosition, Point.Empty);
			writer.WriteValue(TargetSequenceFlowPointLocalPositionPropertyName, typeof(Point),
				TargetSequenceFlowPointLocalPosition, Point.Empty);
			writer.WriteValue(SequenceFlowStartPointPositionPropertyName, typeof(Point),
				SequenceFlowStartPointPosition, Point.Empty);
			writer.WriteValue(SequenceFlowEndPointPositionPropertyName, typeof(Point),
				SequenceFlowEndPointPosition, Point.Empty);
			writer.WriteValue(CurveCenterPositionPropertyName, typeof(Point), CurveCenterPosition, Point.Empty);
			// The points block is written only when the field holds at least one point, and it is
			// wrapped in a start and finish object to match the ReadInto and ReadOut pair in the
			// readers.
			if (HasPolylinePointPositions) {
				writer.WriteStartObject(PolylinePointPositionsPropertyName);
				writer.WriteValue("Item", typeof(Collection<Point>), PolylinePointPositions, null);
				writer.WriteFinishObject();
			}
		}

		/// <exclude/>
		public override void WriteUIData(DataWriter writer) {
			base.WriteUIData(writer);
			// Data flows accept only the "Data" drop group. Every other flow type lists the groups
			// it may not be dropped on.
			if (FlowType == ProcessSchemaEditSequenceFlowType.Data) {
				WriteAllowedDropGroupNamesUIData(writer, "Data");
			} else {
				WriteUnallowedDropGroupNamesUIData(writer, "Data", "Group", "TextAnnotation", "Lane", "LaneSet",
					"EventSubProcess");
			}
			writer.WriteValue("ConditionExpression", ConditionExpression, string.Empty);
			// FlowType is written as its enum name and compared with the name of Sequence.
			writer.WriteValue("FlowType", FlowType.ToString(), ProcessSchemaEditSequenceFlowType.Sequence.ToString());
			writer.WriteValue("SourceRefUId", SourceRefUId, Guid.Empty);
			writer.WriteValue("TargetRefUId", TargetRefUId, Guid.Empty);
			writer.WriteValue("SourceSequenceFlowPointLocalPosition", typeof(Point), SourceSequenceFlowPointLocalPosition,
				Point.Empty);
			writer.WriteValue("TargetSequenceFlowPointLocalPosition", typeof(Point), TargetSequenceFlowPointLocalPosition,
				Point.Empty);
			writer.WriteValue("SequenceFlowStartPointPosition", typeof(Point), SequenceFlowStartPointPosition, Point.Empty);
			writer.WriteValue("SequenceFlowEndPointPosition", typeof(Point), SequenceFlowEndPointPosition, Point.Empty);
			// As in WriteMetaData, the constant AutoPolyline is written rather than the VisualType
			// property.
			writer.WriteValue("VisualType", ProcessSchemaSequenceFlowVisualType.AutoPolyline.ToString(), string.Empty);
			writer.WriteValue("CurveCenterPosition", typeof(Point), CurveCenterPosition, Point.Empty);
			if (HasPolylinePointPositions) {
				writer.WriteStartObject("PolylinePointPositions");
				writer.WriteValue("Item", typeof(Collection<Point>), PolylinePointPositions, null);
				writer.WriteFinishObject();
			}
			writer.WriteValue("StrokeColor", typeof(Color), StrokeColor, Color.FromArgb(255, 147, 149, 152));
		}

		/// <exclude/>
		public override void WriteUIPropertyData(DataWriter writer, string propertyName) {
			base.WriteUIPropertyData(writer, propertyName);
			switch (propertyName) {
				case "SourceRefUId":
					writer.WriteValue("SourceRefUId", SourceRefUId, Guid.Empty);
					break;
				case "TargetRefUId":
					writer.WriteValue("TargetRefUId", TargetRefUId, Guid.Empty);
					break;
				case "SourceSequenceFlowPointLocalPosition":
					writer.WriteValue("SourceSequenceFlowPointLocalPosition", typeof(Point),
						SourceSequenceFlowPointLocalPosition, Point.Empty);
					break;
				case "TargetSequenceFlowPointLocalPosition":
					writer.WriteValue("TargetSequenceFlowPointLocalPosition", typeof(Point),
						TargetSequenceFlowPointLocalPosition, Point.Empty);
					break;
				case "SequenceFlowStartPointPosition":
					writer.WriteValue("SequenceFlowStartPointPosition", typeof(Point), SequenceFlowStartPointPosition,
						Point.Empty);
					break;
				case "SequenceFlowEndPointPosition":
					writer.WriteValue("SequenceFlowEndPointPosition", typeof(Point), SequenceFlowEndPointPosition, Point.Empty);
					break;
				case "VisualType":
					// Unlike WriteUIData, this writes the VisualType property's own name, compared
					// with the AutoPolyline name.
					writer.WriteValue("VisualType", VisualType.ToString(), ProcessSchemaSequenceFlowVisualType.AutoPolyline.ToString());
					break;
				case "CurveCenterPosition":
					writer.WriteValue("CurveCenterPosition", typeof(Point), CurveCenterPosition, Point.Empty);
					break;
				case "PolylinePointPositions":
					// This block is always written when requested. If no points exist yet, the
					// getter creates an empty collection and that is written.
					writer.WriteStartObject("PolylinePointPositions");
					writer.WriteValue("Item", typeof(Collection<Point>), PolylinePointPositions, null);
					writer.WriteFinishObject();
					break;
			}
		}

		#endregion

		#region Methods: Obsolete

		/// <exclude/>
		public override object Clone() {
			// Cloning goes through the copy constructor, so the clone gets its own points list and
			// is not linked into node Incomings or Outgoings.
			return new ProcessSchemaSequenceFlow(this);
		}

		#endregion

	}

	#endregion


	#region Class: ProcessSchemaSequenceFlowCollection

	/// <exclude/>
	public class ProcessSchemaSequenceFlowCollection : ProcessSchemaFactoryMetaItemCollection<ProcessSchemaSequenceFlow>
	{

		#region Constructors: Public

		public ProcessSchemaSequenceFlowCollection() {
		}

		/// <summary>
		/// ParentMetaSchema is copied first so that InsertItem gives each new copy the same
		/// ProcessSchema. Each item is copied through the ProcessSchemaSequenceFlow copy
		/// constructor.
		/// </summary>
		public ProcessSchemaSequenceFlowCollection(ProcessSchemaSequenceFlowCollection source) {
			ParentMetaSchema = source.ParentMetaSchema;
			foreach (ProcessSchemaSequenceFlow item in source) {
				Add(new ProcessSchemaSequenceFlow(item));
			}
		}

		#endregion

		#region Methods: Protected

		protected override void InsertItem(int index, ProcessSchemaSequenceFlow item) {
			// The item's ProcessSchema is assigned before insertion, so its UId setters and lazy
			// references can resolve nodes. When the parent is not a ProcessSchema, the item keeps
			// its current schema.
			var schema = ParentMetaSchema as ProcessSchema;
			if (schema != null) {
				item.ProcessSchema = schema;
			}
			base.InsertItem(index, item);
		}

		protected override void RemoveItem(int index) {
			// The item is taken before removal, because the index no longer refers to it
			// afterwards.
			ProcessSchemaSequenceFlow removeElement = this[index];
			base.RemoveItem(index);
			// The removed flow is detached from the parent schema. Its node Incomings and
			// Outgoings are not changed here.
			removeElement.ParentMetaSchema = null;
		}

		#endregion

		#region Methods: Obsolete

		/// <exclude/>
		public object Clone() {
			return new ProcessSchemaSequenceFlowCollection(this);
		}

		#endregion


	}

	#endregion

	#region Class: ProcessSchemaStandardLoopCharacteristics

	/// <exclude/>
	[Obsolete("7.16.1 | Class is not in use and will be removed in upcoming releases")]
	public class ProcessSchemaStandardLoopCharacteristics : ProcessSchemaLoopCharacteristics
	{

		#region Constructors: Public

		public ProcessSchemaStandardLoopCharacteristics() {
		}

		/// <summary>
		/// After the base copy, TestBefore and LoopMaximum are copied as plain values.
		/// </summary>
		public ProcessSchemaStandardLoopCharacteristics(ProcessSchemaStandardLoopCharacteristics source) : base(source) {
			TestBefore = source.TestBefore;
			LoopMaximum = source.LoopMaximum;
		}

		#endregion

		#region Properties: Public

		public bool TestBefore { get; set; }

		public int LoopMaximum { get; set; }

		#endregion


	}

	#endregion

}
