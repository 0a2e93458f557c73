namespace DorraVex.Tests.Process
{
	using System;
	using DorraVex.Core;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Process;
	using DorraVex.Tests.PostgreSql;
	using Xunit;

	/// <summary>
	/// A process of its own that waits at a signal event for a change of a given record goes on when the record is
	/// saved changed.
	/// </summary>
	[Collection("AppConnection")]
	public class ProcessRecordWaitTests : IDisposable
	{

		private readonly UserConnection _userConnection;

		public ProcessRecordWaitTests(PostgreSqlApp app) {
			app.AppConnection.InitializeWorkspace("Default");
			_userConnection = app.UserConnection;
		}

		public void Dispose() {
			ProcessJobSchemas.DeletePackage(_userConnection);
		}

		private static ProcessSchemaFlowElement CreateRecordSignalEvent(ProcessSchema schema, Guid entitySchemaUId,
				Guid recordId) {
			var signalEvent = new ProcessSchemaIntermediateCatchSignalEvent(schema) {
				WaitingRandomSignal = false, WaitingEntitySignal = true, EntitySignal = EntityChangeType.Updated,
				EntitySchemaUId = entitySchemaUId
			};
			ProcessSchemaParameter parameter = signalEvent.Parameters.GetByName("RecordId");
			parameter.SourceValue.Source = ProcessSchemaParameterValueSource.ConstValue;
			parameter.SourceValue.Value = recordId.ToString();
			return signalEvent;
		}

		[Fact]
		public void SaveRecord_ProcessWaitsForItsChange_GoesOn() {
			EntitySchema entitySchema = _userConnection.EntitySchemaManager.GetInstanceByName("SysProcessElementToDo");
			Entity record = entitySchema.CreateEntity(_userConnection);
			record.SetDefColumnValues();
			record.SetColumnValue("Title", "Waited record");
			record.Save();
			string name = ProcessJobSchemas.Save(_userConnection, "UsrProcessRecordWaitTest", null, schema => new[] {
				CreateRecordSignalEvent(schema, entitySchema.UId, record.PrimaryColumnValue)
			}).Name;
			Guid processId = _userConnection.ProcessEngine.ProcessExecutor.Execute(name).UId;
			record.SetColumnValue("Title", "Changed record");
			record.Save();
			Assert.Equal("Done", new Select(_userConnection).Column("SysProcessStatus", "Name").From("SysProcessLog")
				.InnerJoin("SysProcessStatus").On("SysProcessStatus", "Id").IsEqual("SysProcessLog", "StatusId")
				.Where("SysProcessLog", "Id").IsEqual(Column.Parameter(processId)).ExecuteScalar<string>());
		}

	}
}
