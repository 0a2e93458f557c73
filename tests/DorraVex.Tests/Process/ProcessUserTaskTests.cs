/*
 * Covers user tasks of their own in three tests. Two of them save a user task schema whose body
 * returns false, build the workspace into a newly started app, and run a process holding that
 * task. They then complete the task's element through the engine and check either that the process
 * ends or that a value given for Amount reaches a following formula. The third compiles a parent
 * task and two children in memory with Roslyn, loads the assembly, and checks which child gets a
 * generated CreateAmountParameter override and what that override returns.
 */
namespace DorraVex.Tests.Process
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Reflection;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.DB;
	using DorraVex.Core.Process;
	using DorraVex.Tests.CodeGeneration;
	using DorraVex.Tests.PostgreSql;
	using Microsoft.CodeAnalysis;
	using Microsoft.CodeAnalysis.CSharp;
	using Xunit;

	/// <summary>
	/// A process of its own with a user task of its own (compiled in the workspace assembly) waits at the task, and
	/// goes on when the task is completed through the engine.
	/// </summary>
	[Collection("AppConnection")]
	public class ProcessUserTaskTests : IDisposable
	{

		private readonly PostgreSqlApp _app;
		/// <summary>
		/// Set by SaveUserTaskSchema and used by Dispose; it stays Guid.Empty in the
		/// generated-source test, which creates no package.
		/// </summary>
		private Guid _packageUId;

		public ProcessUserTaskTests(PostgreSqlApp app) {
			_app = app;
		}

		public void Dispose() {
			DorraVex.Tests.Core.SchemaDesignTests.DeletePackage(_app.UserConnection, _packageUId);
		}

		private Guid SaveUserTaskSchema(UserConnection userConnection, string name) {
			_packageUId = DorraVex.Tests.Core.SchemaDesignTests.CreatePackage(userConnection, "UsrProcessUserTask");
			ProcessUserTaskSchemaManager manager = userConnection.ProcessUserTaskSchemaManager;
			var item = manager.CreateDesignSchema(userConnection, Guid.Empty, _packageUId, false);
			item.Name = item.Instance.Name = name;
			// Returning false from the body leaves the process waiting at the task until the task
			// is completed through the engine.
			item.Instance.ExecuteBody = "return false;";
			item.Instance.IsUserTask = item.Instance.SerializeToDB = true;
			// Amount is an Integer Variable parameter; the value test gives it at completion, and
			// the formula reads it.
			item.Instance.Parameters.Add(new ProcessSchemaParameter {
				UId = Guid.NewGuid(), Name = "Amount", Direction = ProcessSchemaParameterDirection.Variable,
				DataValueType = userConnection.DataValueTypeManager.GetInstanceByName("Integer")
			});
			Assert.True(manager.SaveSchema(item, userConnection));
			return item.UId;
		}

		/// <summary>
		/// Saves a user task of its own (with an Integer parameter Amount), builds the workspace and starts the library
		/// anew, which loads the build.
		/// </summary>
		private PostgreSqlApp StartWithUserTask(out Guid userTaskUId) {
			using (GeneralResourceStorage.CreateCultureScope(_app.UserConnection.CurrentUser.Culture)) {
				userTaskUId = SaveUserTaskSchema(_app.UserConnection,
					"UsrWaitingTask" + Guid.NewGuid().ToString("N").Substring(0, 8));
			}
			// Callers must use the returned app and make _app current again when done.
			var started = _app.BuildWorkspaceAndStart();
			return started;
		}

		/// <summary>
		/// ExecuteScalar takes the first element data row of the process, which is the waiting task
		/// as long as it is the only row.
		/// </summary>
		private static Guid ReadElementId(UserConnection userConnection, Guid processId) {
			return new Select(userConnection).Column("Id").From("SysProcessElementData")
				.Where("SysProcessId").IsEqual(Column.Parameter(processId)).ExecuteScalar<Guid>();
		}

		[Fact]
		public void CompleteExecuting_WaitingUserTask_ProcessGoesOn() {
			PostgreSqlApp started = StartWithUserTask(out Guid userTaskUId);
			try {
				UserConnection userConnection = started.UserConnection;
				ProcessSchema processSchema = ProcessJobSchemas.Save(userConnection, "UsrProcessUserTaskTest", null,
					schema => new ProcessSchemaFlowElement[] { new ProcessSchemaUserTask(schema, userTaskUId) });
				ProcessDescriptor descriptor = userConnection.ProcessEngine.ProcessExecutor.Execute(processSchema.Name);
				Assert.Equal(ProcessStatus.Running, descriptor.ProcessStatus);
				Guid elementId = ReadElementId(userConnection, descriptor.UId);
				// Without values, CompleteExecuting reports true when the element was completed,
				// and the process then runs to its end.
				Assert.True(userConnection.ProcessEngine.CompleteExecuting(elementId));
				Assert.Equal("Done", new Select(userConnection).Column("SysProcessStatus", "Name").From("SysProcessLog")
					.InnerJoin("SysProcessStatus").On("SysProcessStatus", "Id").IsEqual("SysProcessLog", "StatusId")
					.Where("SysProcessLog", "Id").IsEqual(Column.Parameter(descriptor.UId)).ExecuteScalar<string>());
			} finally {
				ProcessJobSchemas.DeletePackage(started.UserConnection);
				_app.MakeCurrent();
			}
		}

		/// <summary>
		/// A value given for the user task's parameter when it is completed through the engine reaches the element after
		/// it (the task used to write its own value over it).
		/// </summary>
		[Fact]
		public void CompleteExecuting_WaitingUserTaskWithValue_NextElementTakesIt() {
			PostgreSqlApp started = StartWithUserTask(out Guid userTaskUId);
			try {
				UserConnection userConnection = started.UserConnection;
				ProcessSchemaUserTask task = null;
				ProcessSchemaFormulaTask formula = null;
				ISchemaManagerItem<ProcessSchema> item = ProcessJobSchemas.Create(userConnection,
					"UsrProcessUserTaskValueTest" + Guid.NewGuid().ToString("N").Substring(0, 8), null, schema => {
						// The formula stores into Result, and the signal event after it keeps the
						// process waiting, so the parameter can be read once the formula has run.
						ProcessSchemaParameter result = ProcessJobSchemas.AddParameter(userConnection, schema, "Result");
						task = new ProcessSchemaUserTask(schema, userTaskUId);
						formula = new ProcessSchemaFormulaTask(schema) { ResultParameterMetaPath = result.UId.ToString() };
						var waiting = new ProcessSchemaIntermediateCatchSignalEvent(schema) {
							Message = "UsrProcessUserTaskValueTest", WaitingRandomSignal = true
						};
						return new ProcessSchemaFlowElement[] { task, formula, waiting };
					});
				// As the designer does once the element has its UId, the task takes the parameters of its schema.
				task.SynchronizeParameters();
				// With Amount given as 7 at completion, the formula yields 7 + 1 = 8 in Result.
				formula.Body = "[#" + task.Parameters.GetByName("Amount").GetMetaPath() + "#] + 1";
				// The item is saved only after the task's parameters and the formula body are in
				// place.
				userConnection.ProcessSchemaManager.Save(userConnection, item, true);
				IProcessEngine engine = userConnection.ProcessEngine;
				Guid processId = engine.ProcessExecutor.Execute(item.Name).UId;
				engine.CompleteExecuting(ReadElementId(userConnection, processId), new Dictionary<string, object> {
					["Amount"] = 7
				});
				Assert.Equal(8, engine.GetProcessByUId(processId.ToString(), true)
					.GetParameterValueByMetaPath(item.Instance.Parameters.GetByName("Result").GetMetaPath()));
			} finally {
				ProcessJobSchemas.DeletePackage(started.UserConnection);
				_app.MakeCurrent();
			}
		}

		/// <summary>
		/// User tasks derived from another compile: one whose inherited parameter is unchanged gets no
		/// Create&lt;Name&gt;Parameter override, and one whose parameter takes another data type and caption gets an
		/// override that sets them, the type a new instance from the schema's DataValueTypeManager.
		/// </summary>
		[Fact]
		public void GeneratedSource_InheritedParameterOfAnotherType_TakesNewInstanceOfType() {
			UserConnection userConnection = _app.UserConnection;
			ProcessUserTaskSchemaManager manager = userConnection.ProcessUserTaskSchemaManager;
			DataValueTypeManager dataValueTypeManager = userConnection.DataValueTypeManager;
			// The parent gets an Integer Amount with a caption; children created with parentItem
			// inherit it.
			ISchemaManagerItem parentItem = ((ISchemaManager)manager).CreateSchema("UsrParentTask", null,
				userConnection, true);
			var parent = (ProcessUserTaskSchema)parentItem.Instance;
			parent.Parameters.Add(new ProcessSchemaParameter {
				UId = Guid.NewGuid(), Name = "Amount", Caption = new DorraVex.Common.LocalizableString("Amount"),
				DataValueType = dataValueTypeManager.GetInstanceByName("Integer")
			});
			ProcessUserTaskSchema CreateChild(string name) => (ProcessUserTaskSchema)((ISchemaManager)manager)
				.CreateSchema(name, parentItem, userConnection, true).Instance;
			// sameChild keeps Amount as inherited, while child changes its type to Text and its
			// caption to Sum.
			ProcessUserTaskSchema sameChild = CreateChild("UsrSameTask"), child = CreateChild("UsrChildTask");
			child.Parameters.GetByName("Amount").DataValueType = dataValueTypeManager.GetInstanceByName("Text");
			child.Parameters.GetByName("Amount").Caption.Value = "Sum";
			CSharpCompilation compilation = null;
			// Each schema's sources are generated and compiled with its parent's name, and the
			// syntax trees are gathered into one compilation so the children resolve their
			// parent's class.
			foreach (ProcessUserTaskSchema schema in new[] { parent, sameChild, child }) {
				var resource = manager.GetSchemaCodeGeneratorResource(schema, Guid.NewGuid());
				CSharpCompilation schemaCompilation = GeneratedSources.Compile(
					manager.GetGenerator(userConnection).GenerateSources(resource), schema.Name, resource.ParentName);
				compilation = compilation?.AddSyntaxTrees(schemaCompilation.SyntaxTrees) ?? schemaCompilation;
			}
			var stream = new MemoryStream();
			// Only errors fail the check; warnings in the generated code are allowed.
			Assert.Empty(compilation.Emit(stream).Diagnostics.Where(diagnostic =>
				diagnostic.Severity == DiagnosticSeverity.Error));
			Type[] types = Assembly.Load(stream.ToArray()).GetTypes();
			// DeclaredOnly finds the method only when the type itself overrides it, not when it
			// inherits the method from the parent's class.
			MethodInfo GetCreateAmountParameter(string typeName) => types.Single(type => type.Name == typeName)
				.GetMethod("CreateAmountParameter", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
			Assert.Null(GetCreateAmountParameter("UsrSameTaskSchema"));
			// The child schema class is built with the manager as its constructor argument so that
			// its override can be invoked.
			var childSchema = (ProcessUserTaskSchema)Activator.CreateInstance(
				types.Single(type => type.Name == "UsrChildTaskSchema"), manager);
			var parameter = (ProcessSchemaParameter)GetCreateAmountParameter("UsrChildTaskSchema")
				.Invoke(childSchema, null);
			// The type must be TextDataValueType but not the very instance the manager returns for
			// Text, and the caption's resource manager name must be the child schema's.
			Assert.Equal((typeof(TextDataValueType), false, childSchema.GetResourceManagerName()),
				(parameter.DataValueType.GetType(),
					ReferenceEquals(parameter.DataValueType, dataValueTypeManager.GetInstanceByName("Text")),
					parameter.Caption.ResourceManagerName));
		}

	}
}
