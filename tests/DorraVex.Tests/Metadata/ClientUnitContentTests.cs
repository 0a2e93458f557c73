/*
 * Builds a client unit schema in memory with a JavaScript body and LESS, serializes it, and checks
 * that MetadataContentManager finds both and strips them without losing anything else. It then
 * stores the full metadata in a new package of the current workspace and runs
 * SchemaMetadataUtilities over that workspace. The test expects the SysSchema row to be rewritten
 * to the stripped form, and a schema read from that form to still give the body and compiled CSS.
 * The second test saves a designed schema with one dependency and reads that dependency back in
 * two ways. Both tests use the fixture's system user connection and belong to the AppConnection
 * collection.
 */
namespace DorraVex.Tests.Metadata
{
	using System;
	using System.Data;
	using System.IO;
	using System.Linq;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.DB;
	using DorraVex.Core.Metadata;
	using DorraVex.Tests.PostgreSql;
	using Newtonsoft.Json;
	using Xunit;

	/// <summary>
	/// A client unit's metadata that still holds its JavaScript body and LESS: the content manager splits it, the
	/// metadata processor moves the content to SysSchemaContent, and the schema read back from the stripped metadata
	/// serves its body and its CSS from there.
	/// </summary>
	[Collection("AppConnection")]
	public class ClientUnitContentTests
	{

		/// <summary>
		/// The body contains escaped quotes inside a JavaScript string, so the round trip checks
		/// that this quoting survives both the split and serialization.
		/// </summary>
		private const string Body = "define(\"UsrClientUnitTest\", [], function() {\n\treturn { title: \"a \\\"b\\\"\" };\n});";
		private const string Less = "@gap: 8px;\n.usr-panel {\n\tmargin-left: @gap / 2;\n\t.title { color: #fff; }\n}\n";

		private readonly UserConnection _userConnection;
		private readonly ClientUnitSchemaManager _manager;

		public ClientUnitContentTests(PostgreSqlApp app) {
			_userConnection = app.UserConnection;
			_manager = _userConnection.ClientUnitSchemaManager;
		}

		// Metadata as package files hold it: one property a line, names quoted.
		private string Serialize(ClientUnitSchema schema) {
			// The original and the rejoined schema both go through these settings, so comparing
			// their two serializations is an exact string comparison.
			var settings = new JsonDataWriterSettings { Formatting = Formatting.Indented, QuoteName = true };
			using (IMetaDataSerializer serializer = new JsonMetaDataSerializer(_userConnection, settings))
			using (var writer = new StringWriter()) {
				serializer.Serialize(schema, writer);
				return writer.ToString();
			}
		}

		private ClientUnitSchema Deserialize(string metaData) {
			// Reads with the manager's own serializer and keeps only the first deserialized item.
			using (IMetaDataSerializer serializer = _manager.GetMetaDataSerializer(_userConnection)) {
				return (ClientUnitSchema)serializer.Deserialize(new StringReader(metaData)).First().Instance;
			}
		}

		/// <summary>
		/// Returns the MetaData stream of the SysSchema row with the given Id as text.
		/// </summary>
		private string ReadMetaData(Guid schemaId) {
			var select = new Select(_userConnection).Column("MetaData").From("SysSchema")
				.Where("Id").IsEqual(Column.Parameter(schemaId)) as Select;
			using (DBExecutor executor = _userConnection.EnsureDBConnection())
			using (IDataReader reader = select.ExecuteReader(executor)) {
				reader.Read();
				return reader.GetStreamValue("MetaData").GetContent();
			}
		}

