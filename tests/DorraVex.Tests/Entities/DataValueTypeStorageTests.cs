/*
 * Round-trips one value of each data value type through a table built from an entity schema
 * defined in code. The constructor drops any leftover table, and CreateSchema adds a Guid primary
 * column, one column per entry in TypeNames, a SysAdminUnit lookup and a date-only DateTime
 * column, then runs the schema saving actions that create the table. The test sets the current
 * user's time zone before saving, so the DateTime value is checked both through the entity and raw
 * from the table. Dispose restores the time zone and drops the table, so each run starts with no
 * table.
 */
namespace DorraVex.Tests.Entities
{
	using System;
	using System.IO;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities;
	using DorraVex.Tests.PostgreSql;
	using Xunit;

	/// <summary>
	/// Writes a value of each data value type through an entity of a schema built in code and reads it back.
	/// </summary>
	[Collection("AppConnection")]
	public class DataValueTypeStorageTests : IDisposable
	{

		/// <summary>
		/// This is both the table name and the schema name; the drop query quotes it so PostgreSQL
		/// keeps its mixed case instead of folding it to lower case.
		/// </summary>
		private const string TableName = "UsrTestValueTypes";

		/// <summary>
		/// Each entry is passed to AddColumn as the data value type, and with a Usr prefix it
		/// becomes the column name. Adding a type here adds a column, which the test then needs to
		/// set and assert.
		/// </summary>
		private static readonly string[] TypeNames = {
			"ShortText", "MediumText", "LongText", "MaxSizeText", "Text", "Integer", "Float", "Float1", "Float2",
			"Float3", "Float4", "Float8", "Money", "DateTime", "Date", "Time", "Boolean", "Color", "Binary"
		};

		private readonly UserConnection _userConnection;

		/// <summary>
		/// Holds the user's zone from before the test changes it. Dispose puts it back because the
		/// UserConnection is shared across the collection.
		/// </summary>
		private readonly string _timeZoneId;

		public DataValueTypeStorageTests(PostgreSqlApp app) {
			_userConnection = app.UserConnection;
			_timeZoneId = _userConnection.CurrentUser.TimeZoneId;
			// Dropping first removes a table left by a run that never reached Dispose;
			// CreateSchema then creates the table anew.
			DropTable();
		}

		private void DropTable() {
			new CustomQuery(_userConnection, "DROP TABLE IF EXISTS \"" + TableName + "\"").Execute();
		}

		private EntitySchema CreateSchema() {
			var schema = new EntitySchema(_userConnection.EntitySchemaManager) {
				UId = Guid.NewGuid(),
				Name = TableName,
				IsVirtual = false
			};
			schema.PrimaryColumn = schema.AddColumn("Guid", "Id");
			foreach (string typeName in TypeNames) {
				schema.AddColumn(typeName, "Usr" + typeName);
			}
			schema.AddColumn("Lookup", "UsrLookup").ReferenceSchema =
				_userConnection.EntitySchemaManager.GetInstanceByName("SysAdminUnit");
			// The column is added as DateTime, then its type is replaced by a
			// DateTimeDataValueType of kind Date. The test writes the same date to it and to
			// UsrDate and expects that date back from both.
			schema.AddColumn("DateTime", "UsrDateKind").DataValueType =
				new DateTimeDataValueType(_userConnection.DataValueTypeManager) { Kind = DateTimeValueKind.Date };
			var actions = new DBMetaActionCollection(_userConnection);
			// The saving actions are only collected here; they reach the database when Execute
			// runs on the next line.
			_userConnection.DBMetaScript.AddEntitySchemaSavingActions(actions, schema, false);
			actions.Execute();
			return schema;
		}

