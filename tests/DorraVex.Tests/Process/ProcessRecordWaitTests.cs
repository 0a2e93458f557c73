/*
 * Builds a one-element process whose intermediate signal event waits for an update of one
 * SysProcessElementToDo record, starts it, then saves the record and reads the process status from
 * SysProcessLog joined to SysProcessStatus. CreateRecordSignalEvent shapes the event for both
 * tests and can narrow it to one column, and GetProcessStatus is the shared check. Each test
 * stores its record in _record, and Dispose deletes that record along with the package the process
 * schemas were saved in.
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
	/// A process of its own that waits at a signal event for a change of a given record goes on when the record is
	/// saved changed.
	/// </summary>
	[Collection("AppConnection")]
	public class ProcessRecordWaitTests : IDisposable
	{

		private readonly UserConnection _userConnection;

		/// <summary>
		/// Set by each test as soon as the record is created, so Dispose deletes it even when an
		/// assertion fails; it stays null when no test created one, which the null-conditional call
		/// in Dispose allows for.
		/// </summary>
		private Entity _record;

		public ProcessRecordWaitTests(PostgreSqlApp app) {
			_userConnection = app.UserConnection;
		}

		public void Dispose() {
			ProcessJobSchemas.DeletePackage(_userConnection);
			_record?.Delete();
		}

		/// <summary>
		/// Only updates are listened to. With no column given, any saved change of the record
		/// counts; with a column UId, the event lists that column and sets HasEntityColumnChange.
		/// </summary>
		private static ProcessSchemaFlowElement CreateRecordSignalEvent(ProcessSchema schema, Guid entitySchemaUId,
				Guid recordId, Guid? changedColumnUId = null) {
			var signalEvent = new ProcessSchemaIntermediateCatchSignalEvent(schema) {
				WaitingRandomSignal = false, WaitingEntitySignal = true, EntitySignal = EntityChangeType.Updated,
				EntitySchemaUId = entitySchemaUId, HasEntityColumnChange = changedColumnUId.HasValue
			};
			if (changedColumnUId.HasValue) {
				signalEvent.EntityChangedColumns.Add(changedColumnUId.Value.ToString());
			}
			// The record to wait on is fixed as a constant in the event's RecordId parameter,
			// stored as the Guid's string form.
			ProcessSchemaParameter parameter = signalEvent.Parameters.GetByName("RecordId");
			parameter.SourceValue.Source = ProcessSchemaParameterValueSource.ConstValue;
			parameter.SourceValue.Value = recordId.ToString();
			return signalEvent;
		}

		private string GetProcessStatus(Guid processId) {
			return new Select(_userConnection).Column("SysProcessStatus", "Name").From("SysProcessLog")
				.InnerJoin("SysProcessStatus").On("SysProcessStatus", "Id").IsEqual("SysProcessLog", "StatusId")
				.Where("SysProcessLog", "Id").IsEqual(Column.Parameter(processId)).ExecuteScalar<string>();
		}

		[Fact]
		public void SaveRecord_ProcessWaitsForItsChange_GoesOn() {
			EntitySchema entitySchema = _userConnection.EntitySchemaManager.GetInstanceByName("SysProcessElementToDo");
			Entity record = _record = entitySchema.CreateEntity(_userConnection);
			record.SetDefColumnValues();
			record.SetColumnValue("Title", "Waited record");
			record.Save();
			string name = ProcessJobSchemas.Save(_userConnection, "UsrProcessRecordWaitTest", null, schema => new[] {
				CreateRecordSignalEvent(schema, entitySchema.UId, record.PrimaryColumnValue)
			}).Name;
			// Execute returns while the process waits at the event, so the process UId is taken
			// before the record changes.
			Guid processId = _userConnection.ProcessEngine.ProcessExecutor.Execute(name).UId;
			record.SetColumnValue("Title", "Changed record");
			record.Save();
			// The status is read straight after the save, with no waiting, so the save itself must
			// have moved the process on.
			Assert.Equal("Done", GetProcessStatus(processId));
		}

		[Fact]
		public void SaveRecord_ProcessWaitsForChangeOfColumn_GoesOnOnlyWhenItChanges() {
			EntitySchema entitySchema = _userConnection.EntitySchemaManager.GetInstanceByName("SysProcessElementToDo");
			Entity record = _record = entitySchema.CreateEntity(_userConnection);
			record.SetDefColumnValues();
			record.SetColumnValue("Title", "Waited record");
			record.Save();
			string name = ProcessJobSchemas.Save(_userConnection, "UsrProcessColumnWaitTest", null, schema => new[] {
				CreateRecordSignalEvent(schema, entitySchema.UId, record.PrimaryColumnValue,
					entitySchema.Columns.GetByName("Title").UId)
			}).Name;
			Guid processId = _userConnection.ProcessEngine.ProcessExecutor.Execute(name).UId;
			record.SetColumnValue("Subject", "Changed subject");
			record.Save();
			// Changing only Subject leaves the event waiting, because Title is the one column
			// whose change counts.
			Assert.NotEqual("Done", GetProcessStatus(processId));
			record.SetColumnValue("Title", "Changed record");
			record.Save();
			Assert.Equal("Done", GetProcessStatus(processId));
		}

	}
}
