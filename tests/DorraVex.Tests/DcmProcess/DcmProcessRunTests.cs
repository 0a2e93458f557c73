/*
 * Builds case schemas in a package made per test, with stages keyed by record ids of an entity's
 * stage column. It adds elements that each run a process waiting for a signal, saves the case and
 * drives it by starting processes, editing the stage column and throwing signals. CreateCase must
 * run first, because it creates the package whose UId AddStep and Dispose rely on. Tests record
 * the running process and the contact they create so Dispose can cancel and delete them. Dispose
 * then removes the start events of the package's schemas, clears the start events helper's cache
 * and deletes the package.
 */
namespace DorraVex.Tests.DcmProcess
{
	using System;
	using System.Collections.ObjectModel;
	using System.Linq;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.DB;
	using DorraVex.Core.DI;
	using DorraVex.Core.DcmProcess;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Process;
	using DorraVex.Tests.Core;
	using DorraVex.Tests.PostgreSql;
	using Xunit;

	/// <summary>
	/// A case schema of two stages saved through the case schema manager in a package of its own, found as the
	/// entity's enabled case, run, and a move to the next stage refused while the required element of the first
	/// stage still runs.
	/// </summary>
	[Collection("AppConnection")]
	public class DcmProcessRunTests : IDisposable
	{

		private readonly UserConnection _userConnection;
		/// <summary>
		/// Set by CreateCase. Dispose finds the start events and the package itself through it.
		/// </summary>
		private Guid _packageUId;
		private Process _process;
		private Guid _contactId;

		public DcmProcessRunTests(PostgreSqlApp app) {
			_userConnection = app.UserConnection;
		}

		public void Dispose() {
			_process?.CancelExecution();
			new Delete(_userConnection).From("Contact").Where("Id").IsEqual(Column.Parameter(_contactId)).Execute();
			new Delete(_userConnection).From("SysEntityPrcStartEvent").Where("ProcessSchemaId").In(new Select(_userConnection)
				.Column("Id").From("SysSchema").Where("SysPackageId").In(new Select(_userConnection).Column("Id")
					.From("SysPackage").Where("UId").IsEqual(Column.Parameter(_packageUId)))).Execute();
			// The start events helper keeps a cache, and clearing it after the rows are deleted
			// keeps later tests from seeing start events of this package's schemas.
			CoreApiContainer.Resolve<ISysEntityPrcStartEventsHelper>().ClearCache();
			SchemaDesignTests.DeletePackage(_userConnection, _packageUId);
		}

		/// <summary>
		/// Adds to the stage an element that runs a process of its own waiting for the signal.
		/// </summary>
		private DcmSchemaElement AddStep(DcmSchema schema, DcmSchemaStage stage, string signal,
				RequiredType requiredType) {
			// Names the element after its stage index, for example Step0 for the first stage, so
			// the two steps of one case differ. The process schema name adds eight hex digits of a
			// new Guid to stay unique across runs.
			string name = "Step" + schema.Stages.IndexOf(stage);
			ISchemaManagerItem<ProcessSchema> step = Tests.Process.ProcessJobSchemas.Create(_userConnection,
				"UsrCase" + name + Guid.NewGuid().ToString("N").Substring(0, 8), null, process => new[] {
					new ProcessSchemaIntermediateCatchSignalEvent(process) { Message = signal } }, _packageUId);
			// Ties the step process schema to the test package by its Id, read from SysPackage by
			// UId. Dispose's start event cleanup, which selects schemas by package, can then reach
			// it.
			step.Instance.CreatedInPackageId = new Select(_userConnection).Column("Id").From("SysPackage")
				.Where("UId").IsEqual(Column.Parameter(_packageUId)).ExecuteScalar<Guid>();
			_userConnection.ProcessSchemaManager.Save(_userConnection, step, true);
			// The case element is a sub-process task that points at the saved step schema by UId
			// and is placed in the stage through ContainerUId.
			var task = new ProcessSchemaSubProcess { UId = Guid.NewGuid(), Name = name, ParentMetaSchema = schema,
				SchemaUId = step.Instance.UId };
			var element = new DcmSchemaElement(task) { UId = Guid.NewGuid(), Name = name, Caption = name,
				RequiredType = requiredType, ContainerUId = stage.UId, ParentMetaSchema = schema };
			stage.Elements.Add(element);
			return element;
		}

