/*
 * Walks a process flow schema for one process instance with a queue. Elements are enqueued and
 * then processed in order until the queue empties, an item stops the run, or cancellation is
 * requested. An item is either accepted directly or first handed to the flow service. Elements the
 * task service handles are sent off and re-enter later through EnqueueAccept. Visited elements and
 * flow contexts are serialized to compact JSON under short property names. Deserialize and
 * RestoreState read that state back and need the schema to recreate elements. The queue itself is
 * not serialized.
 */
namespace DorraVex.Core.Process
{

	#region Using Derectives

	using System;
	using System.Collections.Generic;
	using System.Collections.Immutable;
	using System.IO;
	using System.Linq;
	using DorraVex.Common;

	#endregion

	/// <summary>
	/// Provides mechanism for FlowSchema passing. Implements stack-based context persistence mechanism
	/// for FlowParallelJoin instances.
	/// </summary>
	public class FlowVisitor
	{
		/// <summary>
		/// ReadProperties matches these exact names; values stored under any other name are skipped
		/// on reading.
		/// </summary>
		private const string VisitedFlowElementsPropertyName = "IE1";
		private const string FlowInstanceUIdPropertyName = "IE2";
		private const string FlowContextsPropertyName = "IE3";
		private IFlowService _flowService;

		private JsonDataWriterSettings _dataWriterSettings;

		#region Properties: Private

		/// <summary>
		/// Элемены, которые необходимо посетить
		/// </summary>
		private Queue<FlowVisitorQueueItem> VisitorQueueItems { get; set; } = new Queue<FlowVisitorQueueItem>();

		/// <summary>
		/// Посещенные посетителем элементы
		/// </summary>
		private IList<FlowElement> VisitedFlowElements { get; } = new List<FlowElement>();

		/// <summary>
		/// Коллекция контекстов потока процесса
		/// </summary>
		internal FlowContextCollection FlowContextCollection { get; } = new FlowContextCollection();

		/// <summary>
		/// Схема процесса
		/// </summary>
		private FlowSchema FlowSchema { get; set; }

		/// <summary>
		/// Обрабатывается ли очередь в данный момент
		/// </summary>
		private bool IsDequeuing { get; set; }

		private JsonDataWriterSettings DataWriterSettings {
			get {
				// Built once per visitor: unindented output that also writes default values.
				return _dataWriterSettings ?? (_dataWriterSettings = new JsonDataWriterSettings {
					Formatting = Newtonsoft.Json.Formatting.None,
					WriteDefValues = true
				});
			}
		}

		#endregion

		#region Construtors: Private

		/// <summary>
		/// Used by Deserialize only. ProcessUId, the stores and the flow service stay unset until
		/// the state is read or set later.
		/// </summary>
		private FlowVisitor(FlowSchema flowSchema)
		{
			FlowSchema = flowSchema;
		}

		#endregion

		#region Constructors: Internal
		
		internal FlowVisitor() { }

		/// <summary>
		/// Конструктор для сервисной задачи.
		/// </summary>
		internal FlowVisitor(Guid processUId)
		{
			ValidateUtilities.CheckArgumentEmpty(processUId, "processUId");
			ProcessUId = processUId;
		}

		internal FlowVisitor(IProcessParameterStore parameterStore) : this()
		{
			ValidateUtilities.CheckArgumentNull(parameterStore, "parameterStore");
			ParameterStore = parameterStore;
		}

		internal FlowVisitor(IList<FlowElement> visitedElementsContainer) : this()
		{
			// Replaces the default list, so every element the visitor records goes into the
			// caller's container.
			ValidateUtilities.CheckDependencyNull(visitedElementsContainer, "visitedElements");
			VisitedFlowElements = visitedElementsContainer;
		}

		internal FlowVisitor(IProcessParameterStore parameterStore, IFlowService flowService, Guid processUId)
			: this(parameterStore)
		{
			ValidateUtilities.CheckArgumentNull(flowService, "flowService");
			ValidateUtilities.CheckArgumentEmpty(processUId, "processUId");
			ProcessUId = processUId;
			_flowService = flowService;
		}

