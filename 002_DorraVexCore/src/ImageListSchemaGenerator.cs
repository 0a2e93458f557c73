/*
 * Emits C# source for an ImageListSchema. The output has a public constructor taking an
 * ImageListSchemaManager, protected InitializeProperties and InitializeItems methods that
 * reproduce the schema's UId, RealUId, name, package and item list, and a public parent-real-UIds
 * method. The two protected methods match the virtual hooks that
 * ImageListSchema.InitializePrimaryInfo calls.
 */
namespace DorraVex.Core
{
	using System.Collections.ObjectModel;
	using DorraVex.Core.CodeGeneration;
	using static DorraVex.Core.CodeGeneration.CodeGenerator;

	/// <exclude/>
	public class ImageListSchemaGenerator : SchemaCodeGenerator<ImageListSchema>
	{
		
		#region Constructors: Public
		public ImageListSchemaGenerator(UserConnection userConnection, string namespaceName) 
			: base(userConnection, namespaceName) {
		}

		#endregion

		#region Methods: Private
		
		/// <summary>
		/// The single constructor parameter is an ImageListSchemaManager, the same argument
		/// ImageListSchema's own constructor takes.
		/// </summary>
		private void WriteSchemaConstructors(GeneratorContext context, SchemaCodeGeneratorResource<ImageListSchema> resource) {
			var parameterCollection = new Collection<BaseMethodCollectionItem> {
				new BaseMethodCollectionItem("ImageListSchemaManager imageListSchemaManager", true, 
					"imageListSchemaManager", new Collection<string>())
			};
			WriteConstructorCollection(context, resource.SchemaName, GeneratorTokenVisibility.Public, parameterCollection);
		}

		#endregion

		#region Methods: Protected

		protected override SchemaCodeGeneratorSourceConfiguration<ImageListSchema> CreateSchemaSourceConfiguration() {
			return new SchemaCodeGeneratorSourceConfiguration<ImageListSchema> {
				OutputExtension = ".cs"
			};
		}

		protected override void WriteSchemaClassBody(GeneratorContext context, SchemaCodeGeneratorResource<ImageListSchema> resource, 
					GeneratorTokenVisibility sourceVisibility) {
			var schema = resource.Item;
			WriteSchemaConstructors(context, resource);
			var schemaPropertyArray = new Collection<MethodCollectionItem>();
			// Each value is rendered as a C# literal by GeneratorUtilities.GenerateValue, except
			// Name, which is placed between quotes as it stands.
			var schemaProperties = new Collection<string> {
				string.Format("UId = {0};", GeneratorUtilities.GenerateValue(schema.UId)),
				string.Format("RealUId = {0};", GeneratorUtilities.GenerateValue(schema.RealUId)),
				string.Format("Name = \"{0}\";", schema.Name),
				string.Format("CreatedInPackageId = {0};", GeneratorUtilities.GenerateValue(schema.CreatedInPackageId))
			};
			schemaPropertyArray.Add(new MethodCollectionItem("InitializeProperties", true, string.Empty, false, string.Empty, schemaProperties));
			var schemaItemArray = new Collection<string>();
			foreach (ImageListSchemaItem schemaItem in schema.Items) {
				// Each item becomes one Items.Add statement, laid out with CRLF line breaks and
				// tabs; for example, an item named Logo gives Name = "Logo" between its UId and
				// CreatedInPackageId.
				schemaItemArray.Add("Items.Add(new ImageListSchemaItem() {\r\n" +
				                          		"\t\t\t\tUId = " + GeneratorUtilities.GenerateValue(schemaItem.UId) + ",\r\n" +
												"\t\t\t\tName = \"" + schemaItem.Name + "\",\r\n" +
												"\t\t\t\tCreatedInPackageId = " + GeneratorUtilities.GenerateValue(schemaItem.CreatedInPackageId) + "});");
            }
			// Emitted after all Items.Add calls, so resource info is attached to every added item.
			schemaItemArray.Add("InitializeLocalizableValues();");
			schemaPropertyArray.Add(new MethodCollectionItem("InitializeItems", true, string.Empty, false, string.Empty, schemaItemArray));
			WriteMethodCollection(context, GeneratorTokenVisibility.Protected, schemaPropertyArray);
			var schemaMethodArray = new Collection<MethodCollectionItem>();
			// Public methods are written after the protected ones; AddGetParentRealUIdsMethod
			// builds its method from the schema's RealUId.
			AddGetParentRealUIdsMethod(schemaMethodArray, schema.RealUId);
			WriteMethodCollection(context, GeneratorTokenVisibility.Public, schemaMethodArray);
		}

		protected override void SpecifyCommonUsingCollection(Collection<string> commonUsingCollection, 
					ImageListSchema schema) {
			// Namespaces the emitted code needs for Guid values, Collection types and the
			// ImageListSchemaItem class.
			commonUsingCollection.Add("System");
			commonUsingCollection.Add("System.Collections.ObjectModel");
			commonUsingCollection.Add("DorraVex.Core");
		}
		#endregion

	}
}
