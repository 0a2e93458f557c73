/*
 * Generates the C# source of a value list schema class. WriteSchemaClassBody writes public
 * constructors matching ValueListSchema's three, then protected InitializeProperties and
 * InitializeItems bodies that set the schema's properties and recreate its items, then an enum of
 * the item names. Every statement is built as a string from the schema's current values.
 */
namespace DorraVex.Core
{
	using DorraVex.Core.CodeGeneration;
	using static DorraVex.Core.CodeGeneration.CodeGenerator;
	using System;
	using System.Collections.ObjectModel;

	/// <summary>
	/// Представляет сущность генератора кода на основании схемы.
	/// </summary>
	public class ValueListSchemaGenerator : SchemaCodeGenerator<ValueListSchema>
	{

		#region Constructors: Public

		/// <summary>
		/// Инициализирует новый экземпляр класса генератора схемы.
		/// </summary>
		/// <param name="userConnection">Данные объединенного контекста вызывающей сессии и пользователя.</param>
		/// <param name="namespaceName">Пространство имен, объявляемое в коде класса схемы.</param>
		public ValueListSchemaGenerator(UserConnection userConnection, string namespaceName)
			: base(userConnection, namespaceName) {
	}

		#endregion

		#region Methods: Private

		private static void WriteSchemaClassPrimaryInfo(SchemaCodeGeneratorResource<ValueListSchema> resource,
				ValueListSchema valueListSchema, Collection<MethodCollectionItem> protectedMethods) {
			// Each string becomes one statement of the generated InitializeProperties; booleans
			// are lowercased so that True becomes the C# literal true.
			var constructorBody = new Collection<string> {
				"UId = " + GeneratorUtilities.GenerateValue(valueListSchema.UId) + ";",
				"RealUId = " + GeneratorUtilities.GenerateValue(valueListSchema.RealUId) + ";",
				"Name = \"" + resource.Name + "\";",
				"ParentSchemaUId = " + GeneratorUtilities.GenerateValue(valueListSchema.ParentSchemaUId) + ";",
				"CreatedInPackageId = " + GeneratorUtilities.GenerateValue(valueListSchema.CreatedInPackageId) + ";",
				"Flags = " + valueListSchema.Flags.ToString().ToLower() + ";",
				"AutoValues = " + valueListSchema.AutoValues.ToString().ToLower() + ";"
			};
			// Each reference schema UId becomes one statement of its own.
			foreach (Guid referenceSchemaUId in valueListSchema.ReferenceSchemaUIds) {
				constructorBody.Add("ReferenceSchemaUIds.Add(" + GeneratorUtilities.GenerateValue(
					referenceSchemaUId) + ");");
			}
			var fillItemsBody = new Collection<string>();
			ValueListSchemaItemCollection items = valueListSchema.Items;
			for (var i = 0; i < items.Count; i++) {
				// With AutoValues the emitted value is the item's position, not its stored Value:
				// three items get 0, 1 and 2 whatever their own values are.
				int value = valueListSchema.AutoValues ? i : items[i].Value;
				// Only name, value and package id are emitted for an item; captions are not part
				// of the generated line.
				fillItemsBody.Add("Items.Add(new ValueListSchemaItem() { Name = \"" + items[i].Name +
					"\", Value = " + value + ", CreatedInPackageId = " + GeneratorUtilities.GenerateValue(
					items[i].CreatedInPackageId) + " });");
			}
			protectedMethods.Add(new MethodCollectionItem("InitializeProperties", true, string.Empty, true,
				string.Empty, constructorBody));
			protectedMethods.Add(new MethodCollectionItem("InitializeItems", true, string.Empty, true,
				string.Empty, fillItemsBody));
		}

		private void WriteEnum(GeneratorContext context, SchemaCodeGeneratorResource<ValueListSchema> resource) {
			var itemList = new Collection<string>();
			ValueListSchemaItemCollection items = resource.Item.Items;
			for (var i = 0; i < items.Count; i++) {
				// Enum members follow the same rule: with AutoValues they get no explicit value,
				// so they are numbered 0, 1, 2 in order, matching the generated item values.
				// Without AutoValues, items A with 5 and B with 7 give "A = 5," and "B = 7", with
				// no comma after the last member.
				string item = items[i].Name + (resource.Item.AutoValues ? string.Empty : " = " +
					items[i].Value) + (i < items.Count - 1 ? "," : string.Empty);
				itemList.Add(item);
			}
			context.CloseOpenedTokens(1);
			WriteEnum(context, resource.Name, itemList, resource.Item.Flags);
		}

		/// <summary>
		/// The three constructors match ValueListSchema's: manager, source with the shallow-clone
		/// flag, and source alone. The argument strings name the parameters each one passes along.
		/// </summary>
		private Collection<BaseMethodCollectionItem> GetConstructorCollection(string schemaName) {
			Collection<string> baseConstructorDefinitionArguments = new Collection<string>();
			var constructorCollection = new Collection<BaseMethodCollectionItem> {
				new BaseMethodCollectionItem("ValueListSchemaManager valueListSchemaManager", true,
					"valueListSchemaManager", baseConstructorDefinitionArguments),
				new BaseMethodCollectionItem(schemaName + " source, bool isShallowClone", true,
					"source, isShallowClone"),
				new BaseMethodCollectionItem(schemaName + " source", true, "source"),
			};
			return constructorCollection;
		}

		#endregion

		#region Methods: Protected

		protected override void WriteSchemaClassBody(GeneratorContext context,
				SchemaCodeGeneratorResource<ValueListSchema> resource, GeneratorTokenVisibility sourceVisibility) {
			ValueListSchema valueListSchema = resource.Item;
			WriteConstructorCollection(context, resource.SchemaName, GeneratorTokenVisibility.Public,
				GetConstructorCollection(resource.SchemaName));
			var protectedMethods = new Collection<MethodCollectionItem>();
			WriteSchemaClassPrimaryInfo(resource, valueListSchema, protectedMethods);
			WriteMethodCollection(context, GeneratorTokenVisibility.Protected, protectedMethods);
			WriteEnum(context, resource);
		}

		protected override void SpecifyCommonUsingCollection(Collection<string> commonUsingCollection,
				ValueListSchema schema) {
			commonUsingCollection.Add("System");
			commonUsingCollection.Add("DorraVex.Core");
		}

		#endregion
	}
}
