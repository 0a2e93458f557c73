/*
 * Holds a process graph as two ordered lists, flow elements and the sequence flows that link them
 * by source and target uid, and writes and reads that graph as JSON through DataWriter and
 * DataReader. Elements are built from short type codes. Each element created here is subscribed to
 * OnVisited, so a visitor that starts from GetStartFlowElements reaches successors over
 * non-compensation flows. Editing helpers splice new elements, gateways and conditional flows into
 * the graph by rewriting the uids on existing flows. Two parameter-mapping dictionaries are
 * combined into a lazily built view that either setter invalidates.
 */
namespace DorraVex.Core.Process
{
	#region Using Directives

	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using DorraVex.Common;


	#endregion

	/// <summary>
	/// Derives from FlowElement, so ReadProperties and WriteProperties first delegate to the base
	/// implementation and then handle the schema-specific keys.
	/// </summary>
	public class FlowSchema : FlowElement
	{

		#region Fields: private

		private const string ResourceManagerName = "DorraVex.Core";

		/// <summary>
		/// Keys under which the schema's own properties are written and matched when read; changing
		/// one means previously serialized schemas no longer populate that property.
		/// </summary>
		private const string SchemaUIdPropertyName = "IC1";
		private const string FlowElementsPropertyName = "IC2";
		private const string SequenceFlowsPropertyName = "IC3";
		private const string ParameterMappingsPropertyName = "IC4";
		private const string ExtendedParameterMappingsPropertyName = "IC5";

		/// <summary>
		/// Both lists keep insertion order, and Add appends without a duplicate check, so name and
		/// uid lookups return the first match.
		/// </summary>
		private readonly List<SequenceFlow> _sequenceFlows = new List<SequenceFlow>();
		private readonly List<FlowElement> _flowElements = new List<FlowElement>();

		/// <summary>
		/// May stay null; WriteProperties then omits its key entirely.
		/// </summary>
		private Dictionary<string, ProcessParameterInfo> _extendedParametersMapInfo;

		/// <summary>
		/// Type code to concrete element type; codes missing here, such as "UT", fall back in
		/// CreateFlowElement to a plain FlowElement constructed with the code.
		/// </summary>
		private static readonly IReadOnlyDictionary<string, Func<FlowSchema, FlowElement>> _flowElementFactories =
			new Dictionary<string, Func<FlowSchema, FlowElement>> {
				["EG"] = schema => new FlowExclusiveGateway(schema),
				["PG"] = schema => new FlowParallelGateway(schema),
				["IG"] = schema => new FlowInclusiveGateway(schema),
				["SM"] = schema => new FlowStartMessage(schema),
				["ITM"] = schema => new FlowIntermediateThrowMessage(schema),
				["ICM"] = schema => new FlowIntermediateCatchMessage(schema),
				["FCT"] = schema => new FlowCancellationToken(schema),
				["FIG"] = schema => new FlowIteratorGateway(schema),
				["FBT"] = schema => new FlowBackgroundToken(schema),
				["FJIG"] = schema => new FlowJoinIteratorGateway(schema),
				["FIT"] = schema => new FlowIterationToken(schema)
			};

		#endregion

		#region Constructors: private

		/// <summary>
		/// Used by Deserialize, which skips the uid and name checks; ParametersMapInfo starts empty
		/// so the combined view has a non-null first part even when the data lacks that key.
		/// </summary>
		private FlowSchema() {
			this.ParametersMapInfo = new Dictionary<string, ProcessParameterInfo>();
		}

		#endregion

		#region Constructors: public

		/// <summary>
		/// UId gets a fresh Guid, so it differs from SchemaId, which takes schemaUId.
		/// </summary>
		public FlowSchema(Guid schemaUId, string schemaName) : this() {
			if (GuidUtilities.IsEmpty(schemaUId)) {
				throw new ArgumentNullOrEmptyException(nameof(schemaUId));
			}
			if (string.IsNullOrEmpty(schemaName)) {
				throw new ArgumentNullOrEmptyException(nameof(schemaName));
			}
			this.UId = Guid.NewGuid();
			this.SchemaId = schemaUId;
			this.Name = schemaName;
		}

