/*
 * Saves small process schemas whose flow stops at an intermediate catch signal event and starts
 * them through the executor. The processes are then moved on either by throwing the signal or by
 * completing the waiting element's SysProcessElementData row through the engine. StartTwo saves
 * the schema and starts two instances, checking that the first one is left running; ReadStatus and
 * ReadWaitingElementId read the log status and the element row by process UId. Two tests pass
 * parameter values at completion, one for a compiled process started in its own app and one for an
 * interpreted process waiting on a record. Both check that the value reached a process parameter.
 */
namespace DorraVex.Tests.Process
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Process;
	using DorraVex.Tests.PostgreSql;
	using Xunit;

	/// <summary>
	/// Processes of their own that wait at an intermediate signal event go on when the signal is thrown, or when
	/// the waiting element is completed through the engine, with and without parameter values.
	/// </summary>
	[Collection("AppConnection")]
	public class ProcessSignalTests : IDisposable
	{

		private readonly PostgreSqlApp _app;
		private readonly UserConnection _userConnection;

		public ProcessSignalTests(PostgreSqlApp app) {
			_app = app;
			_userConnection = app.UserConnection;
		}

		public void Dispose() {
			ProcessJobSchemas.DeletePackage(_userConnection);
		}

		/// <summary>
		/// The callback builds the single waiting element. Only the first instance's status is
		/// asserted here, and the returned array holds the first and second process UIds in that
		/// order.
		/// </summary>
		private Guid[] StartTwo(string schemaName, Func<ProcessSchema, ProcessSchemaFlowElement> createWaiting) {
			string name = ProcessJobSchemas.Save(_userConnection, schemaName, null,
				schema => new[] { createWaiting(schema) }).Name;
			ProcessDescriptor descriptor = _userConnection.ProcessEngine.ProcessExecutor.Execute(name);
			Assert.Equal(ProcessStatus.Running, descriptor.ProcessStatus);
			return new[] { descriptor.UId, _userConnection.ProcessEngine.ProcessExecutor.Execute(name).UId };
		}

		private string ReadStatus(Guid processId) {
			return new Select(_userConnection).Column("SysProcessStatus", "Name").From("SysProcessLog")
				.InnerJoin("SysProcessStatus").On("SysProcessStatus", "Id").IsEqual("SysProcessLog", "StatusId")
				.Where("SysProcessLog", "Id").IsEqual(Column.Parameter(processId)).ExecuteScalar<string>();
		}

		/// <summary>
		/// ExecuteScalar yields the first row's Id, so the result is the waiting element only while
		/// the process has a single element data row, as the tests here expect.
		/// </summary>
		private Guid ReadWaitingElementId(Guid processId) {
			return new Select(_userConnection).Column("Id").From("SysProcessElementData")
				.Where("SysProcessId").IsEqual(Column.Parameter(processId)).ExecuteScalar<Guid>();
		}

		private ProcessSchemaFlowElement CreateSignalEvent(ProcessSchema schema, string signal) {
			// WaitingRandomSignal makes the event wait for the named message; both instances from
			// StartTwo wait for the same message.
			return new ProcessSchemaIntermediateCatchSignalEvent(schema) { Message = signal, WaitingRandomSignal = true };
		}

		[Fact]
		public void ThrowSignal_TwoProcessesWaitingForIt_BothGoOn() {
			const string signal = "UsrProcessSignalTestSignal";
			Guid[] started = StartTwo("UsrProcessSignalTest", schema => CreateSignalEvent(schema, signal));
			Guid first = started[0], second = started[1];
			// One throw of the message reaches every process waiting for it, so both instances are
			// expected to be done.
			_userConnection.ProcessEngine.ThrowSignal(null, signal);
			Assert.Equal(new[] { "Done", "Done" }, new[] { ReadStatus(first), ReadStatus(second) });
		}

		[Fact]
		public void CompleteExecuting_WaitingElement_ProcessGoesOn() {
			Guid[] started = StartTwo("UsrProcessCompleteTest",
				schema => CreateSignalEvent(schema, "UsrProcessCompleteTestSignal"));
			Guid first = started[0], second = started[1];
			// The overload without values returns a bool, while the one taking a dictionary
			// returns the descriptor of the process it moved on; an empty dictionary goes through
			// that second overload.
			Assert.True(_userConnection.ProcessEngine.CompleteExecuting(ReadWaitingElementId(first)));
			ProcessDescriptor descriptor = _userConnection.ProcessEngine.CompleteExecuting(ReadWaitingElementId(second),
				new Dictionary<string, object>());
			Assert.Equal(new[] { "Done", "Done" }, new[] { ReadStatus(first), ReadStatus(second) });
			Assert.Equal(ProcessStatus.Done, descriptor.ProcessStatus);
		}

		/// <summary>
		/// A compiled process waiting at the first of two signal events takes the value given for the event's parameter
		/// when the event is completed through the engine.
		/// </summary>
		[Fact]
		public void CompleteExecuting_WaitingCompiledProcessWithValue_TakesTheValue() {
			ProcessSchemaFlowElement waiting = null;
			ProcessSchemaFormulaTask formula = null;
			ISchemaManagerItem<ProcessSchema> item = ProcessJobSchemas.Create(_userConnection,
				"UsrProcessCompiledCompleteTest" + Guid.NewGuid().ToString("N").Substring(0, 8), null, schema => {
					var record = new ProcessSchemaParameter(schema) { UId = Guid.NewGuid(), Name = "Record",
						DataValueType = _userConnection.DataValueTypeManager.GetInstanceByName("Guid") };
					schema.Parameters.Add(record);
					waiting = CreateSignalEvent(schema, "UsrProcessCompiledCompleteTestSignal");
					// The formula writes its result into the Record parameter, addressed by its
					// UId. Its body is set only after the event's RecordId has a container and so
					// a meta path.
					formula = new ProcessSchemaFormulaTask(schema) { ResultParameterMetaPath = record.UId.ToString() };
					// The first signal event is followed by the formula, then by a second event on
					// the same message, which leaves the process waiting after the formula has run
					// so its property can still be read.
					return new[] { waiting, formula, CreateSignalEvent(schema, "UsrProcessCompiledCompleteTestSignal") };
				});
			ProcessSchemaParameter recordId = ((ProcessSchemaIntermediateCatchSignalEvent)waiting).Parameters
				.GetByName("RecordId");
			// The container UId is set before GetMetaPath so that the path names the waiting event
			// as the owner of RecordId.
			recordId.ContainerUId = waiting.UId;
			formula.Body = "[#" + recordId.GetMetaPath() + "#]";
			// StartCompiled runs the process in another app. The finally block therefore deletes
			// the package through that app's connection and then makes the original app current
			// again.
			PostgreSqlApp started = ProcessJobSchemas.StartCompiled(_app, item);
			try {
				IProcessEngine engine = started.UserConnection.ProcessEngine;
				Guid processId = engine.ProcessExecutor.Execute(item.Name).UId;
				Guid value = Guid.NewGuid();
				engine.CompleteExecuting(ReadWaitingElementId(processId), new Dictionary<string, object> {
					["RecordId"] = value
				});
				// The value given at completion passes through the formula into the process
				// property Record.
				Assert.Equal(value, engine.GetProcessByUId(processId.ToString(), true).GetPropertyValue("Record"));
			} finally {
				ProcessJobSchemas.DeletePackage(started.UserConnection);
				_app.MakeCurrent();
			}
		}

		/// <summary>
		/// An interpreted process waiting at a signal event on a record takes the value given for the event's RecordId
		/// when the event is completed through the engine: the process parameter mapped from it reads the value, and
		/// the event stops listening to the record it waited on.
		/// </summary>
		[Fact]
		public void CompleteExecuting_WaitingInterpretedProcessWithValue_TakesTheValue() {
			EntitySchema entitySchema = _userConnection.EntitySchemaManager.GetInstanceByName("SysProcessElementToDo");
			Entity waitedRecord = entitySchema.CreateEntity(_userConnection);
			waitedRecord.SetDefColumnValues();
			waitedRecord.SetColumnValue("Title", "Waited record");
			waitedRecord.Save();
			try {
				ProcessSchemaIntermediateCatchSignalEvent waiting = null;
				ProcessSchemaParameter record = null;
				ISchemaManagerItem<ProcessSchema> item = ProcessJobSchemas.Create(_userConnection,
					"UsrProcessInterpretedCompleteTest" + Guid.NewGuid().ToString("N").Substring(0, 8), null, schema => {
						record = new ProcessSchemaParameter(schema) { UId = Guid.NewGuid(), Name = "Record",
							DataValueType = _userConnection.DataValueTypeManager.GetInstanceByName("Guid") };
						schema.Parameters.Add(record);
						// No message is set: this event waits on updates of SysProcessElementToDo,
						// for the record fixed by its RecordId below.
						waiting = new ProcessSchemaIntermediateCatchSignalEvent(schema) { WaitingEntitySignal = true,
							EntitySignal = EntityChangeType.Updated, EntitySchemaUId = entitySchema.UId };
						return new[] { waiting, CreateSignalEvent(schema, "UsrProcessInterpretedCompleteTestSignal") };
					});
				ProcessSchemaParameter recordId = waiting.Parameters.GetByName("RecordId");
				recordId.SourceValue.Source = ProcessSchemaParameterValueSource.ConstValue;
				recordId.SourceValue.Value = waitedRecord.PrimaryColumnValue.ToString();
				// Record is filled by a script that reads the event's RecordId, so it shows
				// whatever value the event holds.
				record.SourceValue.Source = ProcessSchemaParameterValueSource.Script;
				record.SourceValue.Value = "[#" + recordId.GetMetaPath() + "#]";
				// The item is saved after the parameter sources are set, so the started process
				// uses them.
				_userConnection.ProcessSchemaManager.Save(_userConnection, item, true);
				IProcessEngine engine = _userConnection.ProcessEngine;
				Guid processId = engine.ProcessExecutor.Execute(item.Name).UId;
				Guid elementId = ReadWaitingElementId(processId);
				Guid value = Guid.NewGuid();
				engine.CompleteExecuting(elementId, new Dictionary<string, object> { ["RecordId"] = value });
				Assert.Equal(value, engine.GetProcessByUId(processId.ToString(), true)
					.GetParameterValueByMetaPath(record.GetMetaPath()));
				// No SysEntityCommonPrcEl row is left for the element, which shows that completion
				// dropped the event's listening on the record.
				Assert.Equal(0, new Select(_userConnection).Column(Func.Count("Id")).From("SysEntityCommonPrcEl")
					.Where("ProcessElementId").IsEqual(Column.Parameter(elementId)).ExecuteScalar<int>());
			} finally {
				// The record was created here rather than through ProcessJobSchemas, so it is
				// deleted here and not by Dispose.
				waitedRecord.Delete();
			}
		}

	}
}
