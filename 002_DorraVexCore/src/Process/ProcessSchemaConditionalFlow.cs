/*
 * Represents a conditional sequence flow. Its condition comes either from an expression or from
 * results chosen on a source activity. Selected results map an activity UId to the result UIds
 * that enable this flow, and branching decisions are kept alongside. Both are saved under their
 * own metadata keys. CreateSequenceFlowElement turns the flow into a runtime
 * ConditionalSequenceFlow. With no selected results, it uses the expression, or "true" when the
 * expression is empty. With exactly one activity, it uses that activity's result parameter, and
 * with more it throws.
 */
using System;
using System.Collections.Generic;
using DorraVex.Common;
using Newtonsoft.Json;
namespace DorraVex.Core.Process
{

	#region Class: ProcessSchemaConditionalFlow

	[MetaType("{A043CAD3-D515-4123-B237-E35D697FAA2C}")]
	[DesignModeClass(DefNamePrefix = "ConditionalFlow")]
	[DesignModeProperty(Name = "ConditionExpression", UsageType = DesignModeUsageType.General)]
	[DesignModeProperty(Name = "ProcessActivitiesSelectedResults", MetaPropertyName = "GV2", UsageType = DesignModeUsageType.None)]
	[DesignModeProperty(Name = "MatchBranchingDecisions", MetaPropertyName = "GV3", UsageType = DesignModeUsageType.None)]
	public class ProcessSchemaConditionalFlow : ProcessSchemaSequenceFlow
	{

		#region Constants: Private

		private const string ProcessActivitiesSelectedResultsPropertyName = "GV2";
		private const string MatchBranchingDecisionsPropertyName = "GV3";

		#endregion

		/// <summary>
		/// Each key is the UId of a schema activity, and each value lists the result UIds of that
		/// activity that select this flow.
		/// </summary>
		private Dictionary<Guid, System.Collections.ObjectModel.Collection<Guid>> _processActivitiesSelectedResults;
		private BranchingDecisionCollection _matchBranchingDecisions = new BranchingDecisionCollection();

		#region Constructors: Public

		/// <summary>
		/// Sets the flow type and the sequence flag itself, whereas the ProcessSchema constructor
		/// passes the type to the base constructor.
		/// </summary>
		public ProcessSchemaConditionalFlow() {
			FlowType = ProcessSchemaEditSequenceFlowType.Conditional;
			IsSequenceFlow = true; 
			Initialize();
		}

		public ProcessSchemaConditionalFlow(ProcessSchema processSchema)
			: base(processSchema, ProcessSchemaEditSequenceFlowType.Conditional) {
			Initialize();
		}

		public ProcessSchemaConditionalFlow(ProcessSchemaConditionalFlow source)
			: base(source) {
			// The selected results and branching decisions are copied into new collections.
			foreach (var item in source.ProcessActivitiesSelectedResults) {
				// Null result lists stay null in the copy.
				ProcessActivitiesSelectedResults[item.Key] = item.Value == null ? null
					: new System.Collections.ObjectModel.Collection<Guid>(new List<Guid>(item.Value));
			}
			foreach (var decision in source._matchBranchingDecisions) {
				_matchBranchingDecisions.Add(decision);
			}
			Initialize();
		}

		#endregion

		#region Properties: Public

		[MetaTypeProperty("{68833718-5CBA-4F35-8666-D5E96A823382}")]
		public Dictionary<Guid, System.Collections.ObjectModel.Collection<Guid>> ProcessActivitiesSelectedResults {
			get {
				return _processActivitiesSelectedResults ??
					(_processActivitiesSelectedResults = new Dictionary<Guid, System.Collections.ObjectModel.Collection<Guid>>());
			}
			set {
				_processActivitiesSelectedResults = value;
			}
		}