		#endregion

		#region Properties: private

		/// <summary>
		/// The getter is private, so other code reads these mappings only through
		/// AllParametersMapInfo; the setter clears that cache so the next read rebuilds it.
		/// </summary>
		internal Dictionary<string, ProcessParameterInfo> ExtendedParametersMapInfo {
			private get { return _extendedParametersMapInfo; }
			set {
				_extendedParametersMapInfo = value;
				_allParametersMapInfo = null;
			}
		}

		private CompositeDictionary<string, ProcessParameterInfo> _allParametersMapInfo;

		/// <summary>
		/// Built on first access from both dictionaries (the extended one may be null) and reused
		/// until either setter replaces a dictionary.
		/// </summary>
		internal CompositeDictionary<string, ProcessParameterInfo> AllParametersMapInfo
			=> _allParametersMapInfo ??
				(_allParametersMapInfo = CompositeDictionary<string, ProcessParameterInfo>.Create(ParametersMapInfo,
					ExtendedParametersMapInfo));

		#endregion

		#region Properties: public

		public Guid SchemaId { get; internal set; }

		public IReadOnlyList<SequenceFlow> SequenceFlows {
			get { return _sequenceFlows; }
		}
		public IReadOnlyList<FlowElement> FlowElements {
			get { return _flowElements; }
		}

		private Dictionary<string, ProcessParameterInfo> _parametersMapInfo;
		public Dictionary<string, ProcessParameterInfo> ParametersMapInfo {
			get { return _parametersMapInfo; }
			set {
				_parametersMapInfo = value;
				_allParametersMapInfo = null;
			}
		}

		#endregion

		#region Methods: private

		/// <summary>
		/// Every uid that is the target of some flow, compensation flows included, so a
		/// compensation target never counts as a start element.
		/// </summary>
		private HashSet<Guid> GetTargetFlowElementUIds() {
			return new HashSet<Guid>(
				from sequenceFlow in this.SequenceFlows
				select sequenceFlow.TargetFlowElementUId
			);
		}

		/// <summary>
		/// A start element is not used in an event subprocess, has a code other than "SS", "SM" or
		/// "STE", and has no incoming flow. Example: with A→B and B→C, only A qualifies; if every
		/// element has an incoming flow, as in a pure cycle, the result is empty.
		/// </summary>
		private IEnumerable<FlowElement> GetStartFlowElements() {
			List<FlowElement> flowElements = new List<FlowElement>();
			var nextFlowElementUIds = GetTargetFlowElementUIds();
			foreach (var flowElement in this.FlowElements) {
				if (!flowElement.IsUsedInEventSubProcess
					&& flowElement.BpmnElementName != "SS"
					&& flowElement.BpmnElementName != "SM"
					&& flowElement.BpmnElementName != "STE"
					&& !nextFlowElementUIds.Contains(flowElement.UId)) {
					flowElements.Add(flowElement);
				}
			}
			return flowElements;
		}

		/// <summary>
		/// Follows outgoing flows in SequenceFlows order, skipping compensation flows; First throws
		/// InvalidOperationException when a flow targets a uid that is not among FlowElements.
		/// </summary>
		private IEnumerable<FlowElement> GetNextFlowElements(FlowElement flowElement) {
			var sequenceFlows = FindSequenceFlowsBySourceUId(flowElement.UId).Where((w) => !(w is CompensationSequenceFlow));
			var nextFlowElements = new List<FlowElement>();
			foreach (var sequenceFlow in sequenceFlows) {
				var nextFlowElement = this.FlowElements.First((item) => item.UId == sequenceFlow.TargetFlowElementUId);
				nextFlowElements.Add(nextFlowElement);
			}
			return nextFlowElements;
		}

