/*
 * Generates C# source for a class named after an entity schema and stores it as a schema source
 * entity. GenerateSources writes into a UTF-8 memory stream through WriteSchemaSourceInContext,
 * which emits the region, documentation, attributes, class header and body in that order. The body
 * holds two constructors and a property block. Collection properties always come from a database
 * query of the columns that reference this schema. Column properties are added only when
 * GlobalAppSettings.FeatureODataEntitiesCompilationInSeparatedDll is on; that flag also picks the
 * base class, the using list and the constructor code.
 */
namespace DorraVex.Core.Entities
{
	#region Using: System

	using System;
	using System.Collections.Generic;
	using System.CodeDom.Compiler;
	using System.Collections.ObjectModel;
	using System.IO;
	using System.Linq;
	using System.Text;
	using System.Data;

	#endregion

	#region Using: DorraVex

	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.IO;
	using DorraVex.Core.DB;
	using DorraVex.Core.Constants;

	#endregion

	#region Using: DorraVex.Core

	using global::DorraVex.Core.Configuration;
	using global::DorraVex.Core.Entities;
	using global::DorraVex.Core.CodeGeneration;
	using static global::DorraVex.Core.CodeGeneration.CodeGenerator;
	#endregion

	internal class EntityBackReferencePropertiesGenerator : SchemaCodeGenerator<EntitySchema>, IEntityBackReferencePropertiesGenerator
	{

		#region Constructors: Public