		/// <summary>
		/// Creates an enabled case schema of the entity in a package of its own: one stage a record, each connected
		/// to the next.
		/// </summary>
		private ISchemaManagerItem<DcmSchema> CreateCase(EntitySchema entitySchema, string stageColumnName,
				params Guid[] stageRecordIds) {
			GeneralResourceStorage.CurrentCulture = GeneralResourceStorage.DefCulture;
			// Each call creates a package and overwrites _packageUId, so a test calls CreateCase
			// only once.
			_packageUId = SchemaDesignTests.CreatePackage(_userConnection, "UsrCase");
			ISchemaManagerItem<DcmSchema> item = _userConnection.DcmSchemaManager.CreateDesignSchema(_userConnection,
				Guid.Empty, _packageUId, false);
			DcmSchema schema = item.Instance;
			schema.Name = "UsrCase" + item.UId.ToString("N").Substring(0, 8);
			schema.EntitySchemaUId = entitySchema.UId;
			schema.StageColumnUId = entitySchema.Columns.GetByName(stageColumnName).UId;
			schema.Enabled = true;
			// Stages follow the order of stageRecordIds. From the second stage on, each is
			// connected from the one before it, so three ids give Stage0 to Stage1 and Stage1 to
			// Stage2.
			foreach (Guid stageRecordId in stageRecordIds) {
				schema.Stages.Add(new DcmSchemaStage {
					UId = Guid.NewGuid(), Name = "Stage" + schema.Stages.Count, StageRecordId = stageRecordId,
					ParentMetaSchema = schema
				});
				if (schema.Stages.Count > 1) {
					schema.StageConnections.Connections.Add(new DcmSchemaStageConnection {
						Source = schema.Stages[schema.Stages.Count - 2].UId, Target = schema.Stages.Last().UId
					});
				}
			}
			// Returned unsaved, so callers can still add steps or change stages before saving.
			return item;
		}

		/// <summary>
		/// Saves the case schema, then a contact in its first stage, which starts the case, and throws the signal.
		/// Gives the contact as read after the signal.
		/// </summary>
		private Entity SaveAndStartCase(ISchemaManagerItem<DcmSchema> item, string signal) {
			_userConnection.DcmSchemaManager.SaveSchema(item, _userConnection);
			Entity contact = _userConnection.EntitySchemaManager.GetInstanceByName("Contact")
				.CreateEntity(_userConnection);
			contact.SetDefColumnValues();
			contact.SetColumnValue("Name", item.Instance.Name);
			// Setting the contact's Account to the first stage's record id puts it in that stage,
			// which starts the case on save.
			contact.SetColumnValue("AccountId", item.Instance.Stages[0].StageRecordId);
			contact.Save();
			_contactId = contact.PrimaryColumnValue;
			// The signal ends the waiting step of the first stage. The contact is then read again
			// into a new entity, so changes the case made to it are seen.
			_userConnection.ProcessEngine.ThrowSignal(null, signal);
			contact = contact.Schema.CreateEntity(_userConnection);
			contact.FetchFromDB(_contactId);
			return contact;
		}

		[Fact]
		public void SavedCase_RunsAndRefusesStageMoveWhileRequiredElementRuns() {
			EntitySchema entitySchema = _userConnection.EntitySchemaManager.GetInstanceByName("SysAdminUnit");
			Entity entity = entitySchema.CreateEntity(_userConnection);
			entity.FetchFromDB("Name", "Supervisor");
			// SysAdminUnit with Contact as its stage column. The Supervisor row's own contact
			// becomes the first stage's record, so that row is already in stage 0, and the second
			// stage gets a new id.
			ISchemaManagerItem<DcmSchema> item = CreateCase(entitySchema, "Contact",
				entity.GetTypedColumnValue<Guid>("ContactId"), Guid.NewGuid());
			DcmSchema schema = item.Instance;
			AddStep(schema, schema.Stages[0], "UsrCaseStepDone", RequiredType.Required);
			_userConnection.DcmSchemaManager.SaveSchema(item, _userConnection);
			DcmSchema found = new DcmEntityUtilities(_userConnection).FindEnabledDcmSchemas(entitySchema.UId)
				.Single(dcmSchema => dcmSchema.UId == item.UId);
			// Stored in _process so Dispose cancels it. It stays Running because the step's signal
			// is never thrown.
			Process process = _process = _userConnection.ProcessEngine.RunDcmProcess(entity.PrimaryColumnValue, found);
			Assert.Equal(ProcessStatus.Running, process.Status);
			// Changed only in memory; the check is whether a move to stage 1 would be allowed.
			entity.SetColumnValue("ContactId", schema.Stages[1].StageRecordId);
			Collection<ProcessListener> listeners = _userConnection.ProcessEngine.GetProcessListeners(_userConnection,
				entity, EntityChangeType.Updated);
			Assert.Contains(listeners, listener => listener.ManagerName == "DcmSchemaManager");
			// The required step of stage 0 still waits, so validation fails with exactly one
			// required-element message on the entity.
			Assert.False(new DcmEntityUtilities(_userConnection).ValidateDcmRequiredElement(entity, listeners));
			Assert.IsType<EntityDcmRequiredElementValidationMessage>(Assert.Single(entity.ValidationMessages));
		}