		/// <summary>
		/// Handler subscribed on each created or cloned element, so visiting an element yields its
		/// successors.
		/// </summary>
		private IEnumerable<FlowElement> OnVisited(FlowElement flowElement) {
			return GetNextFlowElements(flowElement);
		}

		/// <summary>
		/// Each element becomes its own object inside the collection, in list order, so reading
		/// restores the same order.
		/// </summary>
		private void WriteFlowElements(DataWriter dataWriter) {
			dataWriter.WriteStartCollection(FlowElementsPropertyName);
			foreach (var flowElement in FlowElements) {
				dataWriter.WriteStartObject();
				flowElement.WriteProperties(dataWriter);
				dataWriter.WriteFinishObject();
			}
			dataWriter.WriteFinishCollection();
		}

		private void WriteSequenceFlows(DataWriter dataWriter) {
			dataWriter.WriteStartCollection(SequenceFlowsPropertyName);
			foreach (var sequenceFlow in SequenceFlows) {
				dataWriter.WriteStartObject();
				sequenceFlow.WriteProperties(dataWriter);
				dataWriter.WriteFinishObject();
			}
			dataWriter.WriteFinishCollection();
		}

		/// <summary>
		/// Enters the collection, then for each item enters the object and takes the first value as
		/// the type code, so an element's serialized form must start with it. ReadProperties is
		/// then called and the reader advanced until the current name is empty, which ends the
		/// item. ReadOut leaves the item and, after the loop, the collection.
		/// </summary>
		private void ReadFlowElements(DataReader dataReader) {
			dataReader.ReadInto();
			while (dataReader.ReadNextCollectionItem()) {
				dataReader.ReadInto();
				string bpmnElementName = dataReader.GetStringValue();
				var flowElement = CreateFlowElement(bpmnElementName);
				do {
					flowElement.ReadProperties(dataReader);
					dataReader.Read();
				} while (!string.IsNullOrEmpty(dataReader.CurrentName));
				Add(flowElement);
				dataReader.ReadOut();
			}
			dataReader.ReadOut();
		}

		/// <summary>
		/// Same item loop as ReadFlowElements, with the type code resolved by CreateSequenceFlow.
		/// </summary>
		private void ReadSequenceFlows(DataReader dataReader) {
			dataReader.ReadInto();
			while (dataReader.ReadNextCollectionItem()) {
				dataReader.ReadInto();
				string bpmnElementName = dataReader.GetStringValue();
				var sequenceFlow = CreateSequenceFlow(bpmnElementName);
				do {
					sequenceFlow.ReadProperties(dataReader);
					dataReader.Read();
				} while (!string.IsNullOrEmpty(dataReader.CurrentName));
				Add(sequenceFlow);
				dataReader.ReadOut();
			}
			dataReader.ReadOut();
		}

		/// <summary>
		/// Only "SF", "CF" and "CSF" are accepted; any other code throws UnsupportedTypeException,
		/// which aborts the whole deserialization.
		/// </summary>
		private SequenceFlow CreateSequenceFlow(string bpmnElementName) {
			switch (bpmnElementName) {
				case "SF":
					return new SequenceFlow();
				case "CF":
					return new CompensationSequenceFlow();
				case "CSF":
					return new ConditionalSequenceFlow(this);
				default:
					throw new UnsupportedTypeException(bpmnElementName);
			}
		}

		/// <summary>
		/// Adds the flow to the schema with a fresh uid and a generated name; the caller must set
		/// its endpoints.
		/// </summary>
		private ConditionalSequenceFlow CreateConditionalSequenceFlow(string sourceName, string targetName) {
			var sequenceFlowName = GenerateSequenceFlowName(sourceName, targetName);
			var sequenceFlow = CreateConditionalSequenceFlow(Guid.NewGuid(), sequenceFlowName);
			Add(sequenceFlow);
			return sequenceFlow;
		}

