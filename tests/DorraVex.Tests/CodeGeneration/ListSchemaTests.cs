/*
 * Creates value list and image list schemas in memory through their managers. The value list tests
 * either generate sources, compile them with GeneratedSources and inspect the UsrColor enum
 * through Roslyn symbols, or round-trip the schema through
 * SchemaMetaDataTests.SerializeThenDeserialize. The image list test round-trips two items and
 * checks their names, UIds and image resource names.
 */
namespace DorraVex.Tests.CodeGeneration
{
	using System;
	using System.Linq;
	using DorraVex.Core;
	using DorraVex.Core.CodeGeneration;
	using DorraVex.Tests.PostgreSql;
	using Microsoft.CodeAnalysis;
	using Microsoft.CodeAnalysis.CSharp;
	using Xunit;

	/// <summary>
	/// Value list schemas generate an enum that compiles with Roslyn; image list schemas keep their items through
	/// the manager's metadata serializer.
	/// </summary>
	[Collection("AppConnection")]
	public class ListSchemaTests
	{

		private readonly UserConnection _userConnection;

		public ListSchemaTests(PostgreSqlApp app) {
			_userConnection = app.UserConnection;
		}

		/// <summary>
		/// Three combinations of AutoValues and Flags are run, and in each one the items carry the
		/// values 1, 2 and 4.
		/// </summary>
		[Theory]
		[InlineData(false, false)]
		[InlineData(true, false)]
		[InlineData(false, true)]
		public void ValueListSchema_GeneratedEnum_CompilesWithItemValues(bool autoValues, bool flags) {
			var manager = (ValueListSchemaManager)_userConnection.GetSchemaManager("ValueListSchemaManager");
			var schema = (ValueListSchema)((ISchemaManager)manager).CreateSchema("UsrColor", null, _userConnection, true)
				.Instance;
			schema.AutoValues = autoValues;
			schema.Flags = flags;
			foreach ((string name, int value) in new[] { ("Red", 1), ("Green", 2), ("Blue", 4) }) {
				schema.Items.Add(new ValueListSchemaItem { UId = Guid.NewGuid(), Name = name, Value = value });
			}
			var resource = manager.GetSchemaCodeGeneratorResource(schema, Guid.NewGuid());
			CSharpCompilation compilation = GeneratedSources.Compile(manager.GetGenerator(_userConnection).GenerateSources(resource), schema.Name, resource.ParentName);
			Assert.Empty(compilation.GetDiagnostics().Where(d => d.Severity == DiagnosticSeverity.Error));
			INamedTypeSymbol enumType = compilation.GetTypeByMetadataName(manager.Namespace + ".UsrColor");
			Assert.Equal(TypeKind.Enum, enumType.TypeKind);
			// Enum fields come in declaration order, each paired with its name and its constant
			// value cast to int.
			var members = enumType.GetMembers().OfType<IFieldSymbol>().Select(field => (field.Name, (int)field.ConstantValue));
			// With AutoValues, the given values are ignored and the members get 0, 1 and 2 in item
			// order. Otherwise they keep 1, 2 and 4.
			Assert.Equal(autoValues ? new[] { ("Red", 0), ("Green", 1), ("Blue", 2) }
				: new[] { ("Red", 1), ("Green", 2), ("Blue", 4) }, members);
			// Flags decides only whether the enum carries FlagsAttribute. The values compared
			// above do not depend on it.
			Assert.Equal(flags, enumType.GetAttributes().Any(attribute => attribute.AttributeClass.Name == "FlagsAttribute"));
		}

		[Fact]
		public void ValueListSchema_SerializeThenDeserialize_KeepsParentSchemaUId() {
			var manager = (ValueListSchemaManager)_userConnection.GetSchemaManager("ValueListSchemaManager");
			var schema = (ValueListSchema)((ISchemaManager)manager).CreateSchema("UsrColor", null, _userConnection, true)
				.Instance;
			Guid parentSchemaUId = Guid.NewGuid();
			// A random parent UId shows that the value is read back rather than defaulted.
			schema.ParentSchemaUId = parentSchemaUId;
			ValueListSchema read =
				DorraVex.Tests.Core.SchemaMetaDataTests.SerializeThenDeserialize(manager, _userConnection, schema);
			Assert.Equal(parentSchemaUId, read.ParentSchemaUId);
		}

		[Fact]
		public void ImageListSchema_SerializeThenDeserialize_KeepsItems() {
			var manager = (ImageListSchemaManager)_userConnection.GetSchemaManager("ImageListSchemaManager");
			var schema = (ImageListSchema)((ISchemaManager)manager).CreateSchema("UsrIcons", null, _userConnection, true)
				.Instance;
			// Each name is generated right after its image is added, so the second call sees the
			// first item's name and yields Image2, as asserted below.
			schema.AddImage(Guid.NewGuid());
			schema.Items[0].Name = schema.GenerateItemUniqueName("Image");
			schema.AddImage(Guid.NewGuid());
			schema.Items[1].Name = schema.GenerateItemUniqueName("Image");
			ImageListSchema read =
				DorraVex.Tests.Core.SchemaMetaDataTests.SerializeThenDeserialize(manager, _userConnection, schema);
			Assert.Equal(new[] { "Image1", "Image2" }, read.Items.Select(item => item.Name));
			// The pairs are compared in order, so the items must come back in the order they were
			// added, with the same UIds and names.
			Assert.Equal(schema.Items.Select(item => (item.UId, item.Name)), read.Items.Select(item => (item.UId, item.Name)));
			// Images are resources of the schema, one per item UId, and come back under the item's UId.
			Assert.Equal(schema.Items.Select(item => Schema.GetShemaResourceManagerName(schema.UId) + ":Items." + item.UId + ".Image"),
				read.Items.Select(item => item.Image.ResourceManagerName + ":" + item.Image.ResourceItemName));
		}

	}
}
