namespace DorraVex.Tests.Process
{
	using System;
	using System.Linq;
	using DorraVex.Core;
	using DorraVex.Core.Process;
	using DorraVex.Tests.PostgreSql;
	using Xunit;

	/// <summary>
	/// Administration of a process of its own: disabling and enabling it, the run statistics of its elements and
	/// the validation of its design.
	/// </summary>
	[Collection("AppConnection")]
	public class ProcessAdministrationTests : IDisposable
	{

		private readonly UserConnection _userConnection;
		private readonly ProcessSchemaManager _manager;

		public ProcessAdministrationTests(PostgreSqlApp app) {
			app.AppConnection.InitializeWorkspace("Default");
			_userConnection = app.UserConnection;
			_manager = _userConnection.ProcessSchemaManager;
		}

		public void Dispose() {
			ProcessJobSchemas.DeletePackage(_userConnection);
		}

		private ProcessSchema SaveSchema() {
			return ProcessJobSchemas.Save(_userConnection, "UsrProcessAdministrationTest", null,
				schema => new ProcessSchemaFlowElement[0]);
		}

		[Fact]
		public void DisableProcess_ThenEnableProcess_SwitchesWhetherTheProcessIsEnabled() {
			ProcessSchema schema = SaveSchema();
			_manager.DisableProcess(_userConnection, schema.Id);
			Assert.False(_manager.GetIsProcessEnabled(schema.Id));
			_manager.EnableProcess(_userConnection, schema.Id);
			Assert.True(_manager.GetIsProcessEnabled(schema.Id));
		}

		[Fact]
		public void GetProcessStatisticInfo_RunProcess_CountsEachElementOnce() {
			ProcessSchema schema = SaveSchema();
			ProcessDescriptor descriptor = _userConnection.ProcessEngine.ProcessExecutor.Execute(schema.Name);
			Assert.Equal(ProcessStatus.Done, descriptor.ProcessStatus);
			var statistics = _manager.GetProcessStatisticInfo(descriptor.UId, _userConnection);
			Guid endUId = schema.FlowElements.First(element => element is ProcessSchemaTerminateEvent).UId;
			Assert.Equal(1, statistics[endUId]);
		}

		[Fact]
		public void GetProcessValidationResult_OwnAndForceCompiledSchema_InterpretsOnlyTheOwn() {
			ProcessSchema schema = ProcessJobSchemas.Create(_userConnection, "UsrProcessValidationTest", null,
				s => new ProcessSchemaFlowElement[0]).Instance;
			Assert.Equal(ExecutionMode.Interpretable, _manager.GetProcessValidationResult(schema, _userConnection).ExecutionMode);
			schema.UseForceCompile = true;
			Assert.Equal(ExecutionMode.Compile, _manager.GetProcessValidationResult(schema, _userConnection).ExecutionMode);
		}

	}
}
