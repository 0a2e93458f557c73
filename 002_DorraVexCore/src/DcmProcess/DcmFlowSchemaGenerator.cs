/*
 * Translates a DcmSchema (a case made of ordered stages, each holding elements) into a FlowSchema
 * of flow elements joined by sequence flows, plus a map of process parameter values. Generate
 * builds a hub: a start signal and an intermediate catch signal both lead to one exclusive stages
 * gateway. From that gateway, one conditional flow per stage fires when the record's stage column
 * equals that stage's record id, and an unconditional flow leads to the default stage. Stage
 * transition gateways, condition gateways for change-stage user tasks, and termination paths are
 * then attached, with later steps finding elements that earlier steps created by UId or name.
 */
namespace DorraVex.Core.DcmProcess {

	#region Using Directives

	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Newtonsoft.Json.Linq;
	using DorraVex.Common;
	using DorraVex.Core.Process;

	#endregion

	///<summary>
	/// Класс FlowSchema для DcmSchema.
	///</summary>
	internal class DcmFlowSchemaGenerator : BaseFlowSchemaGenerator<DcmSchema>
	{

		
		#region Constants: Private

		/// <summary>
		/// Carries the UIds of the hub elements created early in Generate, so later steps can wire
		/// flows to them; a fresh instance is used per Generate call.
		/// </summary>
		private class DcmFlowSchemaInfo
		{
			public Guid IntermediateCatchSignalUId { get; set; }
			public Guid StartSignalUId { get; set; }
			public Guid GatewayUId { get; set; }
			public Guid TerminateEventUId { get; set; }
		}

		/// <summary>
		/// Combined with a stage UId to give the parallel gateway that joins a final stage's
		/// elements before the terminate event.
		/// </summary>
		private static readonly Guid _terminatingParallelGatewayUId = new Guid("1A0B2156-D864-4BBC-BD41-33E8C47B6F3E");

		/// <summary>
		/// Combined with a stage UId to give the parallel gateway that gathers a stage's transition
		/// elements before the stage transition user task.
		/// </summary>
		private static readonly Guid _transitionalParallelGatewayUId = new Guid("E8E97E96-B417-4B7C-89FA-E82DF0EBB485");

		#endregion


		#region Constructors: Public

		/// <summary>
		/// The extra converter turns connection expressions into column value macros, using the
		/// start signal's RecordId parameter map path as the record to read; it is placed first in
		/// the base converter list.
		/// </summary>
		public DcmFlowSchemaGenerator(DcmSchema dcmSchema) : base(dcmSchema) {
			BaseExpressionConvertors.Insert(0, new ExpressionConverter((connection, builder) => {
				var recordIdParameterPath = GeneratorUtilities.GetRecordIdSchemaParameterMapPath(Schema.StartSignal);
				GeneratorUtilities.ConvertToCodeEntityColumnValueMacros(connection, builder, recordIdParameterPath);
			}));
		}

		#endregion

		#region Methods: Static Private

		/// <summary>
		/// Builds the text of a condition that compares the record's stage column with one stage
		/// id, e.g. schema S, column C and stage R give "[#ColumnValue.{S}.{C}#] == new
		/// Guid(\"R\")", with each Guid in its default hyphenated form.
		/// </summary>
		private static string GetStageTransitionCondition(Guid entitySchemaUId, Guid columnUId, Guid stageRecordId) {
			string columnValueMacros = "[#ColumnValue." + '{' + entitySchemaUId + '}' + '.' + '{' + columnUId + '}' + "#]";
			return columnValueMacros + " == new Guid(\"" + stageRecordId + "\")";
		}

		/// <summary>
		/// E.g. "Stage1" and "End" give "From:Stage1_To:End".
		/// </summary>
		private static string GetSequenceFlowName(string fromElementName, string toElementName) {
			return "From:" + fromElementName + "_To:" + toElementName;
		}

