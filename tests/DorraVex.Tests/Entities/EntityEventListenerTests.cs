/*
 * Checks two things a designed entity schema gains once the workspace is built and a new app
 * started: an event listener compiled from source saved in the same package, and the schema's
 * events process. SaveSchemas designs the schema in a fresh package, creates its table and
 * optionally saves the listener source. BuildWorkspaceAndStart then returns an app whose
 * UserConnection sees the schema. Each instance uses its own random schema name, and Dispose drops
 * the table and deletes the package.
 */
namespace DorraVex.Tests.Entities
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Packages;
	using DorraVex.Core.Process;
	using DorraVex.Tests.PostgreSql;
	using Xunit;

	/// <summary>
	/// The events of a designed entity schema, built into the workspace assembly: a listener of the schema hears its
	/// records saved and deleted when the host turns the runtime entity schema metadata and the listeners on, and the
	/// schema's events process is created with the schema of its entity.
	/// </summary>
	[Collection("AppConnection")]
	public class EntityEventListenerTests : IDisposable
	{

		/// <summary>
		/// Source of the listener, saved as a source code schema. SaveSchemas replaces TicketSchema
		/// with the random schema name, which renames both the attribute's SchemaName and the
		/// class. The test therefore finds the type as DorraVex.Configuration plus the schema name
		/// plus Listener. The static Calls list gets one entry per event, tagged with the record's
		/// primary value.
		/// </summary>
		private const string ListenerCode = "namespace DorraVex.Configuration\n{\n"
			+ "\tusing System.Collections.Generic;\n\tusing DorraVex.Core.Entities;\n"
			+ "\tusing DorraVex.Core.Entities.Events;\n\n"
			+ "\t[EntityEventListener(SchemaName = \"TicketSchema\")]\n"
			+ "\tpublic class TicketSchemaListener : BaseEntityEventListener\n\t{\n"
			+ "\t\tpublic static readonly List<string> Calls = new List<string>();\n\n"
			+ "\t\tpublic override void OnSaved(object sender, EntityAfterEventArgs e) {\n"
			+ "\t\t\tCalls.Add(\"Saved \" + ((Entity)sender).PrimaryColumnValue);\n\t\t}\n\n"
			+ "\t\tpublic override void OnDeleted(object sender, EntityAfterEventArgs e) {\n"
			+ "\t\t\tCalls.Add(\"Deleted \" + ((Entity)sender).PrimaryColumnValue);\n\t\t}\n\t}\n}\n";

		private readonly PostgreSqlApp _app;
		/// <summary>
		/// Eight hex characters of a new Guid keep the schema and table name distinct between
		/// instances.
		/// </summary>
		private readonly string _schemaName = "UsrBarsTicket" + Guid.NewGuid().ToString("N").Substring(0, 8);
		/// <summary>
		/// Set by SaveSchemas and read by Dispose to delete the package.
		/// </summary>
		private Guid _packageUId;

		public EntityEventListenerTests(PostgreSqlApp app) {
			_app = app;
		}

		public void Dispose() {
			// Runs before the removal queries, which use the fixture's connection rather than the
			// app each test started.
			_app.MakeCurrent();
			new CustomQuery(_app.UserConnection, "DROP TABLE IF EXISTS \"" + _schemaName + "\"").Execute();
			DorraVex.Tests.Core.SchemaDesignTests.DeletePackage(_app.UserConnection, _packageUId);
		}

		/// <summary>
		/// Designs the entity schema (and the listener's source when given) in a package of the test's own.
		/// </summary>
		private void SaveSchemas(UserConnection userConnection, string listenerCode) {
			using (GeneralResourceStorage.CreateCultureScope(userConnection.CurrentUser.Culture)) {
				_packageUId = DorraVex.Tests.Core.SchemaDesignTests.CreatePackage(userConnection, "UsrEntityEvents");
				EntitySchemaManager manager = userConnection.EntitySchemaManager;
				var item = manager.CreateDesignSchema(userConnection, Guid.Empty, _packageUId, false);
				// The design item and its instance both carry the name; the table, the listener's
				// class name and GetInstanceByName all use it.
				item.Name = item.Instance.Name = _schemaName;
				item.Instance.Caption = new LocalizableString("Bars ticket");
				item.Instance.PrimaryColumn = item.Instance.AddColumn("Guid", "Id");
				item.Instance.AddColumn("MediumText", "UsrName");
				Assert.True(manager.SaveSchema(item, userConnection));
				// Creates the table for the saved schema, which Dispose later drops by the same
				// name.
				Assert.True(new PackageInstallUtilities(userConnection).SaveSchemaDBStructure(new[] { item.UId }, false));
				if (listenerCode != null) {
					var sourceManager = (SourceCodeSchemaManager)userConnection.GetSchemaManager("SourceCodeSchemaManager");
					var sourceItem = sourceManager.CreateDesignSchema(userConnection, Guid.Empty, _packageUId, false);
					sourceItem.Name = sourceItem.Instance.Name = _schemaName + "Listener";
					sourceItem.Instance.Body = listenerCode.Replace("TicketSchema", _schemaName);
					Assert.True(sourceManager.SaveSchema(sourceItem, userConnection));
				}
			}
		}

		/// <summary>
		/// The host's settings are read at the start, which keeps the values that its configuration does not give: the
		/// new start of this test alone has the feature and the listeners on.
		/// </summary>
		[Fact]
		public void SaveAndDelete_ListenerOfDesignedSchema_IsCalledOncePerRecordAndEvent() {
			SaveSchemas(_app.UserConnection, ListenerCode);
			// Both flags are kept so the finally block can restore them, since GlobalAppSettings
			// is static and shared with other tests.
			bool useRuntimeMetadata = GlobalAppSettings.FeatureUseRuntimeEntitySchemaMetadata;
			bool useListeners = GlobalAppSettings.UseEntityEventListeners;
			GlobalAppSettings.FeatureUseRuntimeEntitySchemaMetadata = true;
			GlobalAppSettings.UseEntityEventListeners = true;
			try {
				PostgreSqlApp started = _app.BuildWorkspaceAndStart();
				UserConnection userConnection = started.UserConnection;
				EntitySchema schema = userConnection.EntitySchemaManager.GetInstanceByName(_schemaName);
				var expected = new List<string>();
				// Each record is saved and then deleted. expected ends up as Saved and Deleted for
				// the first record, then the same for the second, so the equality check also fails
				// on a repeated, missing or reordered call.
				foreach (string name in new[] { "First", "Second" }) {
					Entity record = schema.CreateEntity(userConnection);
					record.SetDefColumnValues();
					record.SetColumnValue("Id", Guid.NewGuid());
					record.SetColumnValue("UsrName", name);
					Assert.True(record.Save());
					Assert.True(record.Delete());
					expected.Add("Saved " + record.PrimaryColumnValue);
					expected.Add("Deleted " + record.PrimaryColumnValue);
				}
				// The listener type is found by reflection in the started workspace's assembly,
				// since the test project cannot reference a class compiled from a saved schema.
				// Passing true makes GetType throw if the type is absent.
				var calls = (List<string>)started.AppConnection.Workspace.WorkspaceAssembly
					.GetType("DorraVex.Configuration." + _schemaName + "Listener", true).GetField("Calls").GetValue(null);
				Assert.Equal(expected, calls);
			} finally {
				GlobalAppSettings.FeatureUseRuntimeEntitySchemaMetadata = useRuntimeMetadata;
				GlobalAppSettings.UseEntityEventListeners = useListeners;
			}
		}

		[Fact]
		public void CreateEventsProcess_DesignedSchema_ProcessHasSchemaOfEntity() {
			// No listener source here, so the package holds only the entity schema.
			SaveSchemas(_app.UserConnection, null);
			PostgreSqlApp started = _app.BuildWorkspaceAndStart();
			UserConnection userConnection = started.UserConnection;
			EntitySchema schema = userConnection.EntitySchemaManager.GetInstanceByName(_schemaName);
			EmbeddedProcess process = schema.CreateEventsProcess(userConnection);
			// The process class is named after the schema with EventsProcess appended. Its Schema
			// matches the entity schema by UId and carries its caption.
			Assert.Equal(_schemaName + "EventsProcess", process.GetType().Name);
			Assert.Equal(schema.UId, process.Schema.UId);
			Assert.Equal("Bars ticket", process.Schema.Caption.ToString());
		}

	}
}
