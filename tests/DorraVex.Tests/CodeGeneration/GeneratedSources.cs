namespace DorraVex.Tests.CodeGeneration
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using DorraVex.Common;
	using DorraVex.Core.CodeGeneration;
	using DorraVex.Core.Entities;
	using Microsoft.CodeAnalysis;
	using Microsoft.CodeAnalysis.CSharp;

	/// <summary>
	/// Compiles the sources that a schema generator gives, with Roslyn against the assemblies the tests run on.
	/// </summary>
	internal static class GeneratedSources
	{

		/// <summary>
		/// Compiles the sources with the schema-name macros replaced by the names (as SchemaCodeParser does for a
		/// workspace build).
		/// </summary>
		public static CSharpCompilation Compile(IEnumerable<Entity> sources, string schemaName, string parentSchemaName) {
			var trees = sources.Select(source => CSharpSyntaxTree.ParseText(
				new StreamReader(source.GetStreamValue("Source")).ReadToEnd()
					.Replace(CodeGenerator.SchemaNameMacros, schemaName)
					.Replace(CodeGenerator.ParentSchemaNameMacros, parentSchemaName)));
			var references = ((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES")).Split(Path.PathSeparator)
				.Select(path => MetadataReference.CreateFromFile(path));
			return CSharpCompilation.Create("Generated", trees, references,
				new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
		}

	}
}