		/// <summary>
		/// The name joins both names, e.g. "Task1" and "Task2" give "Task1Task2Gateway"; the
		/// gateway is added with no flows attached.
		/// </summary>
		private FlowElement CreateExclusiveGateway(IFlowElement source, IFlowElement target) {
			var exclusiveGatewayName = source.Name + target.Name + "Gateway";
			var gateway = CreateFlowElement(Guid.NewGuid(), exclusiveGatewayName, "EG");
			Add(gateway);
			return gateway;
		}

		/// <summary>
		/// E.g. "A" and "B" give "From:A_To:B"; the converter later turns it into "From_A_To_B".
		/// </summary>
		private string GenerateSequenceFlowName(string source, string target) {
			return $"From:{source}_To:{target}";
		}

		/// <summary>
		/// Redirects every flow into the reference element to the new element, then adds
		/// new→reference, so X→R becomes X→E and E→R. Redirecting first matters: if the new flow
		/// already existed, the loop would also rewrite it into E→E.
		/// </summary>
		private void InsertBefore(IFlowElement referenceElement, FlowElement element) {
			foreach (var sf in SequenceFlows.Where(sf => sf.TargetFlowElementUId == referenceElement.UId)) {
				sf.TargetFlowElementUId = element.UId;
			}
			AddSequenceFlow(element, referenceElement);
		}

		/// <summary>
		/// Mirror of InsertBefore: R→Y becomes E→Y, then R→E is added; redirecting first keeps the
		/// new flow from turning into E→E.
		/// </summary>
		private void InsertAfter(IFlowElement referenceElement, FlowElement element) {
			foreach (var sf in SequenceFlows.Where(sf => sf.SourceFlowElementUId == referenceElement.UId)) {
				sf.SourceFlowElementUId = element.UId;
			}
			AddSequenceFlow(referenceElement, element);
		}

		#endregion

		#region Methods: internal

		/// <summary>
		/// The flow is added with no endpoints; the caller must set the source and target uids.
		/// </summary>
		internal SequenceFlow AddSequenceFlow(string sourceName, string targetName) {
			var sequenceFlowName = GenerateSequenceFlowName(sourceName, targetName);
			var sequenceFlow = CreateSequenceFlow(Guid.NewGuid(), sequenceFlowName);
			Add(sequenceFlow);
			return sequenceFlow;
		}

		internal FlowElement AddFlowElement(Guid uid, string name, string bpmnElementName) {
			var flowElement = CreateFlowElement(uid, name, bpmnElementName);
			Add(flowElement);
			return flowElement;
		}

		/// <summary>
		/// "UT" has no factory entry, so this yields a plain FlowElement with that code.
		/// </summary>
		internal FlowElement AddUserTask(Guid uid, string name) {
			var flowElement = AddFlowElement(uid, name, "UT");
			return flowElement;
		}

		internal SequenceFlow AddSequenceFlow(IFlowElement source, IFlowElement target) {
			var sequenceFlowName = GenerateSequenceFlowName(source.Name, target.Name);
			var sequenceFlow = CreateSequenceFlow(Guid.NewGuid(), sequenceFlowName);
			sequenceFlow.SourceFlowElementUId = source.UId;
			sequenceFlow.TargetFlowElementUId = target.UId;
			Add(sequenceFlow);
			return sequenceFlow;
		}

		/// <summary>
		/// Compensation flows are skipped by GetNextFlowElements and listed by
		/// GetCompensatingElements.
		/// </summary>
		internal CompensationSequenceFlow AddCompensationFlow(IFlowElement source, ICompensationFlowElement target) {
			var sequenceFlowName = GenerateSequenceFlowName(source.Name, target.Name);
			var sequenceFlow = CreateCompensationFlow(Guid.NewGuid(), sequenceFlowName);
			sequenceFlow.SourceFlowElementUId = source.UId;
			sequenceFlow.TargetFlowElementUId = target.UId;
			Add(sequenceFlow);
			return sequenceFlow;
		}