		[Fact]
		public void SavedCase_RequiredElementDoneBySignal_RecordSavedInNextStageStartsItsElement() {
			EntitySchema contactSchema = _userConnection.EntitySchemaManager.GetInstanceByName("Contact");
			Guid[] stageRecordIds = { Guid.NewGuid(), Guid.NewGuid() };
			ISchemaManagerItem<DcmSchema> item = CreateCase(contactSchema, "Account", stageRecordIds);
			// The signal is unique to the run, so no process left waiting by another run catches
			// it.
			string signal = "UsrCaseStepDone" + Guid.NewGuid().ToString("N");
			AddStep(item.Instance, item.Instance.Stages[0], signal, RequiredType.Required);
			DcmSchemaElement next = AddStep(item.Instance, item.Instance.Stages[1], signal + "Next",
				RequiredType.Optional);
			Entity contact = SaveAndStartCase(item, signal);
			contact.SetColumnValue("AccountId", stageRecordIds[1]);
			Collection<ProcessListener> listeners = _userConnection.ProcessEngine.GetProcessListeners(_userConnection,
				contact, EntityChangeType.Updated);
			// The signal has finished the required step, so moving the contact to stage 1 now
			// passes validation.
			Assert.True(new DcmEntityUtilities(_userConnection).ValidateDcmRequiredElement(contact, listeners));
			contact.Save();
			// The case process is found through the Id of its DcmSchemaManager listener. The
			// optional step of stage 1 must be running, waiting for a signal that is never thrown.
			_process = _userConnection.ProcessEngine.FindProcessByProcessElementUId(
				listeners.Single(listener => listener.ManagerName == "DcmSchemaManager").Id);
			Assert.Equal(ProcessStatus.Running, _process.FindFlowElementBySchemaElementUId(next.UId)?.Status);
		}

		[Fact]
		public void SavedCase_StageLeftAfterRequired_RequiredElementDoneBySignal_MovesRecordToNextStage() {
			EntitySchema contactSchema = _userConnection.EntitySchemaManager.GetInstanceByName("Contact");
			Guid nextStageRecordId = Guid.NewGuid();
			ISchemaManagerItem<DcmSchema> item = CreateCase(contactSchema, "Account", Guid.NewGuid(), nextStageRecordId);
			// AfterRequired makes the case itself move the record once the stage's required
			// element is done. The refetched contact therefore shows the next stage's record id.
			item.Instance.Stages[0].TransitionType = TransitionType.AfterRequired;
			string signal = "UsrCaseStepDone" + Guid.NewGuid().ToString("N");
			AddStep(item.Instance, item.Instance.Stages[0], signal, RequiredType.Required);
			Assert.Equal(nextStageRecordId, SaveAndStartCase(item, signal).GetTypedColumnValue<Guid>("AccountId"));
		}

		[Fact]
		public void DisabledCase_RecordInsertedInItsStage_IsSavedWithoutStartingIt() {
			ISchemaManagerItem<DcmSchema> item = CreateCase(
				_userConnection.EntitySchemaManager.GetInstanceByName("Contact"), "Account", Guid.NewGuid());
			// A disabled case must not start when the contact enters its stage. Only the absence
			// of process data rows for the case schema is checked.
			item.Instance.Enabled = false;
			SaveAndStartCase(item, "UsrCaseNotThrown");
			Assert.Equal(0, new Select(_userConnection).Column(Func.Count("Id")).From("SysProcessData")
				.Where("SysSchemaId").IsEqual(Column.Parameter(item.Id)).ExecuteScalar<int>());
		}

	}
}