		/// <summary>
		/// Sets every column on one entity, saves it, fetches a fresh entity by Id and compares
		/// each value. Numeric columns come back rounded to their scale, half away from zero:
		/// 12.345678 reads as 12.35, 1.25 in Float1 as 1.3, 2.125 as 2.13, 4.12345 as 4.1235, and
		/// 1234567.895 in Money as 1234567.90.
		/// </summary>
		[Fact]
		public void Entity_SaveThenFetch_KeepsValueOfEachType() {
			EntitySchema schema = CreateSchema();
			// This is set after CreateSchema and before the save. Because of it, the entity read
			// of UsrDateTime equals dateTime while the raw read below gives a shifted time.
			_userConnection.CurrentUser.TimeZoneId = "Europe/Berlin";
			var id = Guid.NewGuid();
			var lookupId = new Guid("7f3b869f-34f3-4f20-ab4d-7480a5fdf647");
			var dateTime = new DateTime(2024, 7, 1, 12, 30, 15, 123);
			var date = new DateTime(2024, 2, 29);
			var time = new DateTime(1900, 1, 1, 13, 45, 30);
			// Includes 0 and 255 so both ends of the byte range must survive the binary round
			// trip.
			byte[] bytes = { 0, 1, 2, 254, 255 };
			// At 500 and 5000 characters, these strings show whether LongText and MaxSizeText keep
			// the whole value.
			string longText = new string('x', 500);
			string maxSizeText = new string('y', 5000);
			Entity entity = schema.CreateEntity(_userConnection);
			// Default values go in first so the explicit values below override them.
			entity.SetDefColumnValues();
			entity.SetColumnValue("Id", id);
			entity.SetColumnValue("UsrShortText", "Short");
			entity.SetColumnValue("UsrMediumText", "Medium ünïcode");
			entity.SetColumnValue("UsrLongText", longText);
			entity.SetColumnValue("UsrMaxSizeText", maxSizeText);
			entity.SetColumnValue("UsrText", "Text");
			entity.SetColumnValue("UsrInteger", -123456789);
			entity.SetColumnValue("UsrFloat", 12.345678m);
			entity.SetColumnValue("UsrFloat1", 1.25m);
			entity.SetColumnValue("UsrFloat2", 2.125m);
			entity.SetColumnValue("UsrFloat3", 3.1234m);
			entity.SetColumnValue("UsrFloat4", 4.12345m);
			entity.SetColumnValue("UsrFloat8", 8.123456789m);
			entity.SetColumnValue("UsrMoney", 1234567.895m);
			entity.SetColumnValue("UsrDateTime", dateTime);
			entity.SetColumnValue("UsrDate", date);
			entity.SetColumnValue("UsrDateKind", date);
			entity.SetColumnValue("UsrTime", time);
			entity.SetColumnValue("UsrBoolean", true);
			entity.SetColumnValue("UsrColor", "#102030");
			// The binary column takes a stream instead of SetColumnValue and is read back with
			// GetBytesValue.
			entity.SetStreamValue("UsrBinary", new MemoryStream(bytes));
			entity.SetColumnValue("UsrLookupId", lookupId);
			Assert.True(entity.Save());
			Entity fetched = schema.CreateEntity(_userConnection);
			Assert.True(fetched.FetchFromDB(id));
			Assert.Equal("Short", fetched.GetTypedColumnValue<string>("UsrShortText"));
			Assert.Equal("Medium ünïcode", fetched.GetTypedColumnValue<string>("UsrMediumText"));
			Assert.Equal(longText, fetched.GetTypedColumnValue<string>("UsrLongText"));
			Assert.Equal(maxSizeText, fetched.GetTypedColumnValue<string>("UsrMaxSizeText"));
			Assert.Equal("Text", fetched.GetTypedColumnValue<string>("UsrText"));
			Assert.Equal(-123456789, fetched.GetTypedColumnValue<int>("UsrInteger"));
			Assert.Equal(12.35m, fetched.GetTypedColumnValue<decimal>("UsrFloat"));
			Assert.Equal(1.3m, fetched.GetTypedColumnValue<decimal>("UsrFloat1"));
			Assert.Equal(2.13m, fetched.GetTypedColumnValue<decimal>("UsrFloat2"));
			Assert.Equal(3.123m, fetched.GetTypedColumnValue<decimal>("UsrFloat3"));
			Assert.Equal(4.1235m, fetched.GetTypedColumnValue<decimal>("UsrFloat4"));
			Assert.Equal(8.12345679m, fetched.GetTypedColumnValue<decimal>("UsrFloat8"));
			Assert.Equal(1234567.90m, fetched.GetTypedColumnValue<decimal>("UsrMoney"));
			Assert.Equal(dateTime, fetched.GetTypedColumnValue<DateTime>("UsrDateTime"));
			// The raw Select bypasses the entity's conversion. A value of 12:30 under the
			// Europe/Berlin zone, two hours ahead of UTC at that time of year, is stored as 10:30.
			Assert.Equal(new DateTime(2024, 7, 1, 10, 30, 15, 123), new Select(_userConnection).Column("UsrDateTime")
				.From(TableName).Where("Id").IsEqual(Column.Parameter(id)).ExecuteScalar<DateTime>());
			Assert.Equal(date, fetched.GetTypedColumnValue<DateTime>("UsrDate"));
			Assert.Equal(date, fetched.GetTypedColumnValue<DateTime>("UsrDateKind"));
			// Compared by time of day only, so the date part of time plays no role.
			Assert.Equal(time.TimeOfDay, fetched.GetTypedColumnValue<TimeSpan>("UsrTime"));
			Assert.True(fetched.GetTypedColumnValue<bool>("UsrBoolean"));
			Assert.Equal("#102030", fetched.GetTypedColumnValue<string>("UsrColor"));
			Assert.Equal(bytes, fetched.GetBytesValue("UsrBinary"));
			Assert.Equal(lookupId, fetched.GetTypedColumnValue<Guid>("UsrLookupId"));
		}

		/// <summary>
		/// Restores the zone, then drops the table, leaving the shared connection as the
		/// constructor found it.
		/// </summary>
		public void Dispose() {
			_userConnection.CurrentUser.TimeZoneId = _timeZoneId;
			DropTable();
		}

	}
}