		/// <summary>
		/// This overload sets only InstanceParameterStore; the overload taking
		/// IProcessParameterStore sets only ParameterStore. Both are attached to each element on
		/// accept.
		/// </summary>
		internal FlowVisitor(IProcessInstanceParameterStore parameterStore, IFlowService flowService, Guid processUId) {
			ValidateUtilities.CheckArgumentNull(flowService, "flowService");
			ValidateUtilities.CheckArgumentEmpty(processUId, "processUId");
			ValidateUtilities.CheckArgumentNull(parameterStore, "parameterStore");
			ProcessUId = processUId;
			_flowService = flowService;
			InstanceParameterStore = parameterStore;
		}

		#endregion

		#region Methods: Private

		private static void DefaultAcceptStrategy(FlowVisitorQueueItem item, FlowVisitor visitor)
		{
			item.FlowElement.Accept(visitor, item.PreviousFlowElement);
		}

		/// <summary>
		/// Восстанавливает состояние объекта из сериализованного значения
		/// </summary>
		/// <remarks>На данное время в системе используется для передачи состояния объекта между процессами РМ</remarks>
		private void RestoreState(string serializedValue)
		{
			using (var sreader = new StringReader(serializedValue))
			using (var reader = new JsonDataReader(sreader)) {
				// The reader moves to the first token and steps into the root object written by
				// Serialize before the properties are read.
				reader.Read();
				reader.ReadInto();
				ReadProperties(reader);
			}
		}

		private FlowElement FindFlowElement(Guid uid) {
			return VisitedFlowElements.FirstOrDefault(flowElement => flowElement.UId == uid);
		}

		/// <summary>
		/// Returns the recorded instance for the element's UId. On first use it creates one from
		/// the schema and records it, so later visits share that instance and it is serialized with
		/// the visitor.
		/// </summary>
		private FlowElement ForceGetVisitedFlowElement(FlowElement flowElement) {
			FlowElement visitedFlowElement = FindFlowElement(flowElement.UId);
			if (visitedFlowElement == null) {
				visitedFlowElement = flowElement.FlowSchema.GetFlowElementInstance(flowElement);
				VisitedFlowElements.Add(visitedFlowElement);
			}
			return visitedFlowElement;
		}

		private void WriteVisitedFlowElements(DataWriter dataWriter) {
			dataWriter.WriteStartCollection(VisitedFlowElementsPropertyName);
			foreach (FlowElement visitedFlowElement in VisitedFlowElements) {
				dataWriter.WriteStartObject();
				visitedFlowElement.WriteProperties(dataWriter);
				dataWriter.WriteFinishObject();
			}
			dataWriter.WriteFinishCollection();
		}

		private void WriteProperties(DataWriter dataWriter) {
			dataWriter.WriteValue(FlowInstanceUIdPropertyName, ProcessUId, Guid.Empty);
			WriteVisitedFlowElements(dataWriter);
			FlowContextCollection.Write(dataWriter, FlowContextsPropertyName);
		}

		private void ReadVisitedFlowElements(DataReader dataReader) {
			dataReader.ReadInto();
			while (dataReader.ReadNextCollectionItem()) {
				dataReader.ReadInto();
				// The first value of each item is taken as the element name passed to
				// CreateFlowElement, so an element's WriteProperties must write that value first.
				string bpmnElementName = dataReader.GetStringValue();
				FlowElement flowElement = FlowSchema.CreateFlowElement(bpmnElementName);
				// The do-while hands the current property, the name included, to the element
				// before advancing, and stops at an empty name.
				do {
					flowElement.ReadProperties(dataReader);
					dataReader.Read();
				}
				while (dataReader.CurrentName.IsNotNullOrEmpty());
				dataReader.ReadOut();
				VisitedFlowElements.Add(flowElement);
			}
			dataReader.ReadOut();
		}

