namespace DorraVex.Tests.Process
{
	using System;
	using DorraVex.Core;
	using DorraVex.Core.Entities;
	using DorraVex.Tests.PostgreSql;
	using Xunit;

	/// <summary>
	/// <see cref="Entity.Delete()"/> asks the process engine of the user connection for the processes that wait on
	/// the record before it deletes the record.
	/// </summary>
	[Collection("AppConnection")]
	public class EntityDeleteTests
	{

		private readonly UserConnection _userConnection;

		public EntityDeleteTests(PostgreSqlApp app) {
			_userConnection = app.UserConnection;
		}

		[Fact]
		public void Delete_SavedRecord_RemovesIt() {
			EntitySchema schema = _userConnection.EntitySchemaManager.GetInstanceByName("SysAdminUnit");
			Entity unit = schema.CreateEntity(_userConnection);
			unit.SetDefColumnValues();
			Guid id = unit.PrimaryColumnValue;
			unit.SetColumnValue("Name", PostgreSqlApp.NamePrefix + "Delete " + id);
			Assert.True(unit.Save());
			Entity stored = schema.CreateEntity(_userConnection);
			Assert.True(stored.FetchFromDB(id));
			Assert.True(stored.Delete());
			Assert.False(schema.CreateEntity(_userConnection).FetchFromDB(id));
		}

	}
}
