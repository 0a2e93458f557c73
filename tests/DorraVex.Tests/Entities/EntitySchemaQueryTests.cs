namespace DorraVex.Tests.Entities
{
	using System;
	using DorraVex.Core;
	using DorraVex.Core.Entities;
	using DorraVex.Tests.PostgreSql;
	using Xunit;

	/// <summary>
	/// Reads and writes the system schema SysAdminUnit through entity-schema queries and entities.
	/// </summary>
	[Collection("AppConnection")]
	public class EntitySchemaQueryTests
	{

		private readonly UserConnection _userConnection;

		public EntitySchemaQueryTests(PostgreSqlApp app) {
			_userConnection = app.UserConnection;
		}

		[Fact]
		public void Query_FiltersSeededUnits() {
			var esq = new EntitySchemaQuery(_userConnection.EntitySchemaManager, "SysAdminUnit");
			EntitySchemaQueryColumn idColumn = esq.AddColumn("Id");
			EntitySchemaQueryColumn nameColumn = esq.AddColumn("Name");
			esq.Filters.Add(esq.CreateFilterWithParameters(FilterComparisonType.Equal, "Name", "Supervisor"));
			EntityCollection units = esq.GetEntityCollection(_userConnection);
			Entity unit = Assert.Single(units);
			Assert.Equal(new Guid("7f3b869f-34f3-4f20-ab4d-7480a5fdf647"), unit.GetTypedColumnValue<Guid>(idColumn.Name));
			Assert.Equal("Supervisor", unit.GetTypedColumnValue<string>(nameColumn.Name));
		}

		[Fact]
		public void Entity_SaveThenFetch() {
			EntitySchema schema = _userConnection.EntitySchemaManager.GetInstanceByName("SysAdminUnit");
			Entity unit = schema.CreateEntity(_userConnection);
			unit.SetDefColumnValues();
			Guid id = unit.PrimaryColumnValue;
			string name = PostgreSqlApp.NamePrefix + "Entity " + id;
			unit.SetColumnValue("Name", name);
			Assert.True(unit.Save());
			Entity fetched = schema.CreateEntity(_userConnection);
			Assert.True(fetched.FetchFromDB(id));
			Assert.Equal(name, fetched.GetTypedColumnValue<string>("Name"));
			Assert.Equal(_userConnection.CurrentUser.ContactId, fetched.GetTypedColumnValue<Guid>("CreatedById"));
			Assert.False(schema.CreateEntity(_userConnection).FetchFromDB(Guid.NewGuid()));
		}

	}
}
