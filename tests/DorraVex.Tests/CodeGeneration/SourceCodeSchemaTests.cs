/*
 * Sets a C# body on a new source code schema and round-trips the schema through the metadata
 * serializer. It then generates and compiles the schema's sources. The compiled assembly is
 * emitted and loaded, and its UsrGreeterSchema type is created with the manager. After
 * InitializePrimaryInfo, that object must give the same UId, name, parent UId and body as the
 * original.
 */
namespace DorraVex.Tests.CodeGeneration
{
	using System;
	using System.IO;
	using System.Linq;
	using System.Reflection;
	using DorraVex.Core;
	using DorraVex.Core.CodeGeneration;
	using DorraVex.Tests.PostgreSql;
	using Microsoft.CodeAnalysis;
	using Microsoft.CodeAnalysis.CSharp;
	using Xunit;

	/// <summary>
	/// A source code schema keeps its C# body through the manager's metadata serializer, and the sources the
	/// manager's generator produces for the workspace build compile with Roslyn against the library; the generated
	/// schema class restores the same body.
	/// </summary>
	[Collection("AppConnection")]
	public class SourceCodeSchemaTests
	{

		private const string Body = "namespace DorraVex.Configuration\n{\n\tpublic class UsrGreeter\n\t{\n" +
			"\t\tpublic string Greet(string name) => \"Hello, \" + name + \" \u00e4\";\n\t}\n}\n";

		private readonly UserConnection _userConnection;

		public SourceCodeSchemaTests(PostgreSqlApp app) {
			_userConnection = app.UserConnection;
		}

		[Fact]
		public void SourceCodeSchema_RoundTripsAndGeneratedSourcesCompile() {
			var manager = (SourceCodeSchemaManager)_userConnection.GetSchemaManager("SourceCodeSchemaManager");
			var schema = (SourceCodeSchema)((ISchemaManager)manager).CreateSchema("UsrGreeter", null, _userConnection, true)
				.Instance;
			schema.Body = Body;
			// A random parent UId is used so that a defaulted value would not pass the
			// comparisons.
			schema.ParentSchemaUId = Guid.NewGuid();
			SourceCodeSchema read =
				DorraVex.Tests.Core.SchemaMetaDataTests.SerializeThenDeserialize(manager, _userConnection, schema);
			Assert.Equal((schema.UId, "UsrGreeter", schema.ParentSchemaUId, Body),
				(read.UId, read.Name, read.ParentSchemaUId, read.Body));
			var resource = manager.GetSchemaCodeGeneratorResource(schema, Guid.NewGuid());
			CSharpCompilation compilation = GeneratedSources.Compile(manager.GetGenerator(_userConnection).GenerateSources(resource), schema.Name, resource.ParentName);
			Assert.Empty(compilation.GetDiagnostics().Where(d => d.Severity == DiagnosticSeverity.Error));
			Assert.NotNull(compilation.GetTypeByMetadataName(manager.Namespace + ".UsrGreeter"));
			INamedTypeSymbol schemaType = compilation.GetTypeByMetadataName(manager.Namespace + ".UsrGreeterSchema");
			Assert.Equal("SourceCodeSchema", schemaType.BaseType.Name);
			using (var assemblyStream = new MemoryStream()) {
				// Emit must succeed before the stream's bytes can be loaded as an assembly.
				Assert.True(compilation.Emit(assemblyStream).Success);
				Type generatedType = Assembly.Load(assemblyStream.ToArray())
					.GetType(manager.Namespace + ".UsrGreeterSchema");
				// The generated schema type must have a constructor that takes the manager.
				var generated = (SourceCodeSchema)Activator.CreateInstance(generatedType, manager);
				// The values compared next are read only after InitializePrimaryInfo has run.
				generated.InitializePrimaryInfo();
				Assert.Equal((schema.UId, "UsrGreeter", schema.ParentSchemaUId, Body),
					(generated.UId, generated.Name, generated.ParentSchemaUId, generated.Body));
			}
		}

	}
}