		private void ReadProperties(DataReader dataReader) {
			do {
				// Names that match none of the three constants are skipped.
				switch (dataReader.CurrentName) {
					case FlowInstanceUIdPropertyName: {
							ProcessUId = dataReader.GetGuidValue();
							break;
						}
					case VisitedFlowElementsPropertyName: {
							ReadVisitedFlowElements(dataReader);
							break;
						}
					case FlowContextsPropertyName: {
							FlowContextCollection.Read(dataReader);
							break;
						}
				}
				dataReader.Read();
			} while (dataReader.CurrentName.IsNotNullOrEmpty());
		}

		/// <summary>
		/// Добавляет элемент в очередь на посещение
		/// </summary>
		private void Enqueue(FlowElement flowElement, FlowElement previousFlowElement)
		{
			var queueItem = new FlowVisitorQueueItem {
				FlowElement = flowElement,
				PreviousFlowElement = previousFlowElement,
				FlowContext = FlowContextCollection.Current
			};
			VisitorQueueItems.Enqueue(queueItem);
		}
		
		/// <summary>
		/// Обрабатывает очередь
		/// </summary>
		private void Dequeue() {
			// Re-entrancy guard. When an accept enqueues more items, the nested call returns at
			// once and the outer loop picks the new items up in FIFO order.
			if (IsDequeuing) {
				return;
			}
			IsDequeuing = true;
			while (VisitorQueueItems.Count != 0) {
				FlowVisitorQueueItem queueItem = VisitorQueueItems.Dequeue();
				bool queueContinuationRequired = ProcessQueueItem(queueItem);
				// A false result stops the loop. Items still queued stay there unless cancellation
				// or an error cleared them.
				if (!queueContinuationRequired) {
					break;
				}
			}
			IsDequeuing = false;
		}

		private bool ProcessQueueItem(FlowVisitorQueueItem queueItem) {
			// On cancellation the queue is cleared and processing stops; items enqueued later are
			// dropped the same way while the flag stays set.
			if (IsCancelRequested) {
				CommonProcessUtilities.ProcessLog.InfoFormat(
					$"Process {ProcessUId} cancel requested and it's flow execution stopped");
				VisitorQueueItems.Clear();
				return false;
			}
			// Restores the context captured when the item was enqueued, or Guid.Empty when there
			// was none.
			FlowContextCollection.SetCurrentContextId(queueItem.FlowContext?.Id ?? Guid.Empty);
			// Items queued through EnqueueAccept or EnqueueCompensate are ready and skip the flow
			// service.
			if (queueItem.ReadyToAccept) {
				return AcceptFlowElement(queueItem);
			}

			FlowElement flowElement = queueItem.FlowElement.FlowSchema.GetFlowElementInstance(queueItem.FlowElement);
			// A message thrown inside the process is caught at once; a catcher reached by its flow waits as an element.
			if (queueItem.PreviousFlowElement is FlowIntermediateThrowMessage) {
				return AcceptFlowElement(queueItem);
			}
			// The flow service sends task-service elements out as requests and ignores all others.
			_flowService.ExecuteElement(flowElement, this);
			// For an element named "TE", the walk stops after the service call and the element is
			// not accepted.
			if (flowElement.BpmnElementName == "TE") {
				return false;
			}

			// Task-service elements are not accepted now. The loop continues with other items, and
			// the element is accepted when its response arrives through EnqueueAccept.
			if (BpmnElementVocabulary.GetShouldProcessByTaskService(flowElement)) {
				return true;
			}
			// A "PG" element uses the recorded instance, so repeated arrivals share its state;
			// other elements get a fresh instance from the schema each time.
			if (flowElement.BpmnElementName == "PG") {
				flowElement = ForceGetVisitedFlowElement(flowElement);
			}
			queueItem.FlowElement = flowElement;
			return AcceptFlowElement(queueItem);
		}

