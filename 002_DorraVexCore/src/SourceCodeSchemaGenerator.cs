/*
 * Generates code for a source code schema in two sources. The schema class, named after the schema
 * plus "Schema", gets two constructors and a protected InitializeProperties that sets UId, Name,
 * parent, package and the body through ZipBody. It also gets localizable string setup and a public
 * method returning the parent real UIds. The body text itself goes into a separate source, named
 * with the schema name and the configured output extension.
 */
namespace DorraVex.Core
{
	using System;
	using System.Collections.ObjectModel;
	using System.IO;
	using System.Text;
	using Core.CodeGeneration;

	public class SourceCodeSchemaGenerator : SchemaCodeGenerator<SourceCodeSchema>
	{
		public SourceCodeSchemaGenerator(UserConnection userConnection, string namespaceName)
			: base(userConnection, namespaceName)
		{ }
		protected override void WriteSchemaClassBody(GeneratorContext context,
			SchemaCodeGeneratorResource<SourceCodeSchema> resource, GeneratorTokenVisibility sourceVisibility)
		{
			SourceCodeSchema schema = resource.Item;
			// A null body becomes empty on the schema object itself, so the byte array literal and
			// the additional source both get an empty string.
			if (schema.Body == null) {
				schema.Body = String.Empty;
			}
			// The first constructor takes the manager and passes it to the base; the second is the
			// copy constructor taking "source".
			WriteConstructorCollection(context, resource.SchemaName, GeneratorTokenVisibility.Public,
				new Collection<CodeGenerator.BaseMethodCollectionItem>{
					new CodeGenerator.BaseMethodCollectionItem("SourceCodeSchemaManager sourceCodeSchemaManager", true,
						"sourceCodeSchemaManager", new Collection<string>()),
					new CodeGenerator.BaseMethodCollectionItem(resource.SchemaName + " source", true, " source")
				});
			// The body is turned into a byte array literal; at run time the ZipBody setter unzips
			// it and decodes it as UTF-8, which restores the text.
			string bodyByteArrayString = GeneratorUtilities.GetByteArrayStringForCodeGeneration(schema.Body);
			var valuesCodeLines = new Collection<string>{
				$"UId = {GeneratorUtilities.GenerateValue(schema.UId)};",
				$"Name = \"{schema.Name}\";",
				$"ParentSchemaUId = {GeneratorUtilities.GenerateValue(schema.ParentSchemaUId)};",
				$"CreatedInPackageId = {GeneratorUtilities.GenerateValue(schema.CreatedInPackageId)};",
				$"ZipBody = {bodyByteArrayString};"
			};

			var methodCollection1 = new Collection<CodeGenerator.MethodCollectionItem>();
			methodCollection1.Add(new CodeGenerator.MethodCollectionItem(
				"InitializeProperties", true, string.Empty,
				true, string.Empty, valuesCodeLines));
			// Localizable values are initialized before their initialization methods are added,
			// since those methods are built from the schema's strings.
			schema.InitializeLocalizableValues();
			AddInitializeSchemaLocalizableStringsMethods(schema, methodCollection1);
			WriteMethodCollection(context,
				GeneratorTokenVisibility.Protected, methodCollection1);

			var methodCollection = new Collection<CodeGenerator.MethodCollectionItem>();
			// Written as a separate collection because it is public while the methods above are
			// protected.
			AddGetParentRealUIdsMethod(methodCollection, schema.RealUId);
			WriteMethodCollection(context,
				GeneratorTokenVisibility.Public, methodCollection);
		}

		protected override void SpecifyCommonUsingCollection(Collection<string> commonUsingCollection,
			SourceCodeSchema schema)
		{
			commonUsingCollection.Add("System");
			commonUsingCollection.Add("System.Collections.Generic");
			commonUsingCollection.Add("System.Collections.ObjectModel");
			commonUsingCollection.Add("System.Globalization");
			commonUsingCollection.Add("DorraVex.Common");
			commonUsingCollection.Add("DorraVex.Core");
			commonUsingCollection.Add("DorraVex.Core.Configuration");
		}

		protected override void GenerateSchemaSource(SchemaCodeGeneratorResource<SourceCodeSchema> resource, Entities.EntityCollection sourceCollection, string sourceFileName = null)
		{
			// Whatever file name is passed in is replaced by the schema name plus "Schema", so
			// schema "UsrHelper" gives "UsrHelperSchema".
			base.GenerateSchemaSource(resource, sourceCollection, resource.Name + "Schema");
		}

		protected override void GenerateAdditionalSources(SchemaCodeGeneratorResource<SourceCodeSchema> resource,
			Entities.EntityCollection sources)
		{
			// The separate source holds the raw body text under the schema name plus the
			// configured output extension.
			string fileName = resource.Name + SchemaSourceConfiguration.OutputExtension;
			Configuration.SysSchemaSource source = CreateSysSchemaSource(resource);
			source.Name = fileName;
			using (var ms = new MemoryStream()) {
				// A StreamWriter using Encoding.UTF8 puts a byte order mark before the text.
				using (var writer = new StreamWriter(ms, Encoding.UTF8)) {
					var context = new GeneratorContext(writer);
					context.WriteLine(resource.Item.Body);
					// Open tokens are closed and the writer is flushed before SetStreamValue, so
					// the whole body is in the memory stream when it is handed over.
					context.CloseOpenedTokens();
					context.Writer.Flush();
					source.SetStreamValue("Source", ms);
					ms.Flush();
				}
			}
			sources.Add(source);
		}
	}
}
