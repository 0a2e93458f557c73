namespace DorraVex.Tests.Core
{
	using System;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Packages;
	using DorraVex.Core.Process;
	using DorraVex.Tests.PostgreSql;
	using Microsoft.Extensions.DependencyInjection;
	using Xunit;

	/// <summary>
	/// Designs an entity schema in a package of the workspace, saves it and reads it back from the database.
	/// </summary>
	[Collection("AppConnection")]
	public class SchemaDesignTests : IDisposable
	{

		private readonly PostgreSqlApp _app;
		private readonly UserConnection _userConnection;
		private Guid _packageUId;
		private string _tableName;

		public SchemaDesignTests(PostgreSqlApp app) {
			_app = app;
			_userConnection = app.UserConnection;
		}

		/// <summary>
		/// The new start below makes its application the container's; the collection's comes back, and the package goes.
		/// </summary>
		public void Dispose() {
			_app.MakeCurrent();
			if (_tableName != null) {
				new CustomQuery(_userConnection, "DROP TABLE IF EXISTS \"" + _tableName + "\" CASCADE").Execute();
			}
			DeletePackage(_userConnection, _packageUId);
		}

		internal static Guid CreatePackage(UserConnection userConnection, string name) {
			Guid packageUId = Guid.NewGuid();
			new Insert(userConnection).Into("SysPackage")
				.Set("Id", Column.Parameter(Guid.NewGuid()))
				.Set("UId", Column.Parameter(packageUId))
				.Set("Name", Column.Parameter(name + packageUId.ToString("N").Substring(0, 8)))
				.Set("SysWorkspaceId", Column.Parameter(userConnection.Workspace.Id))
				.Set("Maintainer", Column.Parameter(userConnection.Maintainer))
				.Set("InstallType", Column.Parameter((int)SysPackageInstallType.Development))
				.Execute();
			return packageUId;
		}

		internal static void DeletePackage(UserConnection userConnection, Guid packageUId) {
			DorraVex.Tests.Packages.PackageInstallTests.DeletePackages(userConnection, () => new Select(userConnection)
				.Column("Id").From("SysPackage").Where("UId").IsEqual(Column.Parameter(packageUId)) as Select);
		}

		[Fact]
		public void SaveSchema_DesignedSchemaLoadsBackByUIdInNewStart() {
			var manager = (EntitySchemaManager)_userConnection.GetSchemaManager("EntitySchemaManager");
			Guid packageUId = _packageUId = CreatePackage(_userConnection, "UsrDesign");
			ISchemaManagerItem<EntitySchema> item = manager.CreateDesignSchema(_userConnection, Guid.Empty, packageUId,
				false);
			EntitySchema schema = item.Instance;
			schema.Name = "UsrDesigned" + item.UId.ToString("N").Substring(0, 8);
			schema.Columns.Add(new EntitySchemaColumn(schema, schema.DataValueTypeManager.GetInstanceByName("MediumText")) {
				Name = "UsrTitle", UId = Guid.NewGuid()
			});
			schema.AddLookupColumn("Contact", "UsrAuthor");
			EmbeddedProcessSchema defProcessSchema = _userConnection.ProcessSchemaManager.DefEmbeddedProcessSchema;
			schema.EventsProcessSchema = new EmbeddedProcessSchema(defProcessSchema) {
				UId = Guid.NewGuid(), OwnerSchema = schema, Name = schema.Name + "EventsProcess", ParentSchema = defProcessSchema
			};
			// Saving generates the schema's source, whose events process reads the process engine; the host's thread works
			// in the primary culture.
			using (GeneralResourceStorage.CreateCultureScope(GeneralResourceStorage.DefCulture)) {
				Assert.True(manager.SaveSchema(item, _userConnection));
			}
			using (var app = new PostgreSqlApp()) {
				var loaded = ((EntitySchemaManager)app.UserConnection.GetSchemaManager("EntitySchemaManager"))
					.GetItemFromMetaData(item.UId, app.UserConnection).Instance;
				Assert.Equal(schema.Name, loaded.Name);
				Assert.NotNull(loaded.Columns.FindByName("UsrTitle"));
				Assert.Equal("Contact", loaded.Columns.GetByName("UsrAuthor").ReferenceSchema.Name);
			}
		}

		[Fact]
		public void MoveUp_DesignedSchemaColumnsAreStillFoundByUIdAndName() {
			var manager = (EntitySchemaManager)_userConnection.GetSchemaManager("EntitySchemaManager");
			var schema = (EntitySchema)((ISchemaManager)manager).CreateSchema("UsrMoved", null, _userConnection, true).Instance;
			EntitySchemaColumn title = schema.AddColumn("MediumText", "UsrTitle");
			EntitySchemaColumn amount = schema.AddColumn("Money", "UsrAmount");
			schema.Columns.MoveUp(amount);
			Assert.Same(title, schema.Columns.FindByUId(title.UId));
			Assert.Same(title, schema.Columns.FindByName("UsrTitle"));
		}

		[Fact]
		public void SaveSchema_SchemaOfCoreParentLoadsBackWithItsContactLookup() {
			var manager = (EntitySchemaManager)_userConnection.GetSchemaManager("EntitySchemaManager");
			Assert.True(manager.IsInheritedFrom(Constants.SysAdminUnitSchemaUId, Constants.SysBaseLookupSchemaUId));
			Guid packageUId = _packageUId = CreatePackage(_userConnection, "UsrCoreParent");
			ISchemaManagerItem<EntitySchema> item = manager.CreateDesignSchema(_userConnection,
				Constants.SysBaseEntitySchemaUId, packageUId, false);
			EntitySchema schema = item.Instance;
			schema.Name = "UsrOrder" + item.UId.ToString("N").Substring(0, 8);
			schema.AddLookupColumn("Contact", "UsrCustomer");
			using (GeneralResourceStorage.CreateCultureScope(GeneralResourceStorage.DefCulture)) {
				Assert.True(manager.SaveSchema(item, _userConnection));
			}
			EntitySchema loaded = manager.GetItemFromMetaData(item.UId, _userConnection).Instance;
			Assert.Equal(schema.Name, loaded.Name);
			Assert.Equal(Constants.SysBaseEntitySchemaUId, loaded.ParentSchemaUId);
			Assert.Equal("Contact", loaded.Columns.GetByName("UsrCustomer").ReferenceSchema.Name);
			// The core parent and the core Contact have no rows of their own: the rows name them by null, not by an
			// empty id that a key of SysSchema refuses.
			Assert.Equal(1, new Select(_userConnection).Column(Func.Count("Id")).From("SysSchema")
				.Where("Id").IsEqual(Column.Parameter(item.Id)).And("ParentId").IsNull().ExecuteScalar<int>());
			Assert.Equal(1, new Select(_userConnection).Column(Func.Count("Id")).From("SysEntitySchemaReference")
				.Where("SysSchemaId").IsEqual(Column.Parameter(item.Id)).And("ColumnName").IsEqual(Column.Parameter("UsrCustomer"))
				.And("ReferenceSchemaId").IsNull().ExecuteScalar<int>());
		}

		/// <summary>
		/// Saves the schema of the item and the structure of its table, in the primary culture of the host's thread.
		/// </summary>
		private void SaveStructure(ISchemaManagerItem<EntitySchema> item) {
			using (GeneralResourceStorage.CreateCultureScope(GeneralResourceStorage.DefCulture)) {
				Assert.True(_userConnection.EntitySchemaManager.SaveSchema(item, _userConnection));
				Assert.True(new PackageInstallUtilities(_userConnection).SaveSchemaDBStructure(new[] { item.UId }, false));
			}
		}

		/// <summary>
		/// Designs a schema with a title and an amount in a package of the test's own, saves its table and a row.
		/// </summary>
		private ISchemaManagerItem<EntitySchema> DesignTable() {
			_packageUId = CreatePackage(_userConnection, "UsrStructure");
			ISchemaManagerItem<EntitySchema> item = _userConnection.EntitySchemaManager.CreateDesignSchema(_userConnection,
				Guid.Empty, _packageUId, false);
			EntitySchema schema = item.Instance;
			item.Name = schema.Name = _tableName = "UsrStructured" + item.UId.ToString("N").Substring(0, 8);
			schema.PrimaryColumn = schema.AddColumn("Guid", "Id");
			schema.AddColumn("MediumText", "UsrTitle");
			schema.AddColumn("Money", "UsrAmount");
			SaveStructure(item);
			new Insert(_userConnection).Into(_tableName).Set("Id", Column.Parameter(Guid.NewGuid()))
				.Set("UsrTitle", Column.Parameter("Kept")).Set("UsrAmount", Column.Parameter(12.5m)).Execute();
			return item;
		}

		[Fact]
		public void SaveSchemaDBStructure_TableThatExistsTakesNewColumnAndKeepsItsRows() {
			ISchemaManagerItem<EntitySchema> item = DesignTable();
			// The table is there now: its structure is saved again unchanged, then with a new column.
			SaveStructure(item);
			item.Instance.AddColumn("Integer", "UsrCount");
			SaveStructure(item);
			var rows = new System.Collections.Generic.List<(string, decimal, int)>();
			(new Select(_userConnection).Column("UsrTitle").Column("UsrAmount").Column("UsrCount").From(_tableName) as Select)
				.ExecuteReader(reader => rows.Add((reader.GetColumnValue<string>("UsrTitle"),
					reader.GetColumnValue<decimal>("UsrAmount"), reader.GetColumnValue<int>("UsrCount"))));
			Assert.Equal(new[] { ("Kept", 12.5m, 0) }, rows);
		}

		[Fact]
		public void SaveSchemaDBStructure_UnchangedSchemaLeavesTheDecimalColumnThatAViewReads() {
			ISchemaManagerItem<EntitySchema> item = DesignTable();
			// A view (as a package's SQL script makes one) reads the decimal column: its type may not change.
			new CustomQuery(_userConnection, "CREATE VIEW \"V" + _tableName + "\" AS SELECT \"UsrAmount\" FROM \""
				+ _tableName + "\"").Execute();
			SaveStructure(item);
			Assert.Equal(12.5m, (new Select(_userConnection).Column("UsrAmount").From("V" + _tableName) as Select)
				.ExecuteScalar<decimal>());
		}

	}
}