		private bool AcceptFlowElement(FlowVisitorQueueItem queueItem) {
			FlowElement flowElement = queueItem.FlowElement;
			try {
				// The stores and the flow service are attached right before accepting, because
				// instances taken from the schema or cloned are given them here.
				flowElement.ParameterStore = ParameterStore;
				flowElement.InstanceParameterStore = InstanceParameterStore;
				flowElement.FlowService = _flowService;
				var acceptStrategy = queueItem.AcceptStrategy ?? DefaultAcceptStrategy;
				acceptStrategy(queueItem, this);
				return true;
			}
			catch (Exception ex) {
				FlowElement previousFlowElement = queueItem.PreviousFlowElement;
				CommonProcessUtilities.ProcessLog.Error(
					$"An error occured during Accept() execution of element {flowElement}, " +
					$"PreviousElementUId='{previousFlowElement?.UId.ToString() ?? "<null>"}')", ex);
				string errorMessage = ex.ToString();
				_flowService.SendErrorMessage(ProcessUId, flowElement, previousFlowElement, errorMessage);
				VisitorQueueItems.Clear();
			}
			return false;
		}

		#endregion

		#region Properties: Internal

		/// <summary>
		/// Посещенные посетителем элементы (только для версии .Net).
		/// Для серверной генерации невозможно воссоздать полные состояния элементов, поскольку
		/// все данные для сериализации хранятся в приватных полях.
		/// </summary>
		internal IReadOnlyCollection<FlowElement> VisitedElements => VisitedFlowElements.ToImmutableList();

		/// <summary>
		/// Значение параметров, связанных с экземпляром процесса.
		/// </summary>
		internal IProcessInstanceParameterStore InstanceParameterStore { get; set; }

		/// <summary>
		/// Параметры процесса
		/// </summary>
		internal IProcessParameterStore ParameterStore { get; set; }

		/// <summary>
		///  Необходимо ли отменить процесс
		/// </summary>
		internal bool IsCancelRequested { get; set; }
		/// <summary>
		/// Уникальный идентификатор процесса
		/// </summary>
		public Guid ProcessUId { get; internal set; }

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Удаляет из очереди посещения посетителя элемент процесса с заданным именем
		/// </summary>
		internal void RemoveFromQueue(string elementName)
		{
			// Rebuilds the queue without items whose element has the given name, keeping the order
			// of the rest.
			VisitorQueueItems = new Queue<FlowVisitorQueueItem>(
				VisitorQueueItems.Where(w => w.FlowElement.Name != elementName)
			);
		}

		/// <summary>
		/// Восстанавливает состояние объекта из сериализованного значения
		/// </summary>
		/// <remarks>На данное время в системе используется для передачи состояния объекта между процессами РМ</remarks>
		internal void RestoreState(FlowSchema flowSchema, string serializedValue)
		{
			ValidateUtilities.CheckArgumentNull(flowSchema, "flowSchema");
			ValidateUtilities.CheckArgumentNullOrEmpty(serializedValue, "serializedValue");
			FlowSchema = flowSchema;
			RestoreState(serializedValue);
		}

		/// <summary>
		/// Задает сервис, используемый для передачи сообщений в TaskService.
		/// </summary>
		internal void SetFlowService(IFlowService flowService)
		{
			ValidateUtilities.CheckArgumentNull(flowService, nameof(flowService));
			_flowService = flowService;
		}

		internal virtual bool GetIsStateSaveRequired() {
			return VisitedFlowElements.Any(element => element.ForceSaveState) ||
				FlowContextCollection.IsContextsExists;
		}

		internal void EnqueueAccept<T>(FlowElement flowElement, Action<T, FlowVisitor> acceptStrategy)
			where T : FlowElement
		{
			var queueItem = new FlowVisitorQueueItem {
				FlowElement = flowElement,
				FlowContext = FlowContextCollection.Current,
				ReadyToAccept = true
			};
			if (acceptStrategy != null) {
				// The typed strategy is wrapped in a cast that throws InvalidCastException if the
				// element is not a T. A null strategy leaves the default Accept call.
				queueItem.AcceptStrategy = (item, visitor) => acceptStrategy((T)item.FlowElement, visitor);
			}
			VisitorQueueItems.Enqueue(queueItem);
			// Processing starts at once. If the queue is already being processed, the item waits
			// for the outer loop.
			Dequeue();
		}