		public ICollection<BranchingDecision> MatchBranchingDecisions {
			get {
				return _matchBranchingDecisions;
			}
			set {
				// A BranchingDecisionCollection is kept as the same instance. Any other collection
				// is copied item by item into a new one, and a null value throws when the copy
				// loop runs.
				var branchingDecisionCollection = value as BranchingDecisionCollection;
				if (branchingDecisionCollection != null) {
					_matchBranchingDecisions = branchingDecisionCollection;
					return;
				}
				_matchBranchingDecisions = new BranchingDecisionCollection();
				foreach (var decision in value) {
					_matchBranchingDecisions.Add(decision);
				}
			}
		}

		#endregion

		#region Methods: Private

		private void Initialize() {
			BpmnElementName = "CSF";
		}

		/// <summary>
		/// Walks back from the flow's source. An activity source is yielded directly. A gateway
		/// source is searched through each of its incoming flows in turn, so an activity that
		/// reaches this flow only through gateways is still found. Any other source yields nothing.
		/// </summary>
		private IEnumerable<ProcessSchemaActivity> GetSourceRefProcessActivities(ProcessSchemaSequenceFlow flow) {
			var processSchemaActivity = flow.SourceRef as ProcessSchemaActivity;
			if (processSchemaActivity != null) {
				yield return processSchemaActivity;
			}
			if (flow.SourceRef is ProcessSchemaGateway) {
				foreach (var processFlowElement in flow.SourceRef.Incomings) {
					var nextActivities = GetSourceRefProcessActivities(processFlowElement);
					foreach (var nextActivity in nextActivities) {
						yield return nextActivity;
					}
				}
			}
		}

		/// <summary>
		/// Returns the "name" of the first JSON button entry whose "Id" text equals buttonId, and
		/// throws KeyNotFoundException when none matches.
		/// </summary>
		private string GetButtonCode(List<Dictionary<string, object>> buttonConfigs, string buttonId) {
			foreach (var item in buttonConfigs) {
				if (item["Id"].ToString() == buttonId) {
					return item["name"].ToString();
				}
			}
			throw new KeyNotFoundException(buttonId);
		}

		/// <summary>
		/// Same lookup for a localizable value list, where the code is taken from the "Tag" value.
		/// </summary>
		private string GetButtonCode(LocalizableParameterValuesList valuesList, string buttonId) {
			foreach (LocalizableParameterValues item in valuesList) {
				if (item["Id"].Value == buttonId) {
					return item["Tag"].Value;
				}
			}
			throw new KeyNotFoundException(buttonId);
		}

		/// <summary>
		/// Converts each result UId to its button code and keeps the original order. The buttons
		/// parameter's data value type chooses the format, and in the JSON case the text is parsed
		/// again for every result.
		/// </summary>
		private LinkedList<string> GetButtonsCode(ProcessSchemaParameter buttonsParameter, IEnumerable<Guid> activitiesResult) {
			var sourceValue = buttonsParameter.SourceValue;
			var buttonCodes = new LinkedList<string>();
			foreach (var activityResult in activitiesResult) {
				var resultStr = activityResult.ToString();
				string buttonCode;
				if (buttonsParameter.DataValueTypeUId == DataValueType.LocalizableParameterValuesListDataValueTypeUId) {
					var configs = sourceValue.LocalizableCollectionValue;
					buttonCode = GetButtonCode(configs, resultStr);
				} else {
					var configs = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(sourceValue.Value);
					buttonCode = GetButtonCode(configs, resultStr);
				}
				buttonCodes.AddLast(buttonCode);
			}
			return buttonCodes;
		}

