/*
 * Saves processes whose start signal event listens for inserts or deletes of SysProcessElementToDo
 * records. It counts the SysProcessLog rows with the schema's Id to see how many processes
 * started. Save adds a suffix of its own to SchemaName, so each test gets a new schema. The
 * compiled test uses Create and StartCompiled instead, and makes the fixture app current again in
 * finally.
 */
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
	/// A process of its own whose start signal listens to the records added to an entity: saving such records
	/// starts one process each.
	/// </summary>
	[Collection("AppConnection")]
	public class ProcessRecordStartTests : IDisposable
	{

		private const string SchemaName = "UsrProcessRecordStartTest";

		private readonly PostgreSqlApp _app;
		private readonly UserConnection _userConnection;

		public ProcessRecordStartTests(PostgreSqlApp app) {
			_app = app;
			_userConnection = app.UserConnection;
		}

		public void Dispose() {
			ProcessJobSchemas.DeletePackage(_userConnection);
		}

		/// <summary>
		/// One SysProcessLog row per started process of the schema.
		/// </summary>
		private int CountStartedProcesses(Guid schemaId) {
			return new Select(_userConnection).Column(Func.Count("Id")).From("SysProcessLog")
				.Where("SysSchemaId").IsEqual(Column.Parameter(schemaId)).ExecuteScalar<int>();
		}

		[Fact]
		public void SaveRecord_ProcessStartsOnItsInsert_OneProcessStartsPerRecord() {
			EntitySchema entitySchema = _userConnection.EntitySchemaManager.GetInstanceByName("SysProcessElementToDo");
			ProcessSchema schema = ProcessJobSchemas.Save(_userConnection, SchemaName,
				s => new ProcessSchemaStartSignalEvent(s) {
					WaitingEntitySignal = true, EntitySignal = EntityChangeType.Inserted, EntitySchemaUId = entitySchema.UId
				}, s => new ProcessSchemaFlowElement[0]);
			// The count is taken before the saves, so the assert counts only the starts caused by
			// the two inserts below.
			int startedBefore = CountStartedProcesses(schema.Id);
			foreach (string title in new[] { "First record", "Second record" }) {
				Entity record = entitySchema.CreateEntity(_userConnection);
				record.SetDefColumnValues();
				record.SetColumnValue("Title", title);
				record.Save();
			}
			// Two inserts give two starts: startedBefore + 2.
			Assert.Equal(startedBefore + 2, CountStartedProcesses(schema.Id));
		}

		/// <summary>
		/// A process whose start signal listens to deleted records starts when such a record is deleted.
		/// </summary>
		[Fact]
		public void DeleteRecord_ProcessStartsOnItsDelete_ProcessStarts() {
			EntitySchema entitySchema = _userConnection.EntitySchemaManager.GetInstanceByName("SysProcessElementToDo");
			ProcessSchema schema = ProcessJobSchemas.Save(_userConnection, SchemaName,
				s => new ProcessSchemaStartSignalEvent(s) {
					WaitingEntitySignal = true, EntitySignal = EntityChangeType.Deleted, EntitySchemaUId = entitySchema.UId
				}, s => new ProcessSchemaFlowElement[0]);
			Entity record = entitySchema.CreateEntity(_userConnection);
			record.SetDefColumnValues();
			record.Save();
			// An insert does not match a Deleted signal, so nothing has started yet.
			Assert.Equal(0, CountStartedProcesses(schema.Id));
			record.Delete();
			// The delete starts the one process.
			Assert.Equal(1, CountStartedProcesses(schema.Id));
		}

		/// <summary>
		/// A compiled process starts on an insert as an interpreted one does, and is logged.
		/// </summary>
		[Fact]
		public void SaveRecord_CompiledProcessStartsOnItsInsert_ProcessStarts() {
			EntitySchema entitySchema = _userConnection.EntitySchemaManager.GetInstanceByName("SysProcessElementToDo");
			ISchemaManagerItem<ProcessSchema> item = ProcessJobSchemas.Create(_userConnection,
				SchemaName + Guid.NewGuid().ToString("N").Substring(0, 8), s => new ProcessSchemaStartSignalEvent(s) {
					WaitingEntitySignal = true, EntitySignal = EntityChangeType.Inserted, EntitySchemaUId = entitySchema.UId
				}, s => new ProcessSchemaFlowElement[0]);
			PostgreSqlApp started = ProcessJobSchemas.StartCompiled(_app, item);
			try {
				Entity record = entitySchema.CreateEntity(started.UserConnection);
				record.SetDefColumnValues();
				// The record is saved and deleted through the started app. The insert starts one
				// process, and the count of 1 shows that the delete starts none.
				record.Save();
				record.Delete();
				// Counted through the fixture's connection, because both apps use the same
				// database.
				Assert.Equal(1, CountStartedProcesses(item.Id));
			} finally {
				ProcessJobSchemas.DeletePackage(started.UserConnection);
				_app.MakeCurrent();
			}
		}

	}
}