		/// <summary>
		/// Without a name, e.g. TElement FlowBackgroundToken and reference "Task1" give
		/// "FlowBackgroundToken_Task1". True splices after the reference, false before it. The
		/// final cast throws InvalidCastException if the code builds a type other than TElement.
		/// </summary>
		internal TElement InsertElement<TElement>(IFlowElement referenceElement, string bpmElementName, string name = null,
				bool isBackgroundToEnd = true)
				where TElement : FlowElement {
			var flowElement = CreateFlowElement(bpmElementName);
			flowElement.UId = Guid.NewGuid();
			flowElement.Name = name ?? typeof(TElement).Name + "_" + referenceElement.Name;
			Add(flowElement);
			if (isBackgroundToEnd) {
				InsertAfter(referenceElement, flowElement);
			} else {
				InsertBefore(referenceElement, flowElement);
			}
			return (TElement)flowElement;
		}

		/// <summary>
		/// Adds a gateway plus a plain flow source→gateway and a conditional flow gateway→target,
		/// and returns the conditional flow so the caller can configure it.
		/// </summary>
		internal ConditionalSequenceFlow CreateConditionalSequenceFlowWithGateway(IFlowElement source, IFlowElement target) {
			var exclusiveGateway = CreateExclusiveGateway(source, target);
			var addSequenceFlow = AddSequenceFlow(source.Name, exclusiveGateway.Name);
			addSequenceFlow.SourceFlowElementUId = source.UId;
			addSequenceFlow.TargetFlowElementUId = exclusiveGateway.UId;
			var conditionalSequenceFlow = CreateConditionalSequenceFlow(exclusiveGateway.Name, target.Name);
			conditionalSequenceFlow.SourceFlowElementUId = exclusiveGateway.UId;
			conditionalSequenceFlow.TargetFlowElementUId = target.UId;
			return conditionalSequenceFlow;
		}

		internal ConditionalSequenceFlow CreateConditionalSequenceFlow(IFlowElement source, IFlowElement target) {
			var conditionalSequenceFlow = CreateConditionalSequenceFlow(source.Name, target.Name);
			conditionalSequenceFlow.SourceFlowElementUId = source.UId;
			conditionalSequenceFlow.TargetFlowElementUId = target.UId;
			return conditionalSequenceFlow;
		}

		/// <summary>
		/// Only creates the flow; AddCompensationFlow is what adds it to the schema.
		/// </summary>
		internal CompensationSequenceFlow CreateCompensationFlow(Guid uid, string name) {
			var compensationFlow = new CompensationSequenceFlow {
				UId = uid,
				Name = name
			};
			return compensationFlow;
		}

		/// <summary>
		/// Targets of compensation flows leaving the element; GetFlowElement throws
		/// ItemNotFoundException if a target is not in the schema.
		/// </summary>
		internal List<FlowElement> GetCompensatingElements(FlowElement flowElement) {
			return SequenceFlows
				.OfType<CompensationSequenceFlow>()
				.Where(flow => flow.SourceFlowElementUId == flowElement.UId)
				.Select(f => GetFlowElement(f.TargetFlowElementUId))
				.ToList();
		}

		#endregion

		#region Methods public

		/// <summary>
		/// Serialize wraps the properties in a root object, so the reader is first positioned on it
		/// and then stepped inside before ReadProperties consumes its keys.
		/// </summary>
		public new static FlowSchema Deserialize(string serializedValue) {
			if (string.IsNullOrEmpty(serializedValue)) {
				throw new ArgumentNullOrEmptyException(nameof(serializedValue));
			}
			var flowSchema = new FlowSchema();
			using (var stringReader = new StringReader(serializedValue)) {
				using (var jsonDataReader = new JsonDataReader(stringReader)) {
					jsonDataReader.Read();
					jsonDataReader.ReadInto();
					flowSchema.ReadProperties(jsonDataReader);
				}
			}
			return flowSchema;
		}

