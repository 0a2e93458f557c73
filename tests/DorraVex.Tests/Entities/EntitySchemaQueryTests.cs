/*
 * Reads and writes SysAdminUnit rows through EntitySchemaQuery, Entity and the LINQ EntityQuery,
 * using the connection shared by the AppConnection collection. Units the tests add have names
 * starting with PostgreSqlApp.NamePrefix and are not deleted here. SaveUnit inserts a unit under
 * an optional parent and returns its Id, which the hierarchy and paging tests use to build small
 * trees. ReadCastFunction writes a cast function's metadata to JSON and reads it into a new
 * instance.
 */
namespace DorraVex.Tests.Entities
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities;
	using DorraVex.Tests.PostgreSql;
	using Xunit;

	/// <summary>
	/// Reads and writes the system schema SysAdminUnit through entity-schema queries, entities and LINQ.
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
			// The filter passes Supervisor as a parameter; Assert.Single then requires exactly one
			// unit with that name.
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
			// The primary value exists right after SetDefColumnValues. It is built into the name
			// and later used to fetch the row back.
			Guid id = unit.PrimaryColumnValue;
			string name = PostgreSqlApp.NamePrefix + "Entity " + id;
			unit.SetColumnValue("Name", name);
			Assert.True(unit.Save());
			Entity fetched = schema.CreateEntity(_userConnection);
			Assert.True(fetched.FetchFromDB(id));
			Assert.Equal(name, fetched.GetTypedColumnValue<string>("Name"));
			// The test never sets CreatedById; the save fills it with the current user's contact.
			Assert.Equal(_userConnection.CurrentUser.ContactId, fetched.GetTypedColumnValue<Guid>("CreatedById"));
			// A random Id matches no row, so FetchFromDB returns false.
			Assert.False(schema.CreateEntity(_userConnection).FetchFromDB(Guid.NewGuid()));
		}

		[Fact]
		public void HierarchicalPaging_SecondParent_ReadsItsChildren() {
			// Two parents with one child each. The options stay the same except for the parent
			// value, so the second query shows the hierarchy filter follows that value.
			Guid firstParentId = SaveUnit("Parent", Guid.Empty);
			Guid secondParentId = SaveUnit("Parent", Guid.Empty);
			Guid firstChildId = SaveUnit("Child", firstParentId);
			Guid secondChildId = SaveUnit("Child", secondParentId);
			var esq = new EntitySchemaQuery(_userConnection.EntitySchemaManager, "SysAdminUnit");
			// The Id has to be selected for PrimaryColumnValue to be read and for the paging
			// condition on Id.
			esq.PrimaryQueryColumn.IsAlwaysSelect = true;
			esq.AddColumn("Name");
			// Asks for the first parent's children, ten per page, with Guid.Empty as the Id
			// condition and direction Next. The asserts require exactly the one child to come
			// back.
			var options = new EntitySchemaQueryOptions {
				HierarchicalColumnName = "ParentRole",
				HierarchicalColumnValue = firstParentId,
				PageableRowCount = 10,
				PageableDirection = PageableSelectDirection.Next,
				PageableConditionValues = new Dictionary<string, object> { { "Id", Guid.Empty } }
			};
			Assert.Equal(firstChildId, Assert.Single(esq.GetEntityCollection(_userConnection, options)).PrimaryColumnValue);
			options.HierarchicalColumnValue = secondParentId;
			Assert.Equal(secondChildId, Assert.Single(esq.GetEntityCollection(_userConnection, options)).PrimaryColumnValue);
		}

		[Fact]
		public void CastFunction_MetaData_ReadsBackCastTypeAndExpression() {
			var esq = new EntitySchemaQuery(_userConnection.EntitySchemaManager, "SysAdminUnit");
			var castType = (DBDataValueType)esq.DataValueTypeManager.GetInstanceByName("ShortText");
			// The first round trip carries an expression on Name and the second has none, so
			// ReadMetaData must handle both cases.
			EntitySchemaCastQueryFunction read = ReadCastFunction(esq, esq.CreateCastFunction("Name", castType));
			// Same, not Equal: the cast type read back must be the manager's own instance.
			Assert.Same(castType, read.CastType);
			Assert.Equal("Name", read.Expression.Path);
			read = ReadCastFunction(esq, new EntitySchemaCastQueryFunction(esq, castType));
			Assert.Same(castType, read.CastType);
			Assert.Null(read.Expression);
		}

		[Fact]
		public void Linq_FiltersByCapturedValue_ProjectsThroughLookup() {
			// Kept in a local so the filter captures a variable rather than a constant.
			string name = "Supervisor";
			var unit = Assert.Single(new EntityQuery<SysAdminUnit>(_userConnection)
				.Where(u => u.Name == name)
				.Select(u => new { u.Name, Contact = u.Contact.Name }));
			// Anonymous types with the same property names and order compare by value, so this
			// checks both the unit's name and the contact name reached through the lookup.
			Assert.Equal(new { Name = "Supervisor", Contact = "Supervisor" }, unit);
		}

		[Fact]
		public void Linq_ChainedWhereWithOr_KeepsEarlierWhere() {
			// Supervisor matches only the first Where. If the OR were not grouped under the AND,
			// as in Supervisor or NoSuchUnit1 or NoSuchUnit2, that unit would come back.
			var names = new EntityQuery<SysAdminUnit>(_userConnection)
				.Where(u => u.Name == "Supervisor")
				.Where(u => u.Name == "NoSuchUnit1" || u.Name == "NoSuchUnit2")
				.Select(u => u.Name);
			Assert.Empty(names);
		}

		[Fact]
		public void Linq_ContinuationToken_ReadsNextPage() {
			Guid parentId = SaveUnit("Parent", Guid.Empty);
			var unitIds = new[] { SaveUnit("Page", parentId), SaveUnit("Page", parentId), SaveUnit("Page", parentId) };
			var query = new EntityQuery<SysAdminUnit>(_userConnection);
			IQueryable<Guid> page = query.Where(u => u.ParentRole.Id == parentId)
				.OrderBy(u => u.Id).Take(2).Select(u => u.Id);
			// Take(2) over three children: the first ToList reads two ids. Copying
			// NextSkipTokenValue into SkipTokenValue makes the same query read the third.
			var readIds = page.ToList();
			query.Provider.SkipTokenValue = query.Provider.NextSkipTokenValue;
			readIds.AddRange(page.ToList());
			// Both sides are sorted by string form, so the check ignores which page each id came
			// from and how the database orders Guids.
			Assert.Equal(unitIds.OrderBy(id => id.ToString()), readIds.OrderBy(id => id.ToString()));
		}

		private static EntitySchemaCastQueryFunction ReadCastFunction(EntitySchemaQuery esq,
				EntitySchemaCastQueryFunction function) {
			using (var output = new StringWriter()) {
				// The writer is disposed before output is read, so the whole JSON is in the
				// string.
				using (var writer = new JsonDataWriter(new JsonDataWriterSettings(), output)) {
					function.WriteMetaData(writer);
				}
				// Built with no cast type, so after reading, CastType comes only from the JSON.
				var read = new EntitySchemaCastQueryFunction(esq, null);
				using (var reader = new JsonDataReader(new StringReader(output.ToString()))) {
					reader.Read();
					read.ReadMetaData(reader);
				}
				return read;
			}
		}

		private Guid SaveUnit(string name, Guid parentRoleId) {
			Entity unit = _userConnection.EntitySchemaManager.GetInstanceByName("SysAdminUnit").CreateEntity(_userConnection);
			unit.SetDefColumnValues();
			unit.SetColumnValue("Name", PostgreSqlApp.NamePrefix + name + " " + unit.PrimaryColumnValue);
			// Guid.Empty means no parent, so ParentRoleId keeps its default.
			if (parentRoleId != Guid.Empty) {
				unit.SetColumnValue("ParentRoleId", parentRoleId);
			}
			Assert.True(unit.Save());
			return unit.PrimaryColumnValue;
		}

	}
}
