namespace DorraVex.Tests.CodeGeneration
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using DorraVex.Common;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Packages;
	using Microsoft.CodeAnalysis;
	using Microsoft.CodeAnalysis.CSharp;

	/// <summary>
	/// Compiles the sources that a schema generator gives, with Roslyn against the assemblies the tests run on.
	/// </summary>
	internal static class GeneratedSources
	{

		/// <summary>
		/// Compiles the sources read as a workspace build reads them (SchemaCodeParser), for the schema and its
		/// parent of the names.
		/// </summary>
		public static CSharpCompilation Compile(IEnumerable<Entity> sources, string schemaName, string parentSchemaName) {
			var schema = new SchemaDescriptor(schemaName) {
				Parent = parentSchemaName == null ? null : new SchemaDescriptor(parentSchemaName)
			};
			var trees = sources.Select(source => CSharpSyntaxTree.ParseText(
				SchemaCodeParser.Parse(null, schema, source.GetStreamValue("Source"))));
			var references = ((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES")).Split(Path.PathSeparator)
				.Select(path => MetadataReference.CreateFromFile(path));
			return CSharpCompilation.Create("Generated", trees, references,
				new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
		}

	}
}
