/*
 * Builds an entity schema in memory with one column per listed data value type and an embedded
 * events process schema. It has the manager's generator produce the sources and compiles them
 * through GeneratedSources. The compilation must have no errors, and the generated UsrCodeGen type
 * must expose UsrInteger as an int property.
 */
namespace DorraVex.Tests.CodeGeneration
{
	using System;
	using System.IO;
	using System.Linq;
	using DorraVex.Core;
	using DorraVex.Core.CodeGeneration;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Process;
	using DorraVex.Tests.PostgreSql;
	using Microsoft.CodeAnalysis;
	using Microsoft.CodeAnalysis.CSharp;
	using Xunit;

	/// <summary>
	/// Generates the C# source of an entity schema built in code, as the schema manager does, and compiles it
	/// with Roslyn against the library.
	/// </summary>
	[Collection("AppConnection")]
	public class EntitySchemaGeneratorTests
	{

		private readonly UserConnection _userConnection;

		public EntitySchemaGeneratorTests(PostgreSqlApp app) {
			_userConnection = app.UserConnection;
		}

		private EntitySchema CreateSchema() {
			EntitySchemaManager manager = _userConnection.SystemEntitySchemaManager;
			var schema = (EntitySchema)((ISchemaManager)manager).CreateSchema("UsrCodeGen", null, _userConnection, true)
				.Instance;
			// Columns are named Usr plus the type name: UsrShortText, UsrInteger, UsrBoolean and
			// UsrDateTime.
			foreach (string typeName in new[] { "ShortText", "Integer", "Boolean", "DateTime" }) {
				schema.Columns.Add(new EntitySchemaColumn(schema, manager.DataValueTypeManager.GetInstanceByName(typeName)) {
					UId = Guid.NewGuid(),
					Name = "Usr" + typeName
				});
			}
			EmbeddedProcessSchema defProcessSchema = _userConnection.ProcessSchemaManager.DefEmbeddedProcessSchema;
			// The events process is built from the default embedded process schema, which is also
			// its parent. It gets a new UId, is owned by this schema, and is named after it, here
			// UsrCodeGenEventsProcess.
			schema.EventsProcessSchema = new EmbeddedProcessSchema(defProcessSchema) {
				UId = Guid.NewGuid(),
				OwnerSchema = schema,
				Name = schema.Name + "EventsProcess",
				ParentSchema = defProcessSchema
			};
			return schema;
		}

		[Fact]
		public void GeneratedSource_Compiles() {
			EntitySchemaManager manager = _userConnection.SystemEntitySchemaManager;
			EntitySchema schema = CreateSchema();
			var resource = manager.GetSchemaCodeGeneratorResource(schema, Guid.NewGuid());
			EntityCollection sources = manager.GetGenerator(_userConnection).GenerateSources(resource);
			CSharpCompilation compilation = GeneratedSources.Compile(sources, schema.Name, resource.ParentName);
			var errors = compilation.GetDiagnostics().Where(d => d.Severity == DiagnosticSeverity.Error);
			Assert.Empty(errors);
			// Single fails if the type has no UsrInteger member or several, and the cast requires
			// that member to be a property.
			var property = (IPropertySymbol)compilation.GetTypeByMetadataName(manager.Namespace + ".UsrCodeGen")
				.GetMembers("UsrInteger").Single();
			Assert.Equal(SpecialType.System_Int32, property.Type.SpecialType);
		}

	}
}