		/// <summary>
		/// For each current name the base reads its own keys and the switch handles schema keys;
		/// other names are ignored. The collection readers end with ReadOut, so the Read below
		/// moves to the next key. The loop stops when the name is empty.
		/// </summary>
		public override void ReadProperties(DataReader dataReader) {
			do {
				base.ReadProperties(dataReader);
				switch (dataReader.CurrentName) {
					case ParameterMappingsPropertyName:
						this.ParametersMapInfo = dataReader.GetSerializableObjectValue<Dictionary<string, ProcessParameterInfo>>();
						break;
					case ExtendedParameterMappingsPropertyName:
						this.ExtendedParametersMapInfo = dataReader.GetSerializableObjectValue<Dictionary<string, ProcessParameterInfo>>();
						break;
					case SchemaUIdPropertyName:
						this.SchemaId = dataReader.GetGuidValue();
						break;
					case FlowElementsPropertyName:
						ReadFlowElements(dataReader);
						break;
					case SequenceFlowsPropertyName:
						ReadSequenceFlows(dataReader);
						break;
				}
				dataReader.Read();
			} while (StringUtilities.IsNotNullOrEmpty(dataReader.CurrentName));
		}

		/// <summary>
		/// Elements are written before flows, and the extended mappings are written only when
		/// non-null.
		/// </summary>
		public override void WriteProperties(DataWriter dataWriter) {
			base.WriteProperties(dataWriter);
			dataWriter.WriteValue(SchemaUIdPropertyName, this.SchemaId, Guid.Empty);
			dataWriter.WriteSerializableObjectValue(ParameterMappingsPropertyName, this.ParametersMapInfo, null);
			if (this.ExtendedParametersMapInfo != null) {
				dataWriter.WriteSerializableObjectValue(ExtendedParameterMappingsPropertyName, this.ExtendedParametersMapInfo, null);
			}
			WriteFlowElements(dataWriter);
			WriteSequenceFlows(dataWriter);
		}

		/// <summary>
		/// Only the start set goes to the visitor; further elements are reached through each
		/// element's OnVisited subscription.
		/// </summary>
		public override void Accept(FlowVisitor visitor, FlowElement previousFlowElement = null) {
			var startFlowElements = GetStartFlowElements();
			visitor.Visit(startFlowElements, previousFlowElement);
		}

		public FlowElement FindFlowElement(string name) {
			return this.FlowElements.FirstOrDefault(flowElement => flowElement.Name == name);
		}

		public FlowElement FindFlowElement(Guid uid) {
			return this.FlowElements.FirstOrDefault(flowElement => flowElement.UId == uid);
		}

		/// <summary>
		/// Unlike FindFlowElement, throws ItemNotFoundException with a localizable message when no
		/// element has the name.
		/// </summary>
		public FlowElement GetFlowElement(string name) {
			var flowElement = FindFlowElement(name);
			if (flowElement == null) {
				throw new ItemNotFoundException(
					new LocalizableString(FlowSchema.ResourceManagerName, "MetaItemCollection.Exception.ItemNotFoundBy.Name"),
					name);
			}
			return flowElement;
		}

		public FlowElement GetFlowElement(Guid uid) {
			var flowElement = FindFlowElement(uid);
			if (flowElement == null) {
				throw new ItemNotFoundException(
					new LocalizableString(FlowSchema.ResourceManagerName, "MetaItemCollection.Exception.ItemNotFoundBy.UId"),
					uid.ToString());
			}
			return flowElement;
		}

		public void Add(FlowElement flowElement) {
			_flowElements.Add(flowElement);
		}

		public void Add(SequenceFlow sequenceFlow) {
			_sequenceFlows.Add(sequenceFlow);
		}