		internal void EnqueueCompensate(CompensationData compensationData, IEnumerable<FlowElement> flowElements) {
			foreach (var flowElement in flowElements) {
				// Elements that do not implement ICompensationFlowElement are skipped without
				// error.
				if (flowElement is ICompensationFlowElement) {
					var queueItem = new FlowVisitorQueueItem {
						FlowElement = flowElement,
						FlowContext = FlowContextCollection.Current,
						AcceptStrategy = (item, visitor) => {
							(item.FlowElement as ICompensationFlowElement)?.Compensate(visitor, compensationData);
						}
					};
					VisitorQueueItems.Enqueue(queueItem);
				}
			}
			Dequeue();
		}

		internal void EnqueueAccept(FlowElement flowElement) {
			EnqueueAccept<FlowElement>(flowElement, null);
		}
		#endregion

		#region Methods: Public

		/// <summary>
		/// Deserializes provided value to create a new instance of <see cref="FlowVisitor" /> class.
		/// </summary>
		/// <param name="flowSchema">The schema.</param>
		/// <param name="serializedValue">The serialized value.</param>
		/// <returns>FlowVisitor.</returns>
		public static FlowVisitor Deserialize(FlowSchema flowSchema, string serializedValue)
		{
			ValidateUtilities.CheckArgumentNull(flowSchema, "flowSchema");
			ValidateUtilities.CheckArgumentNullOrEmpty(serializedValue, "serializedValue");
			var flowVisitor = new FlowVisitor(flowSchema);
			flowVisitor.RestoreState(serializedValue);
			return flowVisitor;
		}

		/// <summary>
		/// Посетить все переданные элементы
		/// </summary>
		/// <param name="flowElements">Множество посещаемых элементов</param>
		/// <param name="previousFlowElement">Элемент, после посещения которого посещается переданное множество</param>
		public virtual void Visit(IEnumerable<FlowElement> flowElements, FlowElement previousFlowElement)
		{
			// All elements are queued with the same previous element and the current context
			// before any of them is processed.
			foreach (FlowElement flowElement in flowElements) {
				Enqueue(flowElement, previousFlowElement);
			}
			Dequeue();
		}

		/// <summary>
		/// Сериализует состояние объекта для дальнейшей передачи по каналам связи
		/// </summary>
		/// <remarks>На данное время в системе используется для передачи состояния объекта между процессами РМ</remarks>
		public string Serialize()
		{
			using (var stringWriter = new StringWriter()) {
				using (var writer = new JsonDataWriter(DataWriterSettings, stringWriter)) {
					// The root object is named "FlowVisitor"; RestoreState steps into it before
					// reading properties.
					writer.WriteStartObject("FlowVisitor");
					WriteProperties(writer);
					writer.WriteFinishObject();
				}
				return stringWriter.ToString();
			}
		}

		#endregion
	}

	#region Class: FlowVisitorQueueItem

	/// <summary>
	/// One queued visit. ReadyToAccept skips the flow service, and a null AcceptStrategy falls back
	/// to the element's Accept.
	/// </summary>
	internal class FlowVisitorQueueItem
	{

		#region Properties: Internal

		internal FlowElement FlowElement { get; set; }
		internal FlowElement PreviousFlowElement { get; set; }
		internal FlowContext FlowContext { get; set; }
		internal Action<FlowVisitorQueueItem, FlowVisitor> AcceptStrategy { get; set; }
		internal bool ReadyToAccept { get; set; }
		#endregion
	}

	#endregion

	#region Class: Compensation

	/// <summary>
	/// Carries the error text and the failed element to each compensating element's Compensate
	/// call.
	/// </summary>
	internal class CompensationData {
		public string ErrorDescription { get; set; }
		public FlowElement FailedElement { get; set; }

	}

	#endregion

}
