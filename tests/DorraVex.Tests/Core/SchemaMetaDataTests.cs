/*
 * Entity schemas are built in memory by CreateSchema and compared by Describe, which flattens them
 * into ordered tuples. Each column is named "Usr" plus its data value type name, and the primary
 * column is looked up as UsrGuid, so every schema here lists "Guid" among its types. One test
 * passes the metadata through a string and a stream. Another stores a difference package and the
 * parent's metadata as two SysSchema entities and lets the manager merge them into one stream. The
 * third compares the readable metadata stream with the readable text.
 */
namespace DorraVex.Tests.Core
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Text;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.Entities;
	using DorraVex.Tests.PostgreSql;
	using Xunit;

	/// <summary>
	/// Writes entity schemas to JSON metadata with the manager's serializer and reads them back, whole and as a
	/// package difference from the parent schema's metadata.
	/// </summary>
	[Collection("AppConnection")]
	public class SchemaMetaDataTests
	{

		private readonly UserConnection _userConnection;
		private readonly EntitySchemaManager _manager;

		public SchemaMetaDataTests(PostgreSqlApp app) {
			_userConnection = app.UserConnection;
			// The same manager name is passed to the EntityCollection in the difference test, so
			// rows and serializer belong to one manager.
			_manager = (EntitySchemaManager)_userConnection.GetSchemaManager("SystemEntitySchemaManager");
		}

		// The manager's metadata overload, as the serializer uses it: a new design schema would take a caption
		// from the resource texts.
		private EntitySchema CreateSchema(string name, params string[] dataValueTypeNames) {
			var schema = (EntitySchema)((ISchemaManager)_manager)
				.CreateSchema(name, null, _userConnection, true).Instance;
			foreach (string typeName in dataValueTypeNames) {
				AddColumn(schema, typeName);
			}
			// This lookup depends on the "Guid" type name being among dataValueTypeNames; every
			// caller passes it first.
			schema.PrimaryColumn = schema.Columns.GetByName("UsrGuid");
			return schema;
		}

		private static EntitySchemaColumn AddColumn(EntitySchema schema, string dataValueTypeName) {
			DataValueType type = schema.EntitySchemaManager.DataValueTypeManager.GetInstanceByName(dataValueTypeName);
			// The name comes only from the type name, so passing one type twice gives two columns
			// with the same name.
			var column = new EntitySchemaColumn(schema, type) { Name = "Usr" + dataValueTypeName, UId = Guid.NewGuid() };
			schema.Columns.Add(column);
			return column;
		}

		/// <summary>
		/// Writes the schema's metadata through the serializer of its manager and reads it back.
		/// </summary>
		internal static T SerializeThenDeserialize<T>(SchemaManager<T> manager, UserConnection userConnection, T schema)
				where T : Schema, ISchemaManagerSchema<T>, IManagerItemInstance, ICloneable {
			// Writing and reading use separate serializer instances, and only the metadata string
			// passes between them. DcmSchemaTests uses this helper with the case schema manager.
			string metaData;
			using (IMetaDataSerializer serializer = manager.GetMetaDataSerializer(userConnection))
			using (var writer = new StringWriter()) {
				serializer.Serialize(schema, writer);
				metaData = writer.ToString();
			}
			using (IMetaDataSerializer serializer = manager.GetMetaDataSerializer(userConnection)) {
				// First() keeps only the first deserialized item, so the metadata is expected to
				// hold one schema.
				return (T)serializer.Deserialize(new StringReader(metaData)).First().Instance;
			}
		}

		private string Serialize(EntitySchema schema) {
			using (IMetaDataSerializer serializer = _manager.GetMetaDataSerializer(_userConnection))
			using (var writer = new StringWriter()) {
				serializer.Serialize(schema, writer);
				return writer.ToString();
			}
		}

		private EntitySchema Deserialize(Stream metaData) {
			using (IMetaDataSerializer serializer = _manager.GetMetaDataSerializer(_userConnection)) {
				return (EntitySchema)serializer.Deserialize(metaData).First().Instance;
			}
		}

		/// <summary>
		/// Values are boxed tuples in a fixed order: columns in collection order, then indexes with
		/// their columns joined as "UId Direction", then one schema tuple. Assert.Equal compares
		/// two such sequences element by element, so a reordered column also fails. ValueSource is
		/// null here unless it is a string, and PrimaryColumn must be set.
		/// </summary>
		private static IEnumerable<object> Describe(EntitySchema schema) {
			return schema.Columns.Select(column => (object)(column.Name, column.UId, column.DataValueType.UId,
				column.RequirementType, column.DefValue.Source, column.DefValue.ValueSource as string))
				.Concat(schema.Indexes.Select(index => (object)(index.Name, index.UId, index.IsUnique,
					string.Join(",", index.Columns.Select(column => column.ColumnUId + " " + column.OrderDirection)))))
				.Append((schema.Name, schema.UId, schema.PrimaryColumn.UId, schema.IsTrackChangesInDB));
		}

		private static Stream ToStream(string value) {
			// Encodes as UTF-8 into a stream that starts at position zero, ready for Deserialize.
			return new MemoryStream(Encoding.UTF8.GetBytes(value));
		}

		[Fact]
		public void EntitySchema_SerializeThenDeserialize_ReadsSameSchema() {
			// Six columns, with UsrGuid as the primary column from CreateSchema.
			EntitySchema schema = CreateSchema("UsrMetaDataTest",
				"Guid", "ShortText", "Integer", "Money", "DateTime", "Boolean");
			EntitySchemaColumn text = schema.Columns.GetByName("UsrShortText");
			text.RequirementType = EntitySchemaColumnRequirementType.ApplicationLevel;
			text.DefValue.Source = EntitySchemaColumnDefSource.Const;
			text.DefValue.ValueSource = "Default text";
			schema.IsTrackChangesInDB = true;
			// This unique, descending index on UsrShortText checks that IsUnique and the column's
			// order direction survive the round trip.
			var index = new EntitySchemaIndex { Name = "IUsrShortText", UId = Guid.NewGuid(), IsUnique = true };
			schema.Indexes.Add(index);
			index.Columns.Add(new EntitySchemaIndexColumn {
				UId = Guid.NewGuid(), ColumnUId = text.UId, OrderDirection = OrderDirectionStrict.Descending
			});
			EntitySchema read = Deserialize(ToStream(Serialize(schema)));
			Assert.Equal(Describe(schema), Describe(read));
		}

		[Fact]
		public void EntitySchema_DifferencePackageAppliedToParentMetaData_ReadsDerivedSchema() {
			EntitySchema schema = CreateSchema("UsrMetaDataPackageTest", "Guid", "ShortText", "Integer");
			// The parent metadata is taken before the three changes below: UsrInteger removed,
			// UsrShortText made required, UsrDate added.
			string parentMetaData = Serialize(schema);
			schema.Columns.Remove(schema.Columns.GetByName("UsrInteger"));
			schema.Columns.GetByName("UsrShortText").RequirementType = EntitySchemaColumnRequirementType.ApplicationLevel;
			AddColumn(schema, "Date");
			JsonDataDifferencePackage package = _manager.CreateJsonDataDifferencePackage(Serialize(schema), parentMetaData);
			var schemas = new EntityCollection(_userConnection, "SysSchema", "SystemEntitySchemaManager");
			// The difference package row is added before the parent's row, and both rows reach
			// ActualizeSchemaMetaData in that order.
			foreach (string metaData in new[] { package.Write(), parentMetaData }) {
				var sysSchema = new SysSchema(_userConnection);
				sysSchema.SetStreamValue("MetaData", ToStream(metaData));
				schemas.Add(sysSchema);
			}
			using (Stream metaData = _manager.ActualizeSchemaMetaData(schemas)) {
				// The merged stream must describe the changed schema, including the removal and
				// the new column's position after UsrShortText.
				Assert.Equal(Describe(schema), Describe(Deserialize(metaData)));
			}
		}

		[Fact]
		public void EntitySchema_ReadableMetaDataStream_ReadsTheReadableText() {
			EntitySchema schema = CreateSchema("UsrMetaDataReadableTest", "Guid", "ShortText");
			// The text and the stream must have the same content, and the text must name the
			// column added by CreateSchema.
			string text = _manager.GetReadableSchemaMetaDataText(schema, _userConnection, false, false);
			using (var reader = new StreamReader(_manager.GetReadableSchemaMetaData(schema, _userConnection))) {
				Assert.Equal(text, reader.ReadToEnd());
			}
			Assert.Contains("UsrShortText", text);
		}

	}
}
