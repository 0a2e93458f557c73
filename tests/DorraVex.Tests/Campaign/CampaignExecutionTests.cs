/*
 * Builds a linear campaign in a package of its own, saves it, and checks the saved flow. It then
 * starts the app again with the workspace built and runs the campaign by its schema UId, expecting
 * the Done status. The package UId is kept in a field so that Dispose can delete that package
 * after the test, whether it passed or not. The run happens on the user connection of the new
 * start, and the fixture app is made current again afterwards.
 */
namespace DorraVex.Tests.Campaign
{
	using System;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.Campaign;
	using DorraVex.Core.Campaign.Enums;
	using DorraVex.Core.Process;
	using DorraVex.Tests.Core;
	using DorraVex.Tests.PostgreSql;
	using Xunit;
	using Elements = DorraVex.Tests.Campaign.CampaignFlowSchemaGenerationTests;

	/// <summary>
	/// A campaign of its own (audience → step → exit) saved through the campaign schema manager in a package of
	/// its own runs to its end through the process executor, by the UId of its schema.
	/// </summary>
	[Collection("AppConnection")]
	public class CampaignExecutionTests : IDisposable
	{

		private readonly PostgreSqlApp _app;
		private readonly UserConnection _userConnection;
		/// <summary>
		/// This is set only once the test creates its package. Until then it holds Guid.Empty,
		/// which Dispose still passes on.
		/// </summary>
		private Guid _packageUId;

		public CampaignExecutionTests(PostgreSqlApp app) {
			_app = app;
			_userConnection = app.UserConnection;
		}

		public void Dispose() {
			SchemaDesignTests.DeletePackage(_userConnection, _packageUId);
		}

		[Fact]
		public void Execute_SavedCampaign_RunsToItsEnd() {
			GeneralResourceStorage.CurrentCulture = GeneralResourceStorage.DefCulture;
			var manager = (CampaignSchemaManager)_userConnection.GetSchemaManager(nameof(CampaignSchemaManager));
			_packageUId = SchemaDesignTests.CreatePackage(_userConnection, "UsrCampaign");
			ISchemaManagerItem<CampaignSchema> item = manager.CreateDesignSchema(_userConnection, Guid.Empty,
				_packageUId, false);
			CampaignSchema schema = item.Instance;
			// "N" formats the UId as 32 hex digits with no hyphens, so the name is the prefix plus
			// the first 8 of them, for example UsrCampaign3f2a9c1d, and it differs from run to
			// run.
			schema.Name = "UsrCampaign" + item.UId.ToString("N").Substring(0, 8);
			var audience = Elements.Add(schema, new Elements.AudienceElement(), "Audience");
			var toAction = Elements.Add(schema, new Elements.TransitionElement(), "ToAction");
			var action = Elements.Add(schema, new Elements.ActionElement(), "Action");
			var toExit = Elements.Add(schema, new Elements.TransitionElement(), "ToExit");
			Elements.Connect(audience, toAction);
			Elements.Connect(toAction, action);
			Elements.Connect(action, toExit);
			Elements.Connect(toExit, Elements.Add(schema, new Elements.ExitElement(), "Exit"));
			var config = new CampaignExecutionConfig {
				ExecutionStrategy = CampaignSchemaExecutionStrategy.Immediate, CurrentFireTime = DateTime.UtcNow
			};
			schema.ExecutionConfig = config;
			manager.SaveSchema(item, _userConnection);
			var saved = (SchemaManagerItem<CampaignSchema>)manager.GetItemByUId(item.UId);
			// The Instance read after DropInstance is checked to hold the single audience →
			// ToAction link that was saved.
			saved.DropInstance();
			Assert.Equal(toAction.UId, Assert.Single(saved.Instance.FlowElements.GetByUId(audience.UId).Outgoings).UId);
			// The campaign's end calls the event handlers of the workspace assembly, which a new start loads.
			var started = _app.BuildWorkspaceAndStart();
			try {
				UserConnection userConnection = started.UserConnection;
				((CampaignSchemaManager)userConnection.GetSchemaManager(nameof(CampaignSchemaManager)))
					.GetInstanceByUId(item.UId).ExecutionConfig = config;
				ProcessDescriptor descriptor = userConnection.ProcessEngine.ProcessExecutor.Execute(item.UId);
				Assert.Equal(ProcessStatus.Done, descriptor.ProcessStatus);
			} finally {
				// This runs even if the execution throws, so the tests after this one in the
				// collection use the fixture app again.
				_app.MakeCurrent();
			}
		}

	}
}
