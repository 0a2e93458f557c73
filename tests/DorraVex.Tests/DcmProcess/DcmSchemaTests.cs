/*
 * CreateSchema builds the case schema against SysAdminUnit. Describe flattens stages, elements,
 * transitions, stage connections and schema values into ordered tuples. Each test compares the
 * schema with its round trip through SchemaMetaDataTests.SerializeThenDeserialize. The last test
 * maps each element's UId to one ProcessActivity inside a Process and checks which required
 * elements are still uncompleted.
 */
namespace DorraVex.Tests.DcmProcess
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using DorraVex.Core;
	using DorraVex.Core.DcmProcess;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Process;
	using DorraVex.Tests.PostgreSql;
	using Xunit;

	/// <summary>
	/// A case schema built in code as the designer builds it (an entity schema and its stage column, three stages, a
	/// required and an optional element in the first stage, transitions and stage connections): written to metadata and
	/// read back through the manager's serializer, and its required elements checked against a process whose required
	/// element still runs.
	/// </summary>
	[Collection("AppConnection")]
	public class DcmSchemaTests
	{

		private readonly UserConnection _userConnection;
		private readonly DcmSchemaManager _manager;

		public DcmSchemaTests(PostgreSqlApp app) {
			_userConnection = app.UserConnection;
			_manager = _userConnection.DcmSchemaManager;
		}

		private DcmSchema CreateSchema() {
			var schema = (DcmSchema)((ISchemaManager)_manager).CreateSchema("UsrCaseTest", null, _userConnection, true)
				.Instance;
			EntitySchema entitySchema = _userConnection.EntitySchemaManager.GetInstanceByName("SysAdminUnit");
			schema.EntitySchemaUId = entitySchema.UId;
			// The stage column is given by the UId of SysAdminUnit's Name column.
			schema.StageColumnUId = entitySchema.Columns.GetByName("Name").UId;
			foreach (string name in new[] { "Stage1", "Stage2", "Stage3" }) {
				// UIds and stage record ids are new on each call, so each test compares only
				// against its own schema.
				var stage = new DcmSchemaStage {
					UId = Guid.NewGuid(), Name = name, StageRecordId = Guid.NewGuid(), ParentMetaSchema = schema
				};
				schema.Stages.Add(stage);
			}
			DcmSchemaStage first = schema.Stages[0];
			// Only the first stage gets a transition type and a colour; the third is marked
			// unsuccessful. Describe checks that these values survive.
			first.TransitionType = TransitionType.AfterRequired;
			first.Color = "#FF0000";
			schema.Stages[2].IsSuccessful = false;
			// Task1 is required and Task2 optional. Each wraps a script task of the same name and
			// is contained in the first stage.
			foreach ((string name, RequiredType requiredType) in new[] {
					("Task1", RequiredType.Required), ("Task2", RequiredType.Optional) }) {
				var task = new ProcessSchemaScriptTask {
					UId = Guid.NewGuid(), Name = name, Body = "return true;", ParentMetaSchema = schema
				};
				first.Elements.Add(new DcmSchemaElement(task) {
					UId = Guid.NewGuid(), Name = name, Caption = name, RequiredType = requiredType, ContainerUId = first.UId,
					ParentMetaSchema = schema
				});
			}
			// Transition1 names only Task1. Transition2 runs after Task1 and targets Task2, so it
			// carries a SourceElementUId.
			schema.Transitions.Add(new DcmSchemaElementTransition {
				UId = Guid.NewGuid(), Name = "Transition1", ElementUId = first.Elements[0].UId, ParentMetaSchema = schema
			});
			schema.Transitions.Add(new AfterDcmSchemaElementTransition {
				UId = Guid.NewGuid(), Name = "Transition2", SourceElementUId = first.Elements[0].UId,
				ElementUId = first.Elements[1].UId, ParentMetaSchema = schema
			});
			// This joins consecutive stages, giving two connections for three stages: Stage1 to
			// Stage2 and Stage2 to Stage3.
			for (int i = 1; i < schema.Stages.Count; i++) {
				schema.StageConnections.Connections.Add(new DcmSchemaStageConnection {
					Source = schema.Stages[i - 1].UId, Target = schema.Stages[i].UId
				});
			}
			return schema;
		}

		private static IEnumerable<object> Describe(DcmSchema schema) {
			// The flow element's type name and UId check that each element still wraps its script
			// task. SourceElementUId is null for transitions that are not
			// AfterDcmSchemaElementTransition.
			return schema.Stages.Select(stage => (object)(stage.UId, stage.Name, stage.StageRecordId, stage.Color,
					stage.IsSuccessful, stage.TransitionType))
				.Concat(schema.Stages.SelectMany(stage => stage.Elements).Select(element => (object)(element.UId,
					element.Name, element.RequiredType, element.ContainerUId, element.ProcessFlowElement.GetType().Name,
					element.ProcessFlowElement.UId, element.ProcessFlowElement.Name)))
				.Concat(schema.Transitions.Select(transition => (object)(transition.GetType().Name, transition.UId,
					transition.ElementUId, (transition as AfterDcmSchemaElementTransition)?.SourceElementUId)))
				.Concat(schema.StageConnections.Connections.Select(connection => (object)(connection.Source,
					connection.Target)))
				.Append((schema.Name, schema.UId, schema.EntitySchemaUId, schema.StageColumnUId, schema.Enabled));
		}

		[Fact]
		public void DcmSchema_SerializeThenDeserialize_ReadsSameSchema() {
			DcmSchema schema = CreateSchema();
			DcmSchema result =
				DorraVex.Tests.Core.SchemaMetaDataTests.SerializeThenDeserialize(_manager, _userConnection, schema);
			Assert.Equal(Describe(schema), Describe(result));
			Assert.True(result.Transitions.All(transition => transition.Validate()));
			// Transition1 has no source set, yet after reading its SourceElement is the first
			// stage, which contains Task1.
			Assert.Equal(result.Stages[0].UId, result.Transitions[0].SourceElement.UId);
		}

		[Fact]
		public void DcmSchema_StageConnectionsWithNames_ReadsEveryConnection() {
			DcmSchema schema = CreateSchema();
			List<DcmSchemaStageConnection> connections = schema.StageConnections.Connections;
			// CreateSchema leaves connections without UId or name; here they become Connection1
			// and Connection2.
			for (int i = 0; i < connections.Count; i++) {
				connections[i].UId = Guid.NewGuid();
				connections[i].Name = "Connection" + (i + 1);
			}
			DcmSchema result =
				DorraVex.Tests.Core.SchemaMetaDataTests.SerializeThenDeserialize(_manager, _userConnection, schema);
			Assert.Equal(
				schema.StageConnections.Connections.Select(connection => (connection.UId, connection.Name,
					connection.Source, connection.Target)),
				result.StageConnections.Connections.Select(connection => (connection.UId, connection.Name,
					connection.Source, connection.Target)));
			Assert.Equal(Describe(schema), Describe(result));
		}

		[Fact]
		public void RequiredElements_RunningRequiredElement_IsReportedUncompleted() {
			DcmSchema schema = CreateSchema();
			DcmSchemaStage stage = schema.Stages[0];
			var process = new Process(_userConnection);
			foreach (DcmSchemaElement element in stage.Elements) {
				// Each element's UId maps to one activity that points back through
				// SchemaElementUId and starts as Running.
				process.FlowElements[element.UId] = new Collection<ProcessFlowElement> {
					new ProcessActivity(_userConnection) { SchemaElementUId = element.UId, Status = ProcessStatus.Running }
				};
			}
			// Task2 is running too, but only the required Task1 is reported.
			Assert.Equal(new[] { "Task1" }, DcmEntityUtilities.GetRequiredUncompletedElements(stage, process));
			// CanSkipAutoTransition takes no process. It turns true below only after Task1 is made
			// optional.
			Assert.False(stage.CanSkipAutoTransition());
			// Marking Task1's activity as Done empties the list while Task1 stays required.
			process.FlowElements[stage.Elements[0].UId][0].Status = ProcessStatus.Done;
			Assert.Empty(DcmEntityUtilities.GetRequiredUncompletedElements(stage, process));
			stage.Elements[0].RequiredType = RequiredType.Optional;
			Assert.True(stage.CanSkipAutoTransition());
		}

	}
}
