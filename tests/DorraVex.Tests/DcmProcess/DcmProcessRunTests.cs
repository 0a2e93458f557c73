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
		private Guid _packageUId;
		private Process _process;

		public DcmProcessRunTests(PostgreSqlApp app) {
			app.AppConnection.InitializeWorkspace("Default");
			_userConnection = app.UserConnection;
		}

		public void Dispose() {
			_process?.CancelExecution();
			new Delete(_userConnection).From("SysEntityPrcStartEvent").Where("ProcessSchemaId").In(new Select(_userConnection)
				.Column("Id").From("SysSchema").Where("SysPackageId").In(new Select(_userConnection).Column("Id")
					.From("SysPackage").Where("UId").IsEqual(Column.Parameter(_packageUId)))).Execute();
			CoreApiContainer.Resolve<ISysEntityPrcStartEventsHelper>().ClearCache();
			SchemaDesignTests.DeletePackage(_userConnection, _packageUId);
		}

		[Fact]
		public void SavedCase_RunsAndRefusesStageMoveWhileRequiredElementRuns() {
			GeneralResourceStorage.CurrentCulture = GeneralResourceStorage.DefCulture;
			DcmSchemaManager manager = _userConnection.DcmSchemaManager;
			_packageUId = SchemaDesignTests.CreatePackage(_userConnection, "UsrCase");
			ISchemaManagerItem<DcmSchema> item = manager.CreateDesignSchema(_userConnection, Guid.Empty, _packageUId,
				false);
			DcmSchema schema = item.Instance;
			schema.Name = "UsrCase" + item.UId.ToString("N").Substring(0, 8);
			EntitySchema entitySchema = _userConnection.EntitySchemaManager.GetInstanceByName("SysAdminUnit");
			Entity entity = entitySchema.CreateEntity(_userConnection);
			entity.FetchFromDB("Name", "Supervisor");
			schema.EntitySchemaUId = entitySchema.UId;
			schema.StageColumnUId = entitySchema.Columns.GetByName("Contact").UId;
			schema.Enabled = true;
			foreach (Guid stageRecordId in new[] { entity.GetTypedColumnValue<Guid>("ContactId"), Guid.NewGuid() }) {
				schema.Stages.Add(new DcmSchemaStage {
					UId = Guid.NewGuid(), Name = "Stage" + schema.Stages.Count, StageRecordId = stageRecordId,
					ParentMetaSchema = schema
				});
			}
			DcmSchemaStage first = schema.Stages[0];
			ISchemaManagerItem<ProcessSchema> step = Tests.Process.ProcessJobSchemas.Create(_userConnection,
				"UsrCaseStep" + item.UId.ToString("N").Substring(0, 8), null, process => new[] {
					new ProcessSchemaIntermediateCatchSignalEvent(process) { Message = "UsrCaseStepDone" } }, _packageUId);
			step.Instance.CreatedInPackageId = new Select(_userConnection).Column("Id").From("SysPackage")
				.Where("UId").IsEqual(Column.Parameter(_packageUId)).ExecuteScalar<Guid>();
			_userConnection.ProcessSchemaManager.Save(_userConnection, step, true);
			var task = new ProcessSchemaSubProcess { UId = Guid.NewGuid(), Name = "Step1", ParentMetaSchema = schema,
				SchemaUId = step.Instance.UId };
			first.Elements.Add(new DcmSchemaElement(task) { UId = Guid.NewGuid(), Name = "Step1", Caption = "Step1",
				RequiredType = RequiredType.Required, ContainerUId = first.UId, ParentMetaSchema = schema });
			schema.StageConnections.Connections.Add(new DcmSchemaStageConnection {
				Source = first.UId, Target = schema.Stages[1].UId
			});
			manager.SaveSchema(item, _userConnection);
			DcmSchema found = new DcmEntityUtilities(_userConnection).FindEnabledDcmSchemas(entitySchema.UId)
				.Single(dcmSchema => dcmSchema.UId == item.UId);
			Process process = _process = _userConnection.ProcessEngine.RunDcmProcess(entity.PrimaryColumnValue, found);
			Assert.Equal(ProcessStatus.Running, process.Status);
			entity.SetColumnValue("ContactId", schema.Stages[1].StageRecordId);
			Collection<ProcessListener> listeners = _userConnection.ProcessEngine.GetProcessListeners(_userConnection,
				entity, EntityChangeType.Updated);
			Assert.Contains(listeners, listener => listener.ManagerName == "DcmSchemaManager");
			Assert.False(new DcmEntityUtilities(_userConnection).ValidateDcmRequiredElement(entity, listeners));
			Assert.IsType<EntityDcmRequiredElementValidationMessage>(Assert.Single(entity.ValidationMessages));
		}

	}
}
