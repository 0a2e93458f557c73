/*
 * Checks that start and intermediate signal events with an entity filter react only to contacts
 * that meet the filter, and that a case schema gives the columns its filter reads. Each process is
 * saved through ProcessJobSchemas.Save into the shared tests' package, and each contact made by
 * SaveContact has its id kept in _contactIds. Dispose then removes the package with its schemas,
 * followed by each of those contacts. The status of a process is read from SysProcessLog joined to
 * SysProcessStatus.
 */
namespace DorraVex.Tests.Process
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Core;
	using DorraVex.Core.DB;
	using DorraVex.Core.DcmProcess;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Process;
	using DorraVex.Nui.ServiceModel.DataContract;
	using DorraVex.Tests.PostgreSql;
	using Newtonsoft.Json;
	using Xunit;

	/// <summary>
	/// Processes of their own that start on, or wait for, a contact that meets the filter of their signal event.
	/// </summary>
	[Collection("AppConnection")]
	public class ProcessFilterTests : IDisposable
	{

		private readonly UserConnection _userConnection;
		private readonly EntitySchema _contactSchema;
		/// <summary>
		/// Ids of the contacts saved by SaveContact; Dispose deletes each one.
		/// </summary>
		private readonly List<Guid> _contactIds = new List<Guid>();

		public ProcessFilterTests(PostgreSqlApp app) {
			_userConnection = app.UserConnection;
			_contactSchema = _userConnection.EntitySchemaManager.GetInstanceByName("Contact");
		}

		public void Dispose() {
			ProcessJobSchemas.DeletePackage(_userConnection);
			foreach (Guid contactId in _contactIds) {
				new Delete(_userConnection).From("Contact").Where("Id").IsEqual(Column.Parameter(contactId)).Execute();
			}
		}

		/// <summary>
		/// Builds one Equal filter on Contact and serializes it with TypeNameHandling.Objects,
		/// which writes the type name of each object into the JSON. When parameterName is given and
		/// value is null, as in the wait test, the value compared is that of the process parameter
		/// of that name.
		/// </summary>
		private static string CreateFilters(string columnPath, object value, string parameterName = null) {
			var filter = new Filter {
				ComparisonType = FilterComparisonType.Equal, ColumnPath = columnPath, Value = value,
				ParameterName = parameterName
			};
			return JsonConvert.SerializeObject(new Filters { RootSchemaName = "Contact", Items = { filter } },
				new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Objects });
		}

		/// <summary>
		/// Saves the contact with its default column values and the name given, and keeps its id so
		/// Dispose can delete it.
		/// </summary>
		private Entity SaveContact(string name) {
			Entity contact = _contactSchema.CreateEntity(_userConnection);
			contact.SetDefColumnValues();
			contact.SetColumnValue("Name", name);
			contact.Save();
			_contactIds.Add(contact.PrimaryColumnValue);
			return contact;
		}

		private string GetProcessStatus(Guid processId) {
			return new Select(_userConnection).Column("SysProcessStatus", "Name").From("SysProcessLog")
				.InnerJoin("SysProcessStatus").On("SysProcessStatus", "Id").IsEqual("SysProcessLog", "StatusId")
				.Where("SysProcessLog", "Id").IsEqual(Column.Parameter(processId)).ExecuteScalar<string>();
		}

		[Fact]
		public void SaveContact_ProcessStartsOnInsertOfMatchingContact_StartsForItOnly() {
			// A name of its own, so the filter matches only the contact saved in this run.
			string name = "Filtered " + Guid.NewGuid();
			ProcessSchema schema = ProcessJobSchemas.Save(_userConnection, "UsrProcessFilterStartTest",
				s => new ProcessSchemaStartSignalEvent(s) {
					WaitingEntitySignal = true, EntitySignal = EntityChangeType.Inserted,
					EntitySchemaUId = _contactSchema.UId, HasEntityFilters = true,
					EntityFilters = CreateFilters("Name", name)
				}, s => new ProcessSchemaFlowElement[0]);
			// "Other " + name is not equal to name, so this insert fails the filter; only the next
			// save starts a process, hence the count of 1.
			SaveContact("Other " + name);
			SaveContact(name);
			Assert.Equal(1, new Select(_userConnection).Column(Func.Count("Id")).From("SysProcessLog")
				.Where("SysSchemaId").IsEqual(Column.Parameter(schema.Id)).ExecuteScalar<int>());
		}

		[Fact]
		public void SaveContact_ProcessWaitsForContactOfItsParameter_GoesOnWhenContactMatches() {
			// The contact is saved before the process starts, because the wait event listens to
			// updates only.
			Entity contact = SaveContact("Waited contact");
			Guid accountId = Guid.NewGuid();
			string name = ProcessJobSchemas.Save(_userConnection, "UsrProcessFilterWaitTest", null, schema => {
				ProcessSchemaParameter account = ProcessJobSchemas.AddParameter(_userConnection, schema, "UsrAccount");
				// UsrAccount becomes a Guid parameter holding accountId as a constant; the filter
				// on Account reads it through its ParameterName.
				account.DataValueType = _userConnection.DataValueTypeManager.GetInstanceByName("Guid");
				account.SourceValue.Source = ProcessSchemaParameterValueSource.ConstValue;
				account.SourceValue.Value = accountId.ToString();
				var signalEvent = new ProcessSchemaIntermediateCatchSignalEvent(schema) {
					WaitingRandomSignal = false, WaitingEntitySignal = true, EntitySignal = EntityChangeType.Updated,
					EntitySchemaUId = _contactSchema.UId, HasEntityFilters = true,
					EntityFilters = CreateFilters("Account", null, "UsrAccount")
				};
				// Setting RecordId to the contact's id ties the wait to this contact.
				ProcessSchemaParameter recordId = signalEvent.Parameters.GetByName("RecordId");
				recordId.SourceValue.Source = ProcessSchemaParameterValueSource.ConstValue;
				recordId.SourceValue.Value = contact.PrimaryColumnValue.ToString();
				return new ProcessSchemaFlowElement[] { signalEvent };
			}).Name;
			// Execute stops at the wait event, so the process stays Running until a matching
			// update arrives.
			Guid processId = _userConnection.ProcessEngine.ProcessExecutor.Execute(name).UId;
			// A random account does not equal UsrAccount, so the process keeps waiting.
			contact.SetColumnValue("AccountId", Guid.NewGuid());
			contact.Save();
			Assert.Equal("Running", GetProcessStatus(processId));
			// Account now equals UsrAccount, so the save meets the filter and the process runs on
			// to its terminate event, giving Done.
			contact.SetColumnValue("AccountId", accountId);
			contact.Save();
			Assert.Equal("Done", GetProcessStatus(processId));
		}

		[Fact]
		public void GetFilterColumnUIds_CaseWithFilter_GivesFilterColumns() {
			// The path Account.Name goes through the lookup column Account, so the single column
			// given is Contact's Account, not Name.
			var schema = new DcmSchema(_userConnection.DcmSchemaManager) {
				Filters = CreateFilters("Account.Name", "Account")
			};
			Assert.Equal(new[] { _contactSchema.Columns.GetByName("Account").UId },
				schema.GetFilterColumnUIds(_userConnection));
		}

	}
}