		private void SpecifyConditionalSequenceFlow(ConditionalSequenceFlow conditionalSequenceFlow,
				KeyValuePair<Guid, System.Collections.ObjectModel.Collection<Guid>> activitiesSelectedResult) {
			// The key must resolve to an activity, because the cast throws for any other element
			// type.
			var processSchemaActivity = (ProcessSchemaActivity)ProcessSchema.GetBaseElementByUId(activitiesSelectedResult.Key);
			var resultParameter = processSchemaActivity.Parameters.GetResultParameter();
			var resultParameterPath = FlowSchemaGeneratorUtilities.GetProcessParameterPath(resultParameter.UId, processSchemaActivity.UId);
			var parameterPathes = new LinkedList<string>();
			parameterPathes.AddFirst(resultParameterPath);
			// For a pressed-button result, the stored UIds are button ids, so they are translated
			// into button codes through the activity's "Buttons" parameter. Otherwise the UIds are
			// passed on unchanged as activity results.
			if (resultParameter.Name == "PressedButtonCode") {
				var buttonsParameter = processSchemaActivity.Parameters.GetByName("Buttons");
				var buttonCodes = GetButtonsCode(buttonsParameter, activitiesSelectedResult.Value);
				conditionalSequenceFlow.PressedButtonsCode = buttonCodes;
			} else {
				var activitiesResultCollection = new LinkedList<Guid>();
				activitiesResultCollection.AddRange(activitiesSelectedResult.Value);
				conditionalSequenceFlow.ActivityResults = activitiesResultCollection;
			}
			conditionalSequenceFlow.ParameterPathes = parameterPathes;
			conditionalSequenceFlow.ResultParameterName = resultParameter.Name;
		}

		#endregion

		#region Methods: Protected

		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			switch (reader.CurrentName) {
				case ProcessActivitiesSelectedResultsPropertyName:
					// GV2 replaces the whole dictionary, while GV3 is read inside its nested
					// collection and added into the existing decision collection.
					_processActivitiesSelectedResults =
						reader.GetSerializableObjectValue<
							Dictionary<Guid, System.Collections.ObjectModel.Collection<Guid>>>();
					break;
				case MatchBranchingDecisionsPropertyName:
					reader.ReadInto();
					_matchBranchingDecisions.ReadMetaData(reader);
					reader.ReadOut();
					break;
			}
		}

		internal override SequenceFlow CreateSequenceFlowElement(FlowSchema flowSchema) {
			flowSchema.CheckArgumentNull("flowSchema");
			var sequenceFlow = flowSchema.CreateConditionalSequenceFlow(UId, Name);
			sequenceFlow.TargetFlowElementUId = TargetRefUId;
			sequenceFlow.SourceFlowElementUId = SourceRefUId;
			var activitiesResultis = ProcessActivitiesSelectedResults;
			var activitiesResultCount = activitiesResultis.Count;
			// Example: with no selected results and an empty ConditionExpression, the flow's
			// expression becomes "true". With one activity, the expression is left unset and
			// SpecifyConditionalSequenceFlow fills in the parameter data. Two or more activities
			// throw InvalidOperationException.
			if (activitiesResultCount == 0) {
				sequenceFlow.ExpressionText = ConditionExpression.IsNotNullOrEmpty() ? ConditionExpression : "true";
				return sequenceFlow;
			}
			if (activitiesResultCount != 1) {
				throw new InvalidOperationException();
			}
			// The dictionary has exactly one entry here, so a single MoveNext reaches it.
			var enumerator = activitiesResultis.GetEnumerator();
			enumerator.MoveNext();
			var activitiesSelectedResult = enumerator.Current;
			SpecifyConditionalSequenceFlow(sequenceFlow, activitiesSelectedResult);
			return sequenceFlow;
		}

		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			writer.WriteSerializableObjectValue(ProcessActivitiesSelectedResultsPropertyName,
				ProcessActivitiesSelectedResults, null);
			// The decisions are written as a collection, matching the ReadInto and ReadOut pair in
			// ApplyMetaDataValue.
			writer.WriteStartCollection(MatchBranchingDecisionsPropertyName);
			_matchBranchingDecisions.WriteMetaData(writer);
			writer.WriteFinishCollection();
		}
		public override object Clone() {
			return new ProcessSchemaConditionalFlow(this);
		}

		/// <summary>
		/// Starts the backward search for source activities from this flow.
		/// </summary>
		public IEnumerable<ProcessSchemaActivity> GetSourceRefProcessActivities() => GetSourceRefProcessActivities(this);


		#endregion
	}
	#endregion
}