		/// <summary>
		/// Chooses which elements must finish before a stage can move on: only the required ones
		/// for AfterRequired, all of them for AfterAll.
		/// </summary>
		private static IEnumerable<DcmSchemaElement> GetStageTransitionElements(DcmSchemaStage stage) {
			switch (stage.TransitionType) {
				case TransitionType.AfterRequired:
					return stage.Elements.Where(element => element.RequiredType == RequiredType.Required);
				case TransitionType.AfterAll:
					return stage.Elements;
				// Any other transition type yields no elements, which makes
				// GetCanAddStageTransition return false, so that stage gets no transition gateway.
				default:
					return new List<DcmSchemaElement>();
			}
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// The factory builds the element against the flow schema; the element is added and its UId
		/// is returned so callers can record it in DcmFlowSchemaInfo.
		/// </summary>
		private Guid AddSignal(FlowSchema flowSchema, IFlowElementFactory signalFactory) {
			var signal = signalFactory.CreateFlowElement(flowSchema);
			flowSchema.Add(signal);
			return signal.UId;
		}

		private void AddSequenceFlow(FlowSchema flowSchema, string name, Guid sourceFlowElementUId, Guid targetFlowElementUId) {
			var flow = flowSchema.CreateSequenceFlow(Guid.NewGuid(), name);
			flow.SourceFlowElementUId = sourceFlowElementUId;
			flow.TargetFlowElementUId = targetFlowElementUId;
			flowSchema.Add(flow);
		}

		private ConditionalSequenceFlow AddConditionalSequenceFlow(FlowSchema flowSchema, string name, Guid sourceElementUId, Guid targetElementUId) {
			var flow = flowSchema.CreateConditionalSequenceFlow(Guid.NewGuid(), name);
			flow.SourceFlowElementUId = sourceElementUId;
			flow.TargetFlowElementUId = targetElementUId;
			flowSchema.Add(flow);
			return flow;
		}

		private void AddStartSignal(FlowSchema flowSchema, DcmFlowSchemaInfo flowSchemaInfo) {
			flowSchemaInfo.StartSignalUId = AddSignal(flowSchema, Schema.StartSignal);
		}

		/// <summary>
		/// Reads GatewayUId and StartSignalUId, so AddStartSignal and AddStagesGateway must run
		/// first or the flows point at an empty Guid.
		/// </summary>
		private void AddIntermediateCatchSignal(FlowSchema flowSchema, DcmFlowSchemaInfo flowSchemaInfo) {
			flowSchemaInfo.IntermediateCatchSignalUId = AddSignal(flowSchema, Schema.IntermediateCatchSignal);
			AddSequenceFlow(flowSchema, "StartSignalToIntermediateCatchSignal", flowSchemaInfo.StartSignalUId, flowSchemaInfo.IntermediateCatchSignalUId);
			// The flow from the catch signal back to itself lets it keep waiting for further
			// signals while also passing each one on to the stages gateway.
			AddSequenceFlow(flowSchema, "IntermediateCatchSignalToIntermediateCatchSignal", flowSchemaInfo.IntermediateCatchSignalUId, flowSchemaInfo.IntermediateCatchSignalUId);
			AddSequenceFlow(flowSchema, "IntermediateCatchSignalToGateway", flowSchemaInfo.IntermediateCatchSignalUId, flowSchemaInfo.GatewayUId);
		}

		/// <summary>
		/// The single exclusive gateway that every route into a stage passes through; its UId is
		/// stored for the stage, default stage and catch signal flows.
		/// </summary>
		private void AddStagesGateway(FlowSchema flowSchema, DcmFlowSchemaInfo flowSchemaInfo) {
			var gatewayUId = Guid.NewGuid();
			var gateway = flowSchema.CreateFlowElement(gatewayUId, "DcmStagesGateway", "EG");
			flowSchemaInfo.GatewayUId = gatewayUId;
			flowSchema.Add(gateway);
		}

		/// <summary>
		/// For each stage, in schema order, adds the stage element, a conditional flow into it from
		/// the stages gateway, and then its elements and transitions.
		/// </summary>
		private void AddStages(FlowSchema flowSchema, DcmFlowSchemaInfo schemaInfo) {
			foreach (var stage in Schema.Stages) {
				var flowElement = stage.CreateFlowElement(flowSchema);
				flowSchema.Add(flowElement);
				var flowName = "FlowToStage:" + stage.UId;
				var sequenceFlow = AddConditionalSequenceFlow(flowSchema, flowName, schemaInfo.GatewayUId, flowElement.UId);
				sequenceFlow.ExpressionText = GetStageTransitionCondition(Schema.EntitySchemaUId, Schema.StageColumnUId, stage.StageRecordId);
				AddStageElements(flowSchema, stage);
			}
		}

		/// <summary>
		/// Elements from every stage whose Conditions text is set; these drive both the
		/// change-stage routing and the result parameter mappings.
		/// </summary>
		private IEnumerable<DcmSchemaElement> GetElementsWithConditions() {
			return Schema.Stages.SelectMany(stage => stage.Elements
				.Where(element => element.Conditions.IsNotNullOrEmpty()));
		}

		/// <summary>
		/// Adds a gateway named "Gateway" plus the element name and a flow into it from the
		/// element. If the stage has a transition gateway, a flow from the new gateway to it is
		/// also added. AddStageTermination finds the gateway again by this name.
		/// </summary>
		private FlowElement AddConditionsGateway(FlowSchema flowSchema, DcmSchemaElement element) {
			var gateway = flowSchema.CreateFlowElement(Guid.NewGuid(), "Gateway" + element.Name, "EG");
			flowSchema.Add(gateway);
			flowSchema.AddSequenceFlow(element, gateway);
			// This name is the one AddStageTransitions gives the stage's transitional parallel
			// gateway, so the lookup finds that gateway, and does so only if AddStages has already
			// run and the stage passed GetCanAddStageTransition.
			var stageTransitionUserTaskName = Schema.Stages.GetByUId(element.ContainerUId).Name + Schema.DcmStageTransitionUserTask.Name;
			var stageTransitionUserTask = flowSchema.FindFlowElement(stageTransitionUserTaskName);
			if (stageTransitionUserTask != null) {
				flowSchema.AddSequenceFlow(gateway, stageTransitionUserTask);
			}
			return gateway;
		}

		private void AddChangeStageElements(FlowSchema flowSchema, DcmSchemaElement element) {
			var gateway = AddConditionsGateway(flowSchema, element);
			// Conditions is parsed as a JSON array; each item is cast to JObject, so an item that
			// is not an object throws.
			var conditions = JArray.Parse(element.Conditions);
			foreach (JObject condition in conditions) {
				// A condition without a nextStageId key throws here.
				var targetStageId = new Guid(condition["nextStageId"].ToString());
				var changeStageUserTaskName = FlowSchemaGeneratorUtilities.GetDcmChangeStageUserTaskName(element.UId, targetStageId);
				var changeStageUserTask = Schema.SystemElements.GetByName(changeStageUserTaskName);
				flowSchema.AddUserTask(changeStageUserTask.UId, changeStageUserTask.Name);
				var changeStageFlowName = "From_" + gateway.Name + "_To_" + changeStageUserTask.Name;
				var sequenceFlow = AddConditionalSequenceFlow(flowSchema, changeStageFlowName, gateway.UId, changeStageUserTask.UId);
				sequenceFlow.ExpressionText = GetChangeStageFlowConditionExpression(element, condition);
				FillConditionallSequenceFlowExtraParameters(ExtraProcessParameters, sequenceFlow);
			}
		}

		private string GetChangeStageFlowConditionExpression(DcmSchemaElement element, JObject condition) {
			string expression;
			var resultFormula = condition["resultFormula"];
			if (resultFormula != null) {
				expression = resultFormula["value"].ToString();
			} else {
				var resultParameter = element.Parameters.GetResultParameter();
				var schemaParameterMacros = FlowSchemaGeneratorUtilities.GetSchemaParameterValueMacros(element.UId, resultParameter.UId);
				var resultOption = condition["resultId"];
				expression = $"{schemaParameterMacros} == new Guid(\"{resultOption}\")";
			}
			return expression;
		}

		private void AddChangeStageByConditions(FlowSchema flowSchema) {
			GetElementsWithConditions().ForEach(element => {
				AddChangeStageElements(flowSchema, element);
			});
		}

		/// <summary>
		/// The default stage's flow has no condition, so the stages gateway can take it when no
		/// stage condition holds.
		/// </summary>
		private void AddDefaultStage(FlowSchema flowSchema, DcmFlowSchemaInfo schemaInfo) {
			var flowElement = Schema.DefaultStage.CreateFlowElement(flowSchema);
			flowSchema.Add(flowElement);
			AddSequenceFlow(flowSchema, "FlowToDefaultStage", schemaInfo.GatewayUId, flowElement.UId);
		}

		private void AddStageElements(FlowSchema flowSchema, DcmSchemaStage stage) {
			foreach (DcmSchemaElement element in stage.Elements) {
				var processElement = element.CreateFlowElement(flowSchema);
				flowSchema.Add(processElement);
			}
			AddStageTransitions(stage, flowSchema);
			AddElementsTransitions(stage, flowSchema);
		}

		/// <summary>
		/// Gives each element of the stage its transition flow; a non-default transition is
		/// conditional and only proceeds while the record is still in this stage.
		/// </summary>
		private void AddElementsTransitions(DcmSchemaStage stage, FlowSchema flowSchema) {
			foreach (DcmSchemaElement element in stage.Elements) {
				// Elements with no transition in the schema get a default one built in memory, so
				// every element yields a flow element.
				var transition = ForceGetTransition(element.UId);
				var flowElement = transition.CreateFlowElement(flowSchema);
				if (!transition.IsDefault) {
					var sequenceFlow = (ConditionalSequenceFlow)flowElement;
					sequenceFlow.ExpressionText = GetStageTransitionCondition(Schema.EntitySchemaUId, Schema.StageColumnUId, stage.StageRecordId);
				}
			}
		}

		/// <summary>
		/// A stage gets a transition only if all of these hold: it is not the last stage, it has
		/// outgoing stage connections, at least one connection targets a later stage, and it has
		/// transition elements.
		/// </summary>
		private bool GetCanAddStageTransition(DcmSchemaStage stage) {
			var stages = Schema.Stages;
			if (stages.Last() == stage) {
				//отметка, что этап процесса является последним - добавление перехода к следующему этапу не выполняется
				return false;
			}
			var stageConnections = Schema.StageConnections.Connections.Where(item => item.Source == stage.UId);
			if (stageConnections.IsEmpty()) {
				return false;
			}
			var currentStagePosition = stages.IndexOf(stage);
			// Compares list positions: with stages [A, B, C] and current stage B, a connection to
			// C counts, while connections only back to A return false.
			if (!stageConnections.Any(item => stages.IndexOf(stages.GetByUId(item.Target)) > currentStagePosition)) {
				return false;
			}
			if (GetStageTransitionElements(stage).IsEmpty()) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Adds the stage transition user task and a parallel gateway named stage name plus task
		/// name that flows into it. Each transition element without conditions flows into that
		/// gateway; elements with conditions reach it through their own condition gateway instead.
		/// </summary>
		private void AddStageTransitions(DcmSchemaStage stage, FlowSchema flowSchema) {
			if (GetCanAddStageTransition(stage)) {
				var stageTransitionUserTask = Schema.DcmStageTransitionUserTask;
				flowSchema.AddUserTask(stageTransitionUserTask.UId, stageTransitionUserTask.Name);
				var gatewayName = stage.Name + stageTransitionUserTask.Name;
				// Derived from the stage UId and a fixed constant rather than Guid.NewGuid, tying
				// the gateway's UId to the stage it belongs to.
				var gatewayUId = stage.UId.Xor(_transitionalParallelGatewayUId);
				var gatewayFlowElement = flowSchema.AddFlowElement(gatewayUId, gatewayName, "PG");
				flowSchema.AddSequenceFlow(gatewayFlowElement, stageTransitionUserTask);
				foreach (var element in GetStageTransitionElements(stage)) {
					if (element.Conditions.IsNullOrEmpty()) {
						flowSchema.AddSequenceFlow(element, gatewayFlowElement);						
					}
				}
			}
		}

		private ProcessSchemaParameter GetRecordIdParameter(IParametrizedProcessSchemaElement element) {
			return element.ForceGetParameters().GetByName("RecordId");
		}

		/// <summary>
		/// Sets the element's RecordId parameter to take its value by mapping from mappingPath,
		/// both as current and initial source and value.
		/// </summary>
		private void AddElementRecordIdMapping(IParametrizedProcessSchemaElement element,
			Dictionary<string, ProcessParameterInfo> mapInfo, string mappingPath) {
			var parameter = GetRecordIdParameter(element);
			var info = FlowSchemaGeneratorUtilities.CreateProcessParameterInfo(parameter);
			info.Source = ProcessSchemaParameterValueSource.Mapping;
			info.InitialSource = ProcessSchemaParameterValueSource.Mapping;
			info.Value = mappingPath;
			info.InitialValue = mappingPath;
			var path = FlowSchemaGeneratorUtilities.GetProcessParameterPath(parameter.UId, element.UId);
			// Indexer assignment replaces any entry with the same path, including one made by the
			// base mappings.
			mapInfo[path] = info;
		}

		/// <summary>
		/// Registers the start signal's RecordId parameter and returns its path, which the other
		/// RecordId mappings then point to.
		/// </summary>
		private string AddStartSignalRecordIdMappingPath(Dictionary<string, ProcessParameterInfo> mapInfo) {
			var startSignal = Schema.StartSignal;
			var signalParameter = GetRecordIdParameter(startSignal);
			var mappingPath = FlowSchemaGeneratorUtilities.GetProcessParameterPath(signalParameter.UId, startSignal.UId);
			mapInfo[mappingPath] = FlowSchemaGeneratorUtilities.CreateProcessParameterInfo(signalParameter);
			return mappingPath;
		}

		/// <summary>
		/// Elements without a result parameter are skipped.
		/// </summary>
		private void AddElementResultParameterMapping(DcmSchemaElement element, Dictionary<string, ProcessParameterInfo> mapInfo) {
			var resultParameter = element.Parameters.GetResultParameter();
			if (resultParameter != null) {
				var path = FlowSchemaGeneratorUtilities.GetProcessParameterPath(resultParameter.UId, element.UId);
				mapInfo[path] = FlowSchemaGeneratorUtilities.CreateProcessParameterInfo(resultParameter);
			}
		}

		private void AddDcmConditionsMapping(Dictionary<string, ProcessParameterInfo> mapInfo) {
			var elements = GetElementsWithConditions();
			elements.ForEach(element => AddElementResultParameterMapping(element, mapInfo));
		}

		/// <summary>
		/// Binds the RecordId of the catch signal, the stage transition user task and every system
		/// element to the start signal's RecordId, so all of them work on the record that started
		/// the case.
		/// </summary>
		private void GenerateDcmParameterMappings(Dictionary<string, ProcessParameterInfo> mapInfo) {
			var mappingPath = AddStartSignalRecordIdMappingPath(mapInfo);
			AddElementRecordIdMapping(Schema.IntermediateCatchSignal, mapInfo, mappingPath);
			AddElementRecordIdMapping(Schema.DcmStageTransitionUserTask, mapInfo, mappingPath);
			Schema.SystemElements.ForEach(element => {
				AddElementRecordIdMapping(element, mapInfo, mappingPath);
			});
			AddDcmConditionsMapping(mapInfo);
		}

		private void AddTerminateEvent(FlowSchema flowSchema, DcmFlowSchemaInfo flowSchemaInfo) {
			var terminateEventElement = ((IFlowElementFactory)Schema.TerminateEvent).CreateFlowElement(flowSchema);	
			flowSchema.Add(terminateEventElement);
			flowSchemaInfo.TerminateEventUId = terminateEventElement.UId;
		}

		/// <summary>
		/// A final stage without elements links straight to the terminate event. Otherwise a
		/// parallel gateway waits for all of the stage's elements and then leads to the terminate
		/// event.
		/// </summary>
		private void AddStageTermination(FlowSchema flowSchema, DcmFlowSchemaInfo schemaInfo, DcmSchemaStage stage) {
			// добавление последовательного потока без условий от этапа к событию завершения дела
			if (stage.Elements.IsEmpty()) {
				var flowName = GetSequenceFlowName(stage.Name, Schema.TerminateEvent.Name);
				AddSequenceFlow(flowSchema, flowName, stage.UId, schemaInfo.TerminateEventUId);
				return;
			}
			// добавление элемента параллельного шлюза и направление последовательных потоков к нему от элементов этапа
			var parallelGatewayUId = stage.UId.Xor(_terminatingParallelGatewayUId);
			var parallelGatewayName = "FlowParallelGateway" + stage.Name;
			var parallelGateway = flowSchema.AddFlowElement(parallelGatewayUId, parallelGatewayName, "PG");
			var parallelGatewayToEventFlowName = GetSequenceFlowName(parallelGateway.Name, Schema.TerminateEvent.Name);
			// добавление последовательного потока от элемента параллельного шлюза к событию завершения процесса
			AddSequenceFlow(flowSchema, parallelGatewayToEventFlowName, parallelGateway.UId, schemaInfo.TerminateEventUId);
			foreach (DcmSchemaElement element in stage.Elements) {
				var flowName = GetSequenceFlowName(element.Name, parallelGateway.Name);
				var elementUId = element.UId;
				// With this feature on, an element with conditions joins the gateway from its
				// condition gateway, found by the name AddConditionsGateway gave it, so
				// AddChangeStageByConditions must already have run.
				if (GlobalAppSettings.FeatureDcmAutoTransitionFromLastStageToPrevious && element.Conditions.IsNotNullOrEmpty()) {
					var gateway = flowSchema.FindFlowElement("Gateway" + element.Name);
					flowName = GetSequenceFlowName(gateway.Name, parallelGateway.Name);
					elementUId = gateway.UId;
				}
				AddSequenceFlow(flowSchema, flowName, elementUId, parallelGateway.UId);
			}
		}

		/// <summary>
		/// With no stages, no terminate event is added; otherwise only stages that
		/// Schema.GetIsFinalStage marks get termination paths.
		/// </summary>
		private void AddCaseTermination(FlowSchema flowSchema, DcmFlowSchemaInfo flowSchemaInfo) {
			var stages = Schema.Stages;
			if (stages.IsEmpty()) {
				return;
			}
			AddTerminateEvent(flowSchema, flowSchemaInfo);
			foreach (var stage in stages) {
				if (Schema.GetIsFinalStage(stage)) {
					AddStageTermination(flowSchema, flowSchemaInfo, stage);
				}
			}
		}

		/// <summary>
		/// Returns the first transition whose ElementUId matches; if none matches, a new default
		/// transition bound to this schema is made but not added to Schema.Transitions.
		/// </summary>
		private DcmSchemaElementTransition ForceGetTransition(Guid elementUId) {
			var transition = Schema.Transitions.Find(item => item.ElementUId.Equals(elementUId));
			return transition ?? new DefaultDcmSchemaElementTransition {
				UId = Guid.NewGuid(),
				ElementUId = elementUId,
				ParentMetaSchema = Schema
			};
		}

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Starts from the base mappings and adds the DCM RecordId and result mappings on top,
		/// overwriting entries with equal paths.
		/// </summary>
		internal override Dictionary<string, ProcessParameterInfo> GenerateProcessParameterMappings() {
			var mapInfo = base.GenerateProcessParameterMappings();
			GenerateDcmParameterMappings(mapInfo);
			return mapInfo;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Steps run in this order because later ones use what earlier ones stored or added:
		/// GatewayUId before the catch signal, stage transition gateways before condition gateways,
		/// and condition gateways before termination.
		/// </summary>
		public override FlowSchema Generate() {
			var flowSchema = new FlowSchema(Schema.Id, Schema.Name);
			var flowSchemaInfo = new DcmFlowSchemaInfo();
			AddStartSignal(flowSchema, flowSchemaInfo);
			AddStagesGateway(flowSchema, flowSchemaInfo);
			AddIntermediateCatchSignal(flowSchema, flowSchemaInfo);
			AddSequenceFlow(flowSchema, "StartSignalToDcmStagesGateway", flowSchemaInfo.StartSignalUId, flowSchemaInfo.GatewayUId);
			AddStages(flowSchema, flowSchemaInfo);
			AddChangeStageByConditions(flowSchema);
			AddDefaultStage(flowSchema, flowSchemaInfo);
			AddCaseTermination(flowSchema, flowSchemaInfo);
			flowSchema.ParametersMapInfo = GenerateProcessParameterMappings();
			return flowSchema;
		}

		#endregion

	}

}