		public EntityBackReferencePropertiesGenerator(UserConnection userConnection)
			: base(userConnection, ODataConstants.ODataNamespaceName) {
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Each row of the back-reference query becomes one collection property named after the
		/// referencing schema, then "CollectionBy", then the referencing column. For example,
		/// schema Activity referencing this schema through column Owner yields
		/// ActivityCollectionByOwner of type IEnumerable&lt;Activity&gt;. A schema with no incoming
		/// references gives an empty collection.
		/// </summary>
		private Collection<PropertyCollectionItem> GetPropertyCollection(Guid resourceSchemaId) {
			var propertyCollection = new Collection<PropertyCollectionItem>();
			GetSchemaReferenceColumnsSelect(resourceSchemaId).ExecuteReader(dataReader => {
				string columnName = dataReader.GetColumnValue<string> ("ColumnName");
				string name = dataReader.GetColumnValue<string> ("Name");
				string propertyName = name + "CollectionBy" + columnName;
				string propertyType = "IEnumerable<" + name + ">";
				var property = new PropertyCollectionItem(propertyName, propertyType, true);
				propertyCollection.Add(property);
			});
			return propertyCollection;
		}

		/// <summary>
		/// Selects distinct pairs of referencing schema name and column name for every reference
		/// column whose ReferenceSchemaId equals schemaId. The join to SysSchema supplies the name
		/// of the schema that owns the column, and Distinct keeps a repeated pair from producing
		/// duplicate properties.
		/// </summary>
		private Select GetSchemaReferenceColumnsSelect (Guid schemaId)
		{
			// References through CreatedBy or ModifiedBy are filtered out, so no collection
			// property is generated for them.
			QueryColumnExpressionCollection DefaultColumnNames = Column.Parameters("CreatedBy", "ModifiedBy");
			return (new Select(UserConnection)
				.Distinct()
					.Column("SysSchema", "Name")
					.Column("SysEntitySchemaReference", "ColumnName")
				.From("SysEntitySchemaReference")
				.InnerJoin("SysSchema").On("SysSchema", "Id").IsEqual("SysEntitySchemaReference", "SysSchemaId")
				.Where("SysEntitySchemaReference", "ReferenceSchemaId")
					.IsEqual(Column.Parameter(schemaId))
				.And("SysEntitySchemaReference", "ColumnName")
					.Not().In(DefaultColumnNames)
				as Select);
		}

		/// <summary>
		/// The self-reference check runs before the empty check, so a column pointing at its own
		/// schema resolves without a manager lookup. An empty reference UId returns null, which the
		/// caller treats as a missing reference.
		/// </summary>
		private EntitySchema GetReferenceSchemaForColumn(EntitySchemaColumn column) {
			EntitySchema currentSchema = column.ParentSchema;
			if (column.ReferenceSchemaUId == currentSchema.UId) {
				return currentSchema;
			}
			if (column.ReferenceSchemaUId.IsEmpty()) {
				return null;
			}
			EntitySchema referenceSchema = currentSchema.EntitySchemaManager.FindInstanceByUId(column.ReferenceSchemaUId);
			// If the manager has no instance for the UId, the schema is loaded from metadata
			// instead.
			if (referenceSchema == null) {
				referenceSchema = 
					currentSchema.EntitySchemaManager.GetItemFromMetaData(column.ReferenceSchemaUId, UserConnection)
					.Instance;
			}
			return referenceSchema;
		}

		/// <summary>
		/// Generates the key property for a lookup column, named column plus primary column, so
		/// Owner with primary Id gives OwnerId. The getter reads the value as Guid. The setter
		/// writes the column and then nulls the cached lookup field, so the next read of the lookup
		/// property rebuilds the entity from the new key.
		/// </summary>
		private void AddPrimaryColumnToColumnProperties(EntitySchemaColumn column, EntitySchemaColumn primaryColumn,
			Collection<PropertyCollectionItem> columnProperties) {
			var propertyName = column.Name + primaryColumn.Name;
			string propertyType = GeneratorUtilities.GenerateTypeAlias(column.DataValueType.ValueType);
			var getBody = new Collection<string> {
				"return GetTypedColumnValue<Guid>(\"" + column.Name + primaryColumn.Name + "\");"
			};
			var setBody = new Collection<string> {
				"SetColumnValue(\"" + column.Name + primaryColumn.Name + "\", value);",
				"_" + StringUtilities.ToLowerCamelCase(column.Name) + " = null;"
			};
			var excludeDocumentationSection = GetExcludeDocumentationSection();
			var property = new PropertyCollectionItem(propertyName, propertyType, getBody, setBody, excludeDocumentationSection);
			columnProperties.Add(property);
		}

		/// <summary>
		/// Generates the display property, such as OwnerName, typed by the column's display value
		/// type. The setter also copies the new value into the cached lookup entity when one has
		/// already been built, so the key, display value and object do not disagree.
		/// </summary>
		private void AddPrimaryDisplayColumnToColumnProperties(EntitySchemaColumn column, 
				EntitySchemaColumn primaryDisplayColumn, Collection<PropertyCollectionItem> columnProperties) {
			var propertyName = column.Name + primaryDisplayColumn.Name;
			string propertyType = GeneratorUtilities.GenerateTypeAlias(column.DisplayValueType);
			var getBody = new Collection<string> {
				string.Format("return GetTypedColumnValue<{0}>(\"{1}{2}\");", propertyType, column.Name, primaryDisplayColumn.Name)
			};
			var setBody = new Collection<string> {
				"SetColumnValue(\"" + column.Name + primaryDisplayColumn.Name + "\", value);",
				"if (_" + StringUtilities.ToLowerCamelCase(column.Name) + " != null) {",
				"\t_" + StringUtilities.ToLowerCamelCase(column.Name) + "." + primaryDisplayColumn.Name + " = value;",
				"}"
			};
			var excludeDocumentationSection = GetExcludeDocumentationSection();
			var property = new PropertyCollectionItem(propertyName, propertyType, getBody, setBody, excludeDocumentationSection);
			columnProperties.Add(property);
		}

		/// <summary>
		/// Generates the lookup object property with a backing field _ownerLikeName given by the
		/// lower-camel column name. The getter returns the cached field or creates an instance of
		/// the referenced schema's class around LookupColumnEntities.GetEntity(column name) and
		/// stores it. No setter is generated; the key and display setters keep the field in step.
		/// </summary>
		private void AddColumnToColumnProperties(EntitySchemaColumn column, Collection<PropertyCollectionItem> columnProperties) {
			ISchemaManagerItem<EntitySchema> entity = column.ParentSchema.EntitySchemaManager.GetItemByUId(column.ReferenceSchemaUId);
			var propertyLazyInit = new FieldToken("_" + StringUtilities.ToLowerCamelCase(column.Name), entity.Name);
			var propertyName = column.Name;
			string propertyType = entity.Name;
			var getBody = new Collection<string> {
				"return _" + StringUtilities.ToLowerCamelCase(column.Name) + " ??",
				string.Format("\t(_{0} = new {2}(LookupColumnEntities.GetEntity(\"{1}\")));",
					StringUtilities.ToLowerCamelCase(column.Name), column.Name, entity.Name)
			};
			var compilerComment = GetDocumentationSection(column.Caption, column.Description);
			var property = new PropertyCollectionItem(propertyName, propertyType, getBody, propertyLazyInit, compilerComment);
			columnProperties.Add(property);
		}

		/// <summary>
		/// Resolves the referenced schema and stores it on the column, so the column keeps this
		/// result after generation. A missing reference is skipped for virtual schemas and throws
		/// for any other schema. The referenced schema must have a primary column, while its
		/// display column is optional. Properties are added in key, display, object order.
		/// </summary>
		private void AddPropertiesFromLookupColumn(EntitySchemaColumn column, Collection<PropertyCollectionItem> columnProperties) {
			EntitySchema currentSchema = column.ParentSchema;
			column.ReferenceSchema = GetReferenceSchemaForColumn(column);
			EntitySchema referenceSchema = column.ReferenceSchema;
			if (referenceSchema == null) {
				if (currentSchema.IsVirtual) {
					return;
				}
				throw new NullOrEmptyException(new LocalizableString("DorraVex.Core", "EntitySchema.Exception.Unspecified.LookupReference"),
					column.Caption);
			}
			EntitySchemaColumn primaryColumn = referenceSchema.PrimaryColumn;
			if (primaryColumn == null) {
				throw new InvalidObjectStateException(new LocalizableString("DorraVex.Core", "EntitySchema.Exception.Unspecified.PrimaryColumn"),
					referenceSchema.Caption);
			}
			AddPrimaryColumnToColumnProperties(column, primaryColumn, columnProperties);
			EntitySchemaColumn primaryDisplayColumn = referenceSchema.PrimaryDisplayColumn;
			if (primaryDisplayColumn != null) {
				AddPrimaryDisplayColumnToColumnProperties(column, primaryDisplayColumn, columnProperties);
			}
			AddColumnToColumnProperties(column, columnProperties);
		}

		/// <summary>
		/// Throws when the value list schema cannot be found by the column's reference UId.
		/// Otherwise it emits a nullable int property whose getter reads the column as int.
		/// </summary>
		private void AddPropertiesFromValueListColumn(EntitySchemaColumn column, Collection<PropertyCollectionItem> columnProperties) {
			var schemaItem = column.ValueListSchemaManager.FindItemByUId(column.ReferenceValueListSchemaUId);
			if (schemaItem == null) {
				throw new NullOrEmptyException(new LocalizableString("DorraVex.Core",
					"EntitySchema.Exception.Unspecified.ValueListReference"), column.Caption);
			}

			string typeAlias = "int";
			var propertyName = column.Name;
			var propertyType = typeAlias + "?";
			var getBody = new Collection<string> {
				"return GetTypedColumnValue<" + typeAlias + ">(\"" + column.Name + "\");"
			};
			var setBody = new Collection<string> {
				"SetColumnValue(\"" + column.Name + "\", value);"
			};
			var compilerComment = GetDocumentationSection(column.Caption, column.Description);
			var property = new PropertyCollectionItem(propertyName, propertyType, getBody, setBody, compilerComment);
			columnProperties.Add(property);
		}

		/// <summary>
		/// Plain columns map to a property named after the column, with the type alias taken from
		/// the column's value type and a getter and setter keyed by the column name.
		/// </summary>
		private void AddPropertiesFromColumn(EntitySchemaColumn column, Collection<PropertyCollectionItem> columnProperties) {
			var propertyName = column.Name;
			var propertyType = GeneratorUtilities.GenerateTypeAlias(column.DataValueType.ValueType);
			string columnTypedValueGetExpression = string.Format("GetTypedColumnValue<{0}>(\"{1}\")", propertyType, column.Name);
			var getBody = new Collection<string> {
				string.Format("return {0};", columnTypedValueGetExpression)
			};
			var setBody = new Collection<string> {
				"SetColumnValue(\"" + column.Name + "\", value);"
			};
			var compilerComment = GetDocumentationSection(column.Caption, column.Description);
			columnProperties.Add(new PropertyCollectionItem(propertyName, propertyType, getBody, setBody,
				compilerComment));
		}

		/// <summary>
		/// Does nothing when the separated-DLL flag is off, which leaves only the back-reference
		/// collections. Columns denied code generation and binary columns are skipped. Lookup is
		/// tested before value list, so a column matching both is handled as a lookup.
		/// </summary>
		private void AddProperties(SchemaCodeGeneratorResource<EntitySchema> resource, Collection<PropertyCollectionItem> columnProperties) {
			if (!GlobalAppSettings.FeatureODataEntitiesCompilationInSeparatedDll) {
				return;
			}
			foreach (EntitySchemaColumn currentColumn in resource.Item.Columns) {
				if (currentColumn.DenyCodeGeneration || currentColumn.DataValueType.IsBinary) {
					continue;
				}
				if (currentColumn.IsLookupType) {
					AddPropertiesFromLookupColumn(currentColumn, columnProperties);
				} else if (currentColumn.IsValueListType) {
					AddPropertiesFromValueListColumn(currentColumn, columnProperties);
				} else {
					AddPropertiesFromColumn(currentColumn, columnProperties);
				}
			}
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// The two namespace sets differ: with the flag on, System and System.Drawing are added;
		/// with it off, DorraVex.Configuration is added.
		/// </summary>
		protected override void SpecifyCommonUsingCollection(Collection<string> commonUsingCollection, EntitySchema schema) {
			string[] usingNamespaces = GlobalAppSettings.FeatureODataEntitiesCompilationInSeparatedDll ? new[] {
				"System",
				"System.Collections.Generic",
				"System.Drawing",
				"DorraVex.Core",
				"DorraVex.Core.Entities.Extensions"
			} : new[] {
				"System.Collections.Generic",
				"DorraVex.Configuration",
				"DorraVex.Core",
				"DorraVex.Core.Entities.Extensions"
			};
			commonUsingCollection.AddRange(usingNamespaces);
		}

		/// <summary>
		/// Emits a constructor from UserConnection and a copy constructor from the base class. Both
		/// set SchemaName to the resource name only when the flag is on, and the copy constructor
		/// always copies lookup properties from its source. Back-reference collections are gathered
		/// before column properties, and the property block is written only when at least one
		/// property exists.
		/// </summary>
		protected override void WriteSchemaClassBody(GeneratorContext context,
				SchemaCodeGeneratorResource<EntitySchema> resource, GeneratorTokenVisibility sourceVisibility) {
			string setSchemaName = "SchemaName = \"" + resource.Name + "\";";
			var baseCodeInConstructor = GlobalAppSettings.FeatureODataEntitiesCompilationInSeparatedDll
				? new Collection<string>
				{
					setSchemaName
				}
				: new Collection<string>();
			var baseCodeInSourceConstructor = GlobalAppSettings.FeatureODataEntitiesCompilationInSeparatedDll
				? new Collection<string>
				{
					setSchemaName + "\r\n" + 
					"this.CopyEntityLookupProperties(source);"
				}
				: new Collection<string>
				{
					"this.CopyEntityLookupProperties(source);"
				};
			// With the flag on, the class derives from Entity directly. Otherwise it extends the
			// schema's own generated class, for example Namespace.Contact, and inherits its column
			// properties.
			string baseClass = GlobalAppSettings.FeatureODataEntitiesCompilationInSeparatedDll
				? "DorraVex.Core.Entities.Entity" : resource.ParentFullName;
			WriteConstructorCollection(context, resource.Name, GeneratorTokenVisibility.Public,
				new Collection<BaseMethodCollectionItem>
				{
					new BaseMethodCollectionItem("UserConnection userConnection", true, "userConnection", baseCodeInConstructor),
					new BaseMethodCollectionItem(baseClass + " source", true, "source",
						baseCodeInSourceConstructor)
				});
			Collection<PropertyCollectionItem> columnProperties = GetPropertyCollection(resource.SchemaId);
			AddProperties(resource, columnProperties);
			if (columnProperties.Count > 0) {
				WritePropertyCollection(context, GeneratorTokenVisibility.Public, columnProperties);
			}
		}

		protected override void WriteSchemaClassName(GeneratorContext context, 
				SchemaCodeGeneratorResource<EntitySchema> resource, GeneratorTokenVisibility sourceVisibility) {
			// The same expression is used for the copy constructor's parameter type in
			// WriteSchemaClassBody, so the two must stay in step.
			string baseClass = GlobalAppSettings.FeatureODataEntitiesCompilationInSeparatedDll
				? "DorraVex.Core.Entities.Entity" : resource.ParentFullName;
			WriteClassName(context, resource.Name, baseClass, false, false, null, null, sourceVisibility);
		}

		#endregion

		#region Methods: Public

		public override void WriteSchemaSourceInContext(SchemaCodeGeneratorResource<EntitySchema> resource,
				GeneratorContext context, GeneratorTokenVisibility sourceVisibility) {
			WriteClassRegion(context, resource.Name, sourceVisibility);
			WriteSchemaClassDocumentation(context, resource);
			WriteSchemaClassAttributes(context, resource.Item);
			WriteSchemaClassName(context, resource, sourceVisibility);
			WriteSchemaClassBody(context, resource, sourceVisibility);
		}

		/// <summary>
		/// Produces a collection holding a single source entity. An empty SourceName falls back to
		/// Name + ".BackReferences", the same postfix the helper applies, and the output extension
		/// is appended. The generated text is written in UTF-8 to a memory stream, which is stored
		/// in the Source column.
		/// </summary>
		public override EntityCollection GenerateSources(SchemaCodeGeneratorResource<EntitySchema> resource) {
			EntityCollection sources = CreateSourcesEntityCollection(UserConnection);
			SysSchemaSource source = CreateSysSchemaSource(resource);
			string sourceName = string.IsNullOrEmpty(resource.SourceName) ? resource.Name + ".BackReferences" : resource.SourceName;
			source.Name = sourceName + SchemaSourceConfiguration.OutputExtension;
			using (var ms = new MemoryStream()) {
				using (var sw = new StreamWriter(ms, Encoding.UTF8)) {
					new GeneratorContext(sw);
					GenerateSourceCode(resource, sw, WriteSchemaSourceInContext);
					source.SetStreamValue("Source", ms);
					ms.Flush();
				}
			}
			sources.Add(source);
			return sources;
		}

		#endregion

	}
}
