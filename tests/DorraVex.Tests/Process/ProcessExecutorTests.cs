namespace DorraVex.Tests.Process
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.DB;
	using DorraVex.Core.Process;
	using DorraVex.Tests.PostgreSql;
	using Xunit;

	/// <summary>
	/// A process of its own (start, a formula task, an exclusive gateway whose condition leads to a second formula
	/// task, end) saved through <see cref="ProcessSchemaManager"/> and run through the process executor of the
	/// user connection.
	/// </summary>
	[Collection("AppConnection")]
	public class ProcessExecutorTests
	{

		private const string SchemaName = "UsrProcessExecutorTest";

		private readonly UserConnection _userConnection;
		private readonly ProcessSchemaManager _manager;

		public ProcessExecutorTests(PostgreSqlApp app) {
			app.AppConnection.InitializeWorkspace("Default");
			_userConnection = app.UserConnection;
			_manager = _userConnection.ProcessSchemaManager;
		}

		private T Add<T>(ProcessSchema schema, T element, Guid laneUId) where T : ProcessSchemaFlowElement {
			element.UId = Guid.NewGuid();
			element.Name = typeof(T).Name + schema.FlowElements.Count;
			element.ContainerUId = laneUId;
			schema.FlowElements.Add(element);
			return element;
		}

		private void AddFlow(ProcessSchema schema, ProcessSchemaFlowElement source, ProcessSchemaFlowElement target,
				string condition = null) {
			ProcessSchemaSequenceFlow flow = condition == null
				? new ProcessSchemaSequenceFlow(schema, ProcessSchemaEditSequenceFlowType.Sequence)
				: new ProcessSchemaConditionalFlow(schema) { FlowType = ProcessSchemaEditSequenceFlowType.Conditional };
			flow.UId = Guid.NewGuid();
			flow.Name = "Flow" + schema.FlowElements.Count;
			flow.SourceRefUId = source.UId;
			flow.TargetRefUId = target.UId;
			flow.ConditionExpression = condition;
			schema.FlowElements.Add(flow);
		}

		private ProcessSchemaParameter AddParameter(ProcessSchema schema, string name) {
			var parameter = new ProcessSchemaParameter(schema) {
				UId = Guid.NewGuid(),
				Name = name,
				DataValueType = _userConnection.DataValueTypeManager.GetInstanceByName("Integer")
			};
			schema.Parameters.Add(parameter);
			return parameter;
		}

		/// <summary>
		/// Result = Input * 2; when Result &gt; 10 a second formula task adds 1.
		/// </summary>
		private void SaveSchema(Guid packageId) {
			var item = (ISchemaManagerItem<ProcessSchema>)((ISchemaManager)_manager)
				.CreateSchema(SchemaName, null, _userConnection, true);
			ProcessSchema schema = item.Instance;
			schema.IsInterpretable = true;
			schema.CreatedInPackageId = packageId;
			schema.PackageUId = packageId;
			item.PackageUId = packageId;
			string input = "[#" + AddParameter(schema, "Input").GetMetaPath() + "#]";
			ProcessSchemaParameter result = AddParameter(schema, "Result");
			string resultValue = "[#" + result.GetMetaPath() + "#]";
			var laneSet = new ProcessSchemaLaneSet(schema) { UId = Guid.NewGuid(), Name = "LaneSet1" };
			schema.LaneSets.Add(laneSet);
			var lane = new ProcessSchemaLane(schema) { UId = Guid.NewGuid(), Name = "Lane1", ContainerUId = laneSet.UId };
			laneSet.Lanes.Add(lane);
			var start = Add(schema, new ProcessSchemaStartEvent(schema), lane.UId);
			var twice = Add(schema, new ProcessSchemaFormulaTask(schema) {
				Body = input + " * 2", ResultParameterMetaPath = result.UId.ToString()
			}, lane.UId);
			var gateway = Add(schema, new ProcessSchemaExclusiveGateway(schema), lane.UId);
			var addOne = Add(schema, new ProcessSchemaFormulaTask(schema) {
				Body = resultValue + " + 1", ResultParameterMetaPath = result.UId.ToString()
			}, lane.UId);
			var end = Add(schema, new ProcessSchemaTerminateEvent(schema), lane.UId);
			AddFlow(schema, start, twice);
			AddFlow(schema, twice, gateway);
			AddFlow(schema, gateway, addOne, resultValue + " > 10");
			var defaultFlow = new ProcessSchemaSequenceFlow(schema, ProcessSchemaEditSequenceFlowType.Default) {
				UId = Guid.NewGuid(), Name = "DefaultFlow", SourceRefUId = gateway.UId, TargetRefUId = end.UId
			};
			schema.FlowElements.Add(defaultFlow);
			AddFlow(schema, addOne, end);
			// As the designer does, the item takes the extra properties of the schema (it is interpreted).
			item.Assign(schema);
			_manager.Save(_userConnection, item, true);
		}

		[Fact]
		public void Execute_SavedProcess_ReturnsResultOfTheBranchTaken() {
			// As on a request thread of a host, the schema resources are saved in the culture of the application.
			GeneralResourceStorage.CurrentCulture = GeneralResourceStorage.DefCulture;
			if (_manager.FindItemByName(SchemaName) == null) {
				Guid packageId = Guid.NewGuid();
				new Insert(_userConnection).Into("SysPackage")
					.Set("Id", Column.Parameter(packageId)).Set("UId", Column.Parameter(packageId))
					.Set("Name", Column.Parameter("UsrProcessTests"))
					.Set("SysWorkspaceId", Column.Parameter(_userConnection.Workspace.Id))
					.Execute();
				SaveSchema(packageId);
			}
			IProcessExecutor executor = _userConnection.ProcessEngine.ProcessExecutor;
			var results = new List<object>();
			foreach (string input in new[] { "3", "10" }) {
				ProcessDescriptor descriptor = executor.Execute(SchemaName,
					new Dictionary<string, string> { ["Input"] = input }, new[] { "Result" });
				Assert.Equal(ProcessStatus.Done, descriptor.ProcessStatus);
				results.Add(descriptor.ResultParameterValues["Result"]);
			}
			Assert.Equal(new object[] { 6, 21 }, results);
			Assert.Throws<ItemNotFoundException>(() => executor.Execute("UsrNoSuchProcess"));
		}

	}
}