		/// <summary>
		/// An element flagged UseClonedInstance is cloned and the clone subscribed to OnVisited, so
		/// visiting it still yields successors; otherwise the shared element itself is returned.
		/// </summary>
		public FlowElement GetFlowElementInstance(FlowElement flowElement) {
			ValidateUtilities.CheckArgumentNull(flowElement, nameof(flowElement));
			FlowElement instanceElement;
			if (flowElement.UseClonedInstance) {
				instanceElement = flowElement.Clone();
				instanceElement.SubscribeOnVisited(OnVisited);
			} else {
				instanceElement = flowElement;
			}
			return instanceElement;
		}

		public FlowElement CreateFlowElement(string bpmnElementName) {
			// Every element made here, generic fallback included, is subscribed to OnVisited.
			FlowElement flowElement = _flowElementFactories.TryGetValue(bpmnElementName, out var factory) ? factory(this) : new FlowElement(this, bpmnElementName);
			flowElement.SubscribeOnVisited(OnVisited);
			return flowElement;
		}

		public FlowElement CreateFlowElement(Guid uid, string name, string bpmnElementName) {
			var flowElement = CreateFlowElement(bpmnElementName);
			flowElement.UId = uid;
			flowElement.Name = name;
			return flowElement;
		}

		/// <summary>
		/// Creates a plain flow without adding it to the schema.
		/// </summary>
		public SequenceFlow CreateSequenceFlow(Guid uid, string name) {
			var sequenceFlow = new SequenceFlow {
				UId = uid,
				Name = name
			};
			return sequenceFlow;
		}

		public ConditionalSequenceFlow CreateConditionalSequenceFlow(Guid uid, string name) {
			var conditionalSequenceFlow = new ConditionalSequenceFlow(this) {
				UId = uid,
				Name = name
			};
			return conditionalSequenceFlow;
		}

		public SequenceFlow FindSequenceFlow(string name) {
			return this.SequenceFlows.FirstOrDefault(sequenceFlow => sequenceFlow.Name == name);
		}

		public SequenceFlow FindSequenceFlow(Guid uid) {
			return this.SequenceFlows.FirstOrDefault(sequenceFlow => sequenceFlow.UId == uid);
		}

		/// <summary>
		/// Throws ItemNotFoundException when no flow has the uid.
		/// </summary>
		public FlowElement GetSequenceFlow(Guid uid) {
			var sequenceFlow = FindSequenceFlow(uid);
			if (sequenceFlow == null) {
				throw new ItemNotFoundException(
					new LocalizableString(FlowSchema.ResourceManagerName, "MetaItemCollection.Exception.ItemNotFoundBy.UId"),
					uid.ToString());
			}
			return sequenceFlow;
		}

		/// <summary>
		/// Lazy filter over the live list: flows added before enumeration are included.
		/// </summary>
		public IEnumerable<SequenceFlow> FindSequenceFlowsByTargetUId(Guid targetFlowElementUId) {
			return SequenceFlows.Where(sequenceFlow => sequenceFlow.TargetFlowElementUId == targetFlowElementUId);
		}

		public IEnumerable<SequenceFlow> FindSequenceFlowsBySourceUId(Guid sourceFlowElementUId) {
			return SequenceFlows.Where(sequenceFlow => sequenceFlow.SourceFlowElementUId == sourceFlowElementUId);
		}

		/// <summary>
		/// The text is taken after the JSON writer's block ends, so whatever the writer flushes on
		/// disposal is included.
		/// </summary>
		public string Serialize() {
			using (StringWriter stringWriter = new StringWriter()) {
				using (var writer = new JsonDataWriter(this.DataWriterSettings, stringWriter)) {
					writer.WriteStartObject("FlowSchema");
					this.WriteProperties(writer);
					writer.WriteFinishObject();
				}
				return stringWriter.ToString();
			}
		}

		#endregion

	}

}