		[Fact]
		public void MetaDataWithBodyAndLess_IsSplitStoredAndServedAsBodyAndCss() {
			// The schema comes from the manager's item and gets a dependency collection whose
			// parent is the schema itself before any content is set.
			var schema = (ClientUnitSchema)((ISchemaManager)_manager)
				.CreateSchema("UsrClientUnitTest", null, _userConnection, true).Instance;
			schema.Dependencies = new ClientUnitSchemaDependencyCollection { ParentMetaSchema = schema };
			schema.Body = Body;
			schema.Less = Less;
			// No compiled CSS is kept in metadata: the manager empties it when it saves the LESS.
			schema.Css = string.Empty;
			// metaData is the reference form that still holds the body and the LESS.
			string metaData = Serialize(schema);
			var contentManager = new MetadataContentManager();
			Assert.Equal(Body, contentManager.GetBody(metaData));
			Assert.Equal(Less, contentManager.GetLess(metaData));
			// The body is stripped first and the LESS is stripped from that result; withoutContent
			// is what the stored row must hold after extraction.
			string withoutContent = contentManager.GetMetadataWithoutLess(contentManager.GetMetadataWithoutBody(metaData));
			Assert.DoesNotContain("\"HD2\"", withoutContent);
			Assert.DoesNotContain("\"HD10\"", withoutContent);
			// Deserializing the stripped metadata and putting the same content back must reproduce
			// the original string exactly, so stripping removes nothing but the content.
			ClientUnitSchema joined = Deserialize(withoutContent);
			joined.Body = Body;
			joined.Less = Less;
			joined.Css = string.Empty;
			Assert.Equal(metaData, Serialize(joined));

			// Fresh ids on every run; the package is placed in the connection's workspace so that
			// extraction over that workspace reaches this row.
			Guid packageId = Guid.NewGuid();
			Guid schemaId = Guid.NewGuid();
			Guid workspaceId = _userConnection.Workspace.Id;
			new Insert(_userConnection).Into("SysPackage")
				.Set("Id", Column.Parameter(packageId)).Set("UId", Column.Parameter(packageId))
				.Set("Name", Column.Parameter("UsrClientUnitTest")).Set("SysWorkspaceId", Column.Parameter(workspaceId))
				.Execute();
			// The row is written with the full metadata, content included, as the state before
			// extraction.
			using (Stream stream = metaData.ToStream()) {
				new Insert(_userConnection).Into("SysSchema")
					.Set("Id", Column.Parameter(schemaId)).Set("UId", Column.Parameter(schema.UId))
					.Set("Name", Column.Parameter(schema.Name)).Set("ManagerName", Column.Parameter(_manager.Name))
					.Set("MetaData", Column.Parameter(stream)).Set("SysPackageId", Column.Parameter(packageId))
					.Execute();
			}
			// The finally block deletes the schema row before the package row, the reverse of the
			// insert order.
			try {
				var dataManager = new DBSchemaDataManager(_userConnection);
				var utilities = new SchemaMetadataUtilities(dataManager, new SchemaMetadataProcessorBuilder(
					new SchemaMetadataProcessorFactory(new MetadataContentManager(), dataManager)));
				// Extraction must report success and leave exactly the stripped metadata in the
				// row; after that, the content check for the workspace must pass.
				Assert.True(utilities.ExtractContent(_userConnection, workspaceId));
				Assert.Equal(withoutContent, ReadMetaData(schemaId));
				Assert.True(utilities.GetContentIsNotDifferent(workspaceId));

				// Although it is read from metadata without content, the schema still returns the
				// body and CSS compiled from the LESS.
				ClientUnitSchema stored = Deserialize(withoutContent);
				Assert.Equal(Body, stored.Body);
				// Line endings are normalised, so the expected CSS does not depend on the
				// platform's newline.
				Assert.Equal(".usr-panel {\n  margin-left: 4px;\n}\n.usr-panel .title {\n  color: #fff;\n}\n",
					stored.Css.Replace("\r\n", "\n"));
			} finally {
				new Delete(_userConnection).From("SysSchema").Where("Id").IsEqual(Column.Parameter(schemaId)).Execute();
				new Delete(_userConnection).From("SysPackage").Where("Id").IsEqual(Column.Parameter(packageId)).Execute();
			}
		}

		[Fact]
		public void DesignedSchemaWithOneDependency_IsSavedAndItsDependencyReadBack() {
			// The package is made by another test class's helper and deleted in the finally block.
			Guid packageUId = DorraVex.Tests.Core.SchemaDesignTests.CreatePackage(_userConnection, "UsrClientUnitDependency");
			// The host's thread works in the user's culture, whose texts the save writes.
			try {
				using (GeneralResourceStorage.CreateCultureScope(_userConnection.CurrentUser.Culture)) {
					ISchemaManagerItem<ClientUnitSchema> item = _manager.CreateDesignSchema(_userConnection, Guid.Empty,
						packageUId, false);
					ClientUnitSchema schema = item.Instance;
					// A name built from the first 8 hex digits of the item UId keeps runs from
					// colliding; the item and the instance must carry the same name.
					item.Name = schema.Name = "UsrDependent" + item.UId.ToString("N").Substring(0, 8);
					schema.Body = "define(\"" + schema.Name + "\", [\"UsrHelper\"], function() { return {}; });";
					Guid helperUId = Guid.NewGuid();
					// The dependency is created and modified in this schema; its SchemaUId is a
					// new Guid with no schema behind it.
					schema.Dependencies.Add(new ClientUnitSchemaDependency {
						UId = Guid.NewGuid(), Name = "UsrHelper", SchemaUId = helperUId, ManagerName = _manager.Name,
						CreatedInSchemaUId = schema.UId, ModifiedInSchemaUId = schema.UId
					});
					Assert.True(_manager.SaveSchema(item, _userConnection));
					// A schema whose metadata holds no dependencies reads them from the rows that the save wrote.
					var stored = new ClientUnitSchema(_manager) { Id = item.Id };
					ClientUnitSchemaDependency dependency = Assert.Single(stored.Dependencies);
					Assert.Equal("UsrHelper", dependency.Name);
					Assert.Equal(helperUId, dependency.SchemaUId);
					Assert.Equal(_manager.Name, dependency.ManagerName);
					Assert.Equal(schema.UId, dependency.CreatedInSchemaUId);
					// Loading the item from its metadata by UId must give the same single
					// dependency.
					Assert.Equal(helperUId, Assert.Single(_manager.GetItemFromMetaData(item.UId, _userConnection).Instance
						.Dependencies).SchemaUId);
				}
			} finally {
				DorraVex.Tests.Core.SchemaDesignTests.DeletePackage(_userConnection, packageUId);
			}
		}

	}
}
