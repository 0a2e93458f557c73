/*
 * Tests share one connection and its process schema manager, which the AppConnection collection
 * fixture supplies. CreateSchema builds a fresh, unsaved schema on each call, and the tests then
 * change it. AddFlow wires elements by UId. Describe turns a schema into tuples that compare by
 * value, which the round-trip test uses. CompileGeneratedSource runs the manager's generator and
 * fails the test on any compile error. Tests that need a saved schema go through ProcessJobSchemas
 * and delete its package afterwards.
 */
namespace DorraVex.Tests.Process
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.CodeGeneration;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Process;
	using DorraVex.Tests.CodeGeneration;
	using DorraVex.Tests.PostgreSql;
	using Microsoft.CodeAnalysis;
	using Microsoft.CodeAnalysis.CSharp;
	using Xunit;

	/// <summary>
	/// A process schema built in code as the designer builds it (start event, script task, exclusive gateway with
	/// a conditional and a default flow, end event, a parameter): written to JSON metadata and read back through
	/// the manager's serializer, and its C# source generated and compiled with Roslyn against the library.
	/// </summary>
	[Collection("AppConnection")]
	public class ProcessSchemaTests
	{

		/// <summary>
		/// Taken from the shared fixture, so every test here works against the same database and
		/// workspace.
		/// </summary>
		private readonly UserConnection _userConnection;
		private readonly ProcessSchemaManager _manager;

		public ProcessSchemaTests(PostgreSqlApp app) {
			_userConnection = app.UserConnection;
			_manager = _userConnection.ProcessSchemaManager;
		}

		/// <summary>
		/// The schema is never saved. Each test gets its own copy and may add elements to it
		/// without affecting other tests.
		/// </summary>
		private ProcessSchema CreateSchema() {
			var schema = (ProcessSchema)((ISchemaManager)_manager)
				.CreateSchema("UsrProcessTest", null, _userConnection, true).Instance;
			// This is the schema's only parameter. The gateway's condition and the catch-event
			// test reach it through Parameters.First().
			schema.Parameters.Add(new ProcessSchemaParameter(schema) {
				UId = Guid.NewGuid(),
				Name = "UsrAmount",
				DataValueType = _userConnection.DataValueTypeManager.GetInstanceByName("Integer")
			});
			var laneSet = new ProcessSchemaLaneSet(schema) { UId = Guid.NewGuid(), Name = "LaneSet1" };
			schema.LaneSets.Add(laneSet);
			var lane = new ProcessSchemaLane(schema) { UId = Guid.NewGuid(), Name = "Lane1", ContainerUId = laneSet.UId };
			laneSet.Lanes.Add(lane);
			var start = new ProcessSchemaStartEvent(schema) { UId = Guid.NewGuid(), Name = "Start1" };
			var script = new ProcessSchemaScriptTask(schema) {
				UId = Guid.NewGuid(), Name = "ScriptTask1", Body = "return true;"
			};
			var gateway = new ProcessSchemaExclusiveGateway(schema) { UId = Guid.NewGuid(), Name = "Gateway1" };
			var end = new ProcessSchemaTerminateEvent(schema) { UId = Guid.NewGuid(), Name = "End1" };
			// All four nodes go into the single lane. The flows are added only after them, so the
			// first flow is named Flow4.
			foreach (ProcessSchemaFlowElement element in new ProcessSchemaFlowElement[] { start, script, gateway, end }) {
				element.ContainerUId = lane.UId;
				schema.FlowElements.Add(element);
			}
			AddFlow(schema, start, script, ProcessSchemaEditSequenceFlowType.Sequence, null);
			AddFlow(schema, script, gateway, ProcessSchemaEditSequenceFlowType.Sequence, null);
			// The condition points at the parameter through its meta path inside [# #]. Both the
			// conditional flow and the default flow lead to the end event, so the gateway has two
			// outgoing flows.
			AddFlow(schema, gateway, end, ProcessSchemaEditSequenceFlowType.Conditional,
				"[#" + schema.Parameters.First().GetMetaPath() + "#] > 0");
			AddFlow(schema, gateway, end, ProcessSchemaEditSequenceFlowType.Default, null);
			return schema;
		}

		/// <summary>
		/// Unlike ProcessJobSchemas.AddFlow, the flow type alone chooses the conditional class
		/// here, not whether a condition is given. FlowType is then set on both classes.
		/// </summary>
		private static void AddFlow(ProcessSchema schema, ProcessSchemaFlowElement source,
				ProcessSchemaFlowElement target, ProcessSchemaEditSequenceFlowType flowType, string condition) {
			ProcessSchemaSequenceFlow flow = flowType == ProcessSchemaEditSequenceFlowType.Conditional
				? new ProcessSchemaConditionalFlow(schema)
				: new ProcessSchemaSequenceFlow(schema, flowType);
			flow.UId = Guid.NewGuid();
			// The count is taken before the flow is added. Each add raises it, so every flow name
			// in one schema differs.
			flow.Name = "Flow" + schema.FlowElements.Count;
			flow.FlowType = flowType;
			flow.SourceRefUId = source.UId;
			flow.TargetRefUId = target.UId;
			flow.ConditionExpression = condition;
			schema.FlowElements.Add(flow);
		}

		/// <summary>
		/// The generator resource gets a new random UId. Warnings are allowed; only diagnostics of
		/// Error severity fail the test.
		/// </summary>
		private CSharpCompilation CompileGeneratedSource(ProcessSchema schema) {
			var resource = _manager.GetSchemaCodeGeneratorResource(schema, Guid.NewGuid());
			EntityCollection sources = _manager.GetGenerator(_userConnection).GenerateSources(resource);
			CSharpCompilation compilation = GeneratedSources.Compile(sources, schema.Name, resource.ParentName);
			Assert.Empty(compilation.GetDiagnostics().Where(d => d.Severity == DiagnosticSeverity.Error));
			return compilation;
		}

		/// <summary>
		/// Sequence-flow and script-task fields come out null for elements of other types. The
		/// boxed value tuples compare field by field, and Assert.Equal compares the sequences in
		/// order. That means flow elements, parameters and lanes must also come back in the same
		/// order.
		/// </summary>
		private static IEnumerable<object> Describe(ProcessSchema schema) {
			return schema.FlowElements.Select(element => (object)(element.GetType().Name, element.UId, element.Name,
					(element as ProcessSchemaSequenceFlow)?.SourceRefUId, (element as ProcessSchemaSequenceFlow)?.TargetRefUId,
					(element as ProcessSchemaSequenceFlow)?.FlowType, (element as ProcessSchemaSequenceFlow)?.ConditionExpression,
					(element as ProcessSchemaScriptTask)?.Body, element.ContainerUId))
				.Concat(schema.Parameters.Select(parameter => (object)(parameter.Name, parameter.UId,
					parameter.DataValueType.UId)))
				.Concat(schema.LaneSets.SelectMany(laneSet => laneSet.Lanes)
					.Select(lane => (object)(lane.Name, lane.UId, lane.ContainerUId)))
				.Append((schema.Name, schema.UId));
		}

		[Fact]
		public void ProcessSchema_SerializeThenDeserialize_ReadsSameSchema() {
			ProcessSchema schema = CreateSchema();
			ProcessSchema result =
				DorraVex.Tests.Core.SchemaMetaDataTests.SerializeThenDeserialize(_manager, _userConnection, schema);
			Assert.Equal(Describe(schema), Describe(result));
		}

		/// <summary>
		/// A Text constant is kept in the schema's resources, which are read after the metadata.
		/// </summary>
		[Fact]
		public void Save_TextParameterWithConstant_ReadsTheConstantBack() {
			// The finally block removes the tests' package even when the assertion fails, so a
			// later run starts without it.
			try {
				// The callback adds the parameter and returns no elements, so the saved schema is
				// just start then terminate. Save appends an 8-character suffix to the name.
				ProcessSchema schema = ProcessJobSchemas.Save(_userConnection, "UsrProcessTextConstantTest", null, processSchema => {
					var parameter = new ProcessSchemaParameter(processSchema) {
						UId = Guid.NewGuid(), Name = "UsrText",
						DataValueType = _userConnection.DataValueTypeManager.GetInstanceByName("Text")
					};
					parameter.SourceValue.Source = ProcessSchemaParameterValueSource.ConstValue;
					parameter.SourceValue.Value = "Constant";
					processSchema.Parameters.Add(parameter);
					return new ProcessSchemaFlowElement[0];
				});
				// The schema here is read back from metadata by Save, so the value shows what
				// storage kept.
				Assert.Equal("Constant", schema.Parameters.GetByName("UsrText").SourceValue.Value);
			} finally {
				ProcessJobSchemas.DeletePackage(_userConnection);
			}
		}

		/// <summary>
		/// A host's own element derived from the parametrized flow node.
		/// </summary>
		private class UsrParametrizedElement : ProcessSchemaParametrizedFlowNode
		{
			public UsrParametrizedElement(ProcessSchema processSchema) : base(processSchema) {
			}
		}

		[Fact]
		public void GetLocalizableValues_HostParametrizedElement_IncludesItsParameterCaption() {
			ProcessSchema schema = CreateSchema();
			var element = new UsrParametrizedElement(schema) { UId = Guid.NewGuid(), Name = "UsrElement1" };
			schema.FlowElements.Add(element);
			// The first collection runs while the element has no parameters. The list is cleared
			// before the second run, so only that run's values are checked.
			var values = new List<LocalizableValue>();
			schema.GetLocalizableValues(values);
			var parameter = new ProcessSchemaParameter(schema) {
				UId = Guid.NewGuid(), Name = "UsrText", Caption = new DorraVex.Common.LocalizableString("Text"),
				DataValueType = _userConnection.DataValueTypeManager.GetInstanceByName("Text")
			};
			element.Parameters.Add(parameter);
			values.Clear();
			schema.GetLocalizableValues(values);
			Assert.Contains(parameter.Caption, values);
		}

		[Fact]
		public void GeneratedSource_Compiles() {
			ProcessSchema schema = CreateSchema();
			CSharpCompilation compilation = CompileGeneratedSource(schema);
			// The generated type's full name is the manager's namespace plus the schema name.
			Assert.NotNull(compilation.GetTypeByMetadataName(_manager.Namespace + ".UsrProcessTest"));
		}

		[Fact]
		public void GeneratedSource_LaneWithChildLaneSet_Compiles() {
			ProcessSchema schema = CreateSchema();
			ProcessSchemaLane lane = schema.LaneSets.First().Lanes.First();
			// The child lane set is linked both ways, ParentLane and ChildLaneSet, and is also
			// added to the schema's lane sets. The only check is that the source compiles without
			// errors.
			var childLaneSet = new ProcessSchemaLaneSet(schema) { UId = Guid.NewGuid(), Name = "LaneSet2", ParentLane = lane };
			lane.ChildLaneSet = childLaneSet;
			schema.LaneSets.Add(childLaneSet);
			CompileGeneratedSource(schema);
		}

		/// <summary>
		/// Only the inherited method modified in the child schema is an override, and its body is generated.
		/// </summary>
		[Fact]
		public void InitializeModifiedInSchemaUId_ChildModifiesParentMethod_MarksOnlyItOverride() {
			ProcessSchema parent = CreateSchema();
			parent.Methods.Add(new SchemaMethod { UId = Guid.NewGuid(), Name = "UsrCompute", ResultValueTypeName = "int",
				Body = "return 1;" });
			// The child is created with the parent's manager item as parent, so it inherits
			// UsrCompute, which is looked up next.
			var child = (ProcessSchema)((ISchemaManager)_manager)
				.CreateSchema("UsrProcessTestChild", (ISchemaManagerItem)parent.ManagerItem, _userConnection, true).Instance;
			SchemaMethod overridden = child.Methods.GetByName("UsrCompute");
			// This marks the method as changed in the child, and its body now differs from the
			// parent's "return 1;".
			overridden.ModifiedInSchemaUId = child.UId;
			overridden.Body = "return 42;";
			// UsrOwn exists only in the child, so it is expected not to be an override.
			child.Methods.Add(new SchemaMethod { UId = Guid.NewGuid(), Name = "UsrOwn", Body = "" });
			child.InitializeModifiedInSchemaUId();
			Assert.Equal(new[] { true, false }, new[] { overridden.IsOverride, child.Methods.GetByName("UsrOwn").IsOverride });
			var resource = _manager.GetSchemaCodeGeneratorResource(child, Guid.NewGuid());
			EntityCollection sources = _manager.GetGenerator(_userConnection).GenerateSources(resource);
			// A match on "return 42;" can only come from the child's body, since the parent's body
			// returns 1.
			Assert.Contains(sources, source => new System.IO.StreamReader(source.GetStreamValue("Source")).ReadToEnd()
				.Contains("return 42;"));
		}

		/// <summary>
		/// The script task's conditional flow to a message catch event closes its block, so the task's next
		/// target is written unwrapped.
		/// </summary>
		[Fact]
		public void GeneratedSource_ConditionalFlowToCatchEventThenAnotherTarget_Compiles() {
			ProcessSchema schema = CreateSchema();
			ProcessSchemaFlowElement script = schema.FlowElements.GetByName("ScriptTask1");
			ProcessSchemaFlowElement end = schema.FlowElements.GetByName("End1");
			var catchEvent = new ProcessSchemaIntermediateCatchMessageEvent(schema) {
				UId = Guid.NewGuid(), Name = "CatchMessage1", ContainerUId = script.ContainerUId
			};
			schema.FlowElements.Add(catchEvent);
			// The script task already has a flow to the gateway. This adds a conditional flow to
			// the catch event and then a plain flow to the end, giving it three outgoing flows.
			AddFlow(schema, script, catchEvent, ProcessSchemaEditSequenceFlowType.Conditional,
				"[#" + schema.Parameters.First().GetMetaPath() + "#] > 1");
			AddFlow(schema, script, end, ProcessSchemaEditSequenceFlowType.Sequence, null);
			CompileGeneratedSource(schema);
		}

	}
}
