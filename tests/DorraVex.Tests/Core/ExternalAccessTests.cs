/*
 * The constructor turns the external access restriction feature on and registers Contact as a
 * module schema through rows in SysSchema, SysModuleEntity and SysModule. Dispose restores the
 * flag and deletes the ExternalAccess rows, the module entity row, the schema row and every
 * contact whose name carries the test prefix. The test saves one contact as the system user. Then,
 * for each of two data-isolated external accesses, it logs a new user in, saves a contact through
 * that connection and reads contacts back through the same connection.
 */
namespace DorraVex.Tests.Core
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using DorraVex.Core;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities;
	using DorraVex.Tests.PostgreSql;
	using Xunit;

	/// <summary>
	/// Contact is the schema of a module; a user who logs in through an external access with data isolation on
	/// (UserConnectionFactory, FeatureExternalAccessRestrictions) reads only the contacts registered as isolated,
	/// which the contacts it saves are, and not the others.
	/// </summary>
	[Collection("AppConnection")]
	public class ExternalAccessTests : IDisposable
	{

		private readonly PostgreSqlApp _app;
		private readonly UserConnection _system;
		private readonly Guid _sysSchemaId = Guid.NewGuid();
		private readonly Guid _moduleEntityId = Guid.NewGuid();
		private readonly Guid[] _externalAccessIds = { Guid.NewGuid(), Guid.NewGuid() };
		/// <summary>
		/// The flag's value before the constructor changes it, restored in Dispose.
		/// </summary>
		private readonly bool _feature = GlobalAppSettings.FeatureExternalAccessRestrictions;

		public ExternalAccessTests(PostgreSqlApp app) {
			_app = app;
			_system = app.UserConnection;
			GlobalAppSettings.FeatureExternalAccessRestrictions = true;
			// The module rows take the Contact schema's UId from the system schema manager, so
			// they refer to the Contact schema that the application loaded.
			Guid contactUId = _system.SystemEntitySchemaManager.GetInstanceByName("Contact").UId;
			new Insert(_system).Into("SysSchema").Set("Id", Column.Parameter(_sysSchemaId))
				.Set("UId", Column.Parameter(contactUId)).Set("Name", Column.Parameter("Contact")).Execute();
			new Insert(_system).Into("SysModuleEntity").Set("Id", Column.Parameter(_moduleEntityId))
				.Set("SysEntitySchemaUId", Column.Parameter(contactUId)).Execute();
			new Insert(_system).Into("SysModule").Set("Id", Column.Parameter(Guid.NewGuid()))
				.Set("SysModuleEntityId", Column.Parameter(_moduleEntityId)).Execute();
		}

		public void Dispose() {
			GlobalAppSettings.FeatureExternalAccessRestrictions = _feature;
			new Delete(_system).From("ExternalAccess").Where("Id")
				.In(Column.Parameters(_externalAccessIds.Cast<object>().ToArray())).Execute();
			new Delete(_system).From("SysModuleEntity").Where("Id").IsEqual(Column.Parameter(_moduleEntityId)).Execute();
			new Delete(_system).From("SysSchema").Where("Id").IsEqual(Column.Parameter(_sysSchemaId)).Execute();
			// The LIKE on the prefix that SaveContact adds removes both the isolated contacts and
			// the one saved by the system user.
			new Delete(_system).From("Contact").Where("Name").IsLike(Column.Parameter(PostgreSqlApp.NamePrefix + "%"))
				.Execute();
		}

		private Guid SaveContact(UserConnection userConnection, string name) {
			Entity contact = userConnection.EntitySchemaManager.GetInstanceByName("Contact").CreateEntity(userConnection);
			// Default column values are filled before the name is set, so the save gets the
			// schema's defaults; the primary key value is returned after a successful save.
			contact.SetDefColumnValues();
			contact.SetColumnValue("Name", PostgreSqlApp.NamePrefix + name);
			Assert.True(contact.Save());
			return contact.PrimaryColumnValue;
		}

		private UserConnection LogIn(Guid externalAccessId) {
			// Each login creates its own user, so the two external accesses do not share one.
			Entity user = _app.CreateUser("External");
			// No password is given; the ExternalAccessId ties the session to the access, with a
			// new session id, a fixed client address and an agent string.
			return UserConnectionFactory.CreateUserConnection(_app.AppConnection, new AuthData {
				UserName = user.GetTypedColumnValue<string>("Name"), ExternalAccessId = externalAccessId
			}, Guid.NewGuid().ToString(), "10.0.0.2", "Agent");
		}

		[Fact]
		public void UserOfIsolatedExternalAccess_ReadsOnlyIsolatedRecords() {
			// Saved through the system connection, so no external access is attached to this
			// contact.
			Guid otherId = SaveContact(_system, "Not isolated");
			foreach (Guid externalAccessId in _externalAccessIds) {
				new Insert(_system).Into("ExternalAccess").Set("Id", Column.Parameter(externalAccessId))
					.Set("GrantorId", Column.Parameter(_system.CurrentUser.ContactId))
					.Set("IsDataIsolationEnabled", Column.Parameter(true)).Execute();
				UserConnection userConnection = LogIn(externalAccessId);
				Guid isolatedId = SaveContact(userConnection, "Isolated " + externalAccessId);
				// The SysIsolatedRecord row is read through the system connection with a plain
				// Select and must name the access that the contact was saved through.
				Assert.Equal(externalAccessId, new Select(_system).Column("ExternalAccessId").From("SysIsolatedRecord")
					.Where("RecordId").IsEqual(Column.Parameter(isolatedId)).ExecuteScalar<Guid>());
				var esq = new EntitySchemaQuery(userConnection.EntitySchemaManager, "Contact");
				string idColumnName = esq.AddColumn("Id").Name;
				// The set holds the ids that the external user's connection can read; it must have
				// its own isolated contact but not the system user's.
				var ids = new HashSet<Guid>(esq.GetEntityCollection(userConnection)
					.Select(entity => entity.GetTypedColumnValue<Guid>(idColumnName)));
				Assert.Contains(isolatedId, ids);
				Assert.DoesNotContain(otherId, ids);
				// The session is closed before the next access is tried.
				userConnection.Close(SessionEndMethod.SystemCloseSession);
			}
		}

	}
}
