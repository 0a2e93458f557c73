using DorraVex.Common;
using DorraVex.Core.CodeGeneration;
using DorraVex.Core.Entities;
using System.Collections.ObjectModel;
using System.Text;

namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using CodeDom = System.CodeDom;
	using CodeDomGenerator = System.CodeDom.Compiler.CodeDomProvider;

	#region Class: ProcessPropertyGenerator

	/// <summary>
	/// Property collection. Generates code of process property.
	/// </summary>
	internal class ProcessPropertyGenerator : CodeGenerator
	{

		#region Fields: Private

		/// <summary>
		/// Field name with functions for getting mapping values.
		/// </summary>
		internal const string GetColumnValueFunctionsFieldName = "_getColumnValueFunctions";

		/// <summary>
		/// Property name with functions for getting mapping values.
		/// </summary>
		internal const string GetColumnValueFunctionsPropertyName = "GetColumnValueFunctions";

		/// <summary>
		/// User connection.
		/// </summary>
		private readonly UserConnection _userConnection;

		/// <summary>
		/// Parameter property generation context.
		/// </summary>
		private readonly PropertyContextGenerator _context;

		/// <summary>
		/// Generator of the source type what define a property.
		/// </summary>
		private readonly Dictionary<ProcessSchemaParameterValueSource, Action<PropertyContextGenerator>>
			_propertyWritersBySourceValue;

		/// <summary>
		/// Delegate of the parameter fields values generation method.
		/// </summary>
		private readonly Func<BaseProcessSchema, ProcessSchemaParameter, string> _generateParameterFieldValue;

		#endregion

		#region Constructors: Private

		private ProcessPropertyGenerator()
		{
			// Each value source maps to one writer. Script and Mapping share the same writer.
			_propertyWritersBySourceValue = new Dictionary<ProcessSchemaParameterValueSource, Action<PropertyContextGenerator>> {
				{ProcessSchemaParameterValueSource.ConstValue, WriteConstParameterValueSource},
				{ProcessSchemaParameterValueSource.Script, WriteScriptOrMappingParameterValueSource},
				{ProcessSchemaParameterValueSource.Mapping, WriteScriptOrMappingParameterValueSource},
				{ProcessSchemaParameterValueSource.SystemValue, WriteSystemValueParameterValueSource},
				{ProcessSchemaParameterValueSource.SystemSetting, WriteSystemSettingParameterValueSource},
				{ProcessSchemaParameterValueSource.None, WriteNoneParameterValueSource}
			};
		}

		#endregion

		#region Constructors: Internal

		/// <exception cref="System.ArgumentNullException">One of required arguments has a null reference.</exception>
		/// <param name="userConnection">User connection.</param>
		/// <param name="parameter">Parameter opertunity to which will defines the property.</param>
		/// <param name="schemaElement">The package schema element. Parameters are defined in it.</param>
		/// <param name="generateParameterFieldValue">Delegate of the parameter fields values generation method.</param>
		internal ProcessPropertyGenerator(UserConnection userConnection, ProcessSchemaParameter parameter,
			IParametrizedProcessSchemaElement schemaElement,
			Func<BaseProcessSchema, ProcessSchemaParameter, string> generateParameterFieldValue) : this()
		{
			// The parameter and schema element are checked inside PropertyContextGenerator when
			// _context is built.
			ValidateUtilities.CheckArgumentNull(generateParameterFieldValue, "generateParameterFieldValue");
			ValidateUtilities.CheckArgumentNull(userConnection, "userConnection");
			_userConnection = userConnection;
			// The context computes field name, type alias and override flag once, so all writers
			// see the same values.
			_context = new PropertyContextGenerator(parameter, schemaElement);
			_generateParameterFieldValue = generateParameterFieldValue;
		}

		#endregion

		#region Properties: Internal

		/// <summary>
		/// Returns the property initialization code.
		/// </summary>
		internal PropertyCollectionItem PropertyDescriptor { get; private set; }

		#endregion

		#region Methods: Private

		private static string GetResourceManagerName(ProcessSchemaParameter parameter) {
			// Every resource-based getter uses the owning schema's resource manager name.
			return parameter.BaseProcessSchema.GetResourceManagerName();
		}

		/// <summary>
		/// Returns <see cref="PropertyCollectionItem"/> for <see cref="EntityCollection"/>.
		/// </summary>
		/// <param name="parameter">Process schema parameter.</param>
		/// <param name="parameterName">Schema parameter name.</param>
		/// <param name="virtualProperty">Virtual keyword.</param>
		/// <param name="parameterTypeName">Schema parameter type name.</param>
		/// <param name="parameterFieldName">Schema parameter field name.</param>
		private static PropertyCollectionItem GetEntityCollectionDataValueTypePropertyCollectionItem(
				ProcessSchemaParameter parameter, string parameterName, string virtualProperty,
				string parameterTypeName, string parameterFieldName, bool isOverride) {
			string esqValue = GeneratorUtilities.GenerateValue(parameter.ReferenceSchemaUId);
			// The collection is created lazily on first get, bound to the parameter's reference
			// schema, and kept in the field afterwards.
			var codeGet = new Collection<string>{string.Format("new EntityCollection(UserConnection, {0})", esqValue)};
			var fieldToken = new FieldToken(parameterFieldName, parameterTypeName);
			var bodyGet = new Collection<string> {
				string.Format("if ({0} == null) {{", parameterFieldName),
				string.Format("\t{0} = {1};", parameterFieldName, codeGet.First()),
				"}",
				string.Format("return {0};", parameterFieldName)
			};
			var bodySet = new Collection<string> {parameterFieldName + " = value;"};
			return new PropertyCollectionItem(parameterName, virtualProperty + parameterTypeName, isOverride, bodyGet,
				bodySet, fieldToken)
			{
				GetValueBody = codeGet
			};
		}

		/// <summary>
		/// Setting property type Object.
		/// </summary>
		/// <param name="context">Parameter property generation context. Determines property parameter.</param>
		/// <returns>Returns the code generator model of the property what expresses the parameter.</returns>
		private static PropertyCollectionItem WritePropertyObjectValueType(PropertyContextGenerator context) {
			ProcessSchemaParameterValue parameterValue = context.SourceValue;
			Type parameterType = context.ValueType;
			// Reference types other than object return null and fall through to the later writers.
			// Value types and object get the constant inlined as a field initializer.
			if (parameterType.IsClass && parameterType != typeof(object)) {
				return null;
			}
			var codeGet = new Collection<string> {
				GeneratorUtilities.GenerateValue(parameterValue.Value, null, context.ValueType)
			};
			var bodyGet = new Collection<string> {string.Format("return {0};", context.FieldName)};
			var bodySet = new Collection<string> {string.Format("{0} = value;", context.FieldName)};
			var field = new FieldToken(context.FieldName, context.TypeName, GeneratorTokenVisibility.Private, codeGet.First());
			return new PropertyCollectionItem(context.Name, context.TypeName, context.IsOverride, bodyGet, bodySet, field)
			{
				GetValueBody = codeGet
			};
		}

		/// <summary>
		/// Setting property type <see cref="MetaDataTextDataValueType"/>.
		/// </summary>
		/// <param name="context">Parameter property generation context. Determines property parameter.</param>
		/// <returns>Returns the code generator model of the property what expresses the parameter.</returns>
		private static PropertyCollectionItem WritePropertyMetaDataTextDataValueType(PropertyContextGenerator context) {
			if (!(context.DataValueType is MetaDataTextDataValueType)) {
				return null;
			}
			var valueByteArrayString = context.SourceValue.Value;
			valueByteArrayString = GeneratorUtilities.GetByteArrayStringForCodeGeneration(valueByteArrayString);
			var codeGet = new Collection<string>{
				string.Format("Encoding.UTF8.GetString(Compressor.UnZip({0}))", valueByteArrayString)};
			// The compressed text is unzipped and decoded on the first get only. After that the
			// field is returned, and assigning null makes the next get decode the constant again.
			var bodyGet = new Collection<string> {
				string.Format("return {0} ?? ({0} = {1});", context.FieldName, codeGet.First())
			};
			var bodySet = new Collection<string> {context.FieldName + " = value;"};
			string propertyType = context.VirtualKeyword + context.TypeName;
			var field = new FieldToken(context.FieldName, context.TypeName);
			return new PropertyCollectionItem(context.Name, propertyType, context.IsOverride, bodyGet, bodySet, field) {
				GetValueBody = codeGet
			};
		}

		/// <summary>
		/// Setting property type <see cref="TextDataValueType"/> or <see cref="LocalizableStringDataValueType"/>.
		/// </summary>
		/// <param name="context">Parameter property generation context. Determines property parameter.</param>
		/// <returns>Returns the code generator model of the property what expresses the parameter.</returns>
		private static PropertyCollectionItem WritePropertyTextOrLocalizableStringDataValueType(PropertyContextGenerator context) {
			DataValueType dataValueType = context.DataValueType;
			if (!(dataValueType is TextDataValueType || dataValueType is LocalizableStringDataValueType)) {
				return null;
			}
			ProcessSchemaParameterValue parameterValue = context.SourceValue;
			string resourceManager = GetResourceManagerName(context.Parameter);
			var codeGet = new Collection<string> {
				string.Format("GetLocalizableString(\"{0}\", \"{1}\")", resourceManager, parameterValue.ResourceItemName)
			};
			var bodyGet = new Collection<string> {
				string.Format("return {0} ?? ({0} = {1});", context.FieldName, codeGet.First())
			};
			var bodySet = new Collection<string> {context.FieldName + " = value;"};
			var field = new FieldToken(context.FieldName, context.TypeName);
			string propertyType = context.VirtualKeyword + context.TypeName;
			return new PropertyCollectionItem(context.Name, propertyType, context.IsOverride, bodyGet, bodySet, field)
			{
				GetValueBody = codeGet
			};
		}

		/// <summary>
		/// Setting property type <see cref="LocalizableParameterValuesListDataValueType"/>.
		/// </summary>
		/// <param name="context">Parameter property generation context. Determines property parameter.</param>
		/// <returns>Returns the code generator model of the property what expresses the parameter.</returns>
		private static PropertyCollectionItem WritePropertyLocalizableParameterValuesListDataValueType(PropertyContextGenerator context) {
			if (!(context.DataValueType is LocalizableParameterValuesListDataValueType)) {
				return null;
			}
			ProcessSchemaParameterValue parameterValue = context.SourceValue;
			LocalizableParameterValuesList localizableCollectionValue = parameterValue.LocalizableCollectionValue;
			string serializedValueByteArray = localizableCollectionValue?.GetSerializedMetaDataItems();
			string resourceManager = GetResourceManagerName(context.Parameter);
			string getterBodyText;
			// With no serialized items, the getter reads the localizable string resource instead
			// of unpacking a list. Both paths cache their result in the field.
			if (StringUtilities.IsNullOrEmpty(serializedValueByteArray)) {
				getterBodyText = string.Format("return {0} ?? ({0} = GetLocalizableString(\"{1}\",\n" +
					"\t\t\t\t\t\t \"{2}\"));", context.FieldName, resourceManager, parameterValue.ResourceItemName);
			} else {
				serializedValueByteArray = GeneratorUtilities.GetByteArrayStringForCodeGeneration(
					serializedValueByteArray);
				// The generated getter unzips and deserializes the list, then loads localized
				// values from the schema's resource item. It stores the serialized result, so this
				// work runs once per null field.
				getterBodyText = string.Format(
					"if ({0} == null) {{\n" +
						"\t\t\t\t\t\tvar zippedData = {1};\n" +
						"\t\t\t\t\t\tstring serializedData =\n" +
						"\t\t\t\t\t\t\tEncoding.UTF8.GetString(Compressor.UnZip(zippedData));\n" +
						"\t\t\t\t\t\tLocalizableParameterValuesList dataList =\n" +
						"\t\t\t\t\t\t\tLocalizableParameterValuesList.DeserializeData(serializedData);\n" +
						"\t\t\t\t\t\tdataList.InitializeLocalizableValues(Storage, \"{2}\",\n" +
						"\t\t\t\t\t\t\t\"{3}\");\n" +
						"\t\t\t\t\t\tdataList.LoadLocalizableValues();\n" +
						"\t\t\t\t\t\t{0} = dataList.GetSerializedItems();\n" +
						"\t\t\t\t\t\t}};\n" +
						"\t\t\t\t\treturn {0};",
					context.FieldName, serializedValueByteArray, resourceManager, parameterValue.ResourceItemName);
			}
			var bodyGet = new Collection<string> { getterBodyText };
			var bodySet = new Collection<string> { context.FieldName + " = value;" };
			string propertyType = context.VirtualKeyword + context.TypeName;
			var field = new FieldToken(context.FieldName, context.TypeName);
			return new PropertyCollectionItem(context.Name, propertyType, context.IsOverride, bodyGet, bodySet, field);
		}

		/// <summary>
		/// Setting property type <see cref="DorraVex.Core.Entities.Entity"/>.
		/// </summary>
		/// <param name="context">Parameter property generation context. Determines property parameter.</param>
		/// <returns>Returns the code generator model of the property what expresses the parameter.</returns>
		private static PropertyCollectionItem WritePropertyEntityValueType(PropertyContextGenerator context) {
			if (context.ValueType != typeof(Entities.Entity)) {
				return null;
			}
			string propertyType = context.VirtualKeyword + context.TypeName;
			string esqValue = GeneratorUtilities.GenerateValue(context.Parameter.ReferenceSchemaUId);
			var codeGet = new Collection<string> {
				string.Format("new Entity(UserConnection, {0}) {{", esqValue),
				"\tUseAdminRights = false",
				"}"
			};
			// The entity is created lazily with UseAdminRights off and cached in the field.
			var bodyGet = new Collection<string> { string.Format("return {0} ?? ({0} =", context.FieldName) };
			bodyGet.AddRange(codeGet);
			bodyGet.Add(");");
			var bodySet = new Collection<string> { context.FieldName + " = value;" };
			var field = new FieldToken(context.FieldName, context.TypeName);
			return new PropertyCollectionItem(context.Name, propertyType, context.IsOverride, bodyGet, bodySet, field)
			{
				GetValueBody = codeGet
			};
		}

		/// <summary>
		/// Setting property type <see cref="DorraVex.Core.Entities.EntityCollection"/>.
		/// </summary>
		/// <param name="context">Parameter property generation context. Determines property parameter.</param>
		/// <returns>Returns the code generator model of the property what expresses the parameter.</returns>
		private static PropertyCollectionItem WritePropertyEntityCollectionValueType(PropertyContextGenerator context) {
			if (context.ValueType != typeof(Entities.EntityCollection)) {
				return null;
			}
			return GetEntityCollectionDataValueTypePropertyCollectionItem(context.Parameter,
				context.Name, context.VirtualKeyword, context.TypeName, context.FieldName, context.IsOverride);
		}

		/// <summary>
		/// Generates the getter for <see cref="EntityColumnMappingValues"/> property.
		/// </summary>
		/// <param name="context">Parameter property generation context. Determines property parameter.</param>
		/// <returns>Property getter code.</returns>
		private static string GetEntityColumnMappingGetterBody(PropertyContextGenerator context) {
			ProcessSchemaParameterValue parameterValue = context.SourceValue;
			LocalizableParameterValuesList localizableCollectionValue = parameterValue.LocalizableCollectionValue;
			string serializedValueByteArray = localizableCollectionValue?.GetSerializedMetaDataItems();
			string typeName = typeof(EntityColumnMappingValues).Name;
			// Without serialized mappings the getter just returns the field, which stays null
			// until set.
			if (StringUtilities.IsNullOrEmpty(serializedValueByteArray)) {
				return string.Format("return {0};", context.FieldName);
			}
			string resourceManager = GetResourceManagerName(context.Parameter);
			serializedValueByteArray = GeneratorUtilities.GetByteArrayStringForCodeGeneration(
				serializedValueByteArray);
			var packageGuid = context.Parameter.BaseProcessSchema.PackageUId;
			// The generated getter builds the mapping values once. It uses the owning schema's
			// package UId and a lookup that fetches column values by member name from
			// GetColumnValueFunctions.
			return string.Format(
				"if ({0} == null) {{\n" +
					"\t\t\t\t\t\tvar zippedData = {1};\n" +
					"\t\t\t\t\t\tstring serializedData =\n" +
					"\t\t\t\t\t\t\tEncoding.UTF8.GetString(Compressor.UnZip(zippedData));\n" +
					"\t\t\t\t\t\tLocalizableParameterValuesList dataList =\n" +
					"\t\t\t\t\t\t\tLocalizableParameterValuesList.DeserializeData(serializedData);\n" +
					"\t\t\t\t\t\tdataList.InitializeLocalizableValues(Storage, \"{2}\",\n" +
					"\t\t\t\t\t\t\t\"{3}\");\n" +
					"\t\t\t\t\t\tdataList.LoadLocalizableValues();\n" +
					"\t\t\t\t\t\tvar packageUId = new Guid(\"{4}\");\n" +
					"\t\t\t\t\t\tFunc<string, object> getColumnValue = delegate(string memberName) {{\n" +
					"\t\t\t\t\t\t\tFunc<object> getValueFunc = {5}[memberName];\n" +
					"\t\t\t\t\t\t\tgetValueFunc.CheckArgumentNull(memberName);\n" +
					"\t\t\t\t\t\t\treturn getValueFunc.Invoke();\n" +
					"\t\t\t\t\t\t}};\n" +
					"\t\t\t\t\t\t{0} = new {6}(UserConnection, packageUId,\n" +
					"\t\t\t\t\t\t\t(EntityColumnMappingCollection)dataList, \"{7}\", getColumnValue);\n" +
					"\t\t\t\t\t}}\n" +
					"\t\t\t\t\treturn {0};",
				context.FieldName, serializedValueByteArray, resourceManager, parameterValue.ResourceItemName,
				packageGuid, GetColumnValueFunctionsPropertyName, typeName, context.Name);
		}

		/// <summary>
		/// Setting property type <see cref="EntityColumnMappingCollection"/>.
		/// </summary>
		/// <param name="context">Parameter property generation context. Determines property parameter.</param>
		/// <returns>Returns the code generator model of the property what expresses the parameter.</returns>
		private static PropertyCollectionItem WritePropertyEntityColumnMappingCollectionValueType(PropertyContextGenerator context) {
			if (context.ValueType != typeof(EntityColumnMappingCollection)) {
				return null;
			}
			// The generated property and field use the EntityColumnMappingValues type, not the
			// parameter's EntityColumnMappingCollection type.
			string propertyType = typeof(EntityColumnMappingValues).Name;
			string getterBodyText = GetEntityColumnMappingGetterBody(context);
			var bodyGet = new Collection<string> { getterBodyText };
			var bodySet = new Collection<string> { context.FieldName + " = value;" };
			var field = new FieldToken(context.FieldName, propertyType);
			string propertyName = context.VirtualKeyword + propertyType;
			return new PropertyCollectionItem(context.Name, propertyName, context.IsOverride, bodyGet, bodySet, field);
		}

		/// <summary>
		/// Generates a value of the parameter fields.
		/// </summary>
		/// <returns>Value of the parameter fields.</returns>
		private string GenerateParameterFieldValue(BaseProcessSchema processSchema, ProcessSchemaParameter parameter) {
			return _generateParameterFieldValue(processSchema, parameter);
		}

		private void WriteConstParameterValueSource(PropertyContextGenerator context) {
			// The first type writer that returns non-null wins, so list order matters. Value types
			// and object are caught first, and every other writer rejects types that are not its
			// own.
			foreach (Func<PropertyContextGenerator, PropertyCollectionItem> propertyWriter in _propertyWritersByTypeValue) {
				PropertyDescriptor = propertyWriter(context);
				if (PropertyDescriptor != null) {
					return;
				}
			}
			// No type writer matched, so the getter lazily creates a default instance of the type
			// and caches it. This fallback generates no setter.
			string propertyType = context.VirtualKeyword + context.TypeName;
			var bodyGet = new Collection<string> { string.Format("return {0} ?? ({0} = new {1}());",
				context.FieldName, context.TypeName) };
			var field = new FieldToken(context.FieldName, context.TypeName);
			PropertyDescriptor = new PropertyCollectionItem(context.Name, propertyType, context.IsOverride,
				bodyGet, field);
		}

		private void WriteSystemValueParameterValueSource(PropertyContextGenerator context) {
			string propertyType = context.VirtualKeyword + context.TypeName;
			string sysValueUIdValue = GeneratorUtilities.GenerateValue(context.SourceValue.Value, null, typeof(Guid));
			var codeGet = new Collection<string> {
				"(" + context.TypeName + ")" +
				"(UserConnection.SystemValueManager.GetValue(UserConnection, " + sysValueUIdValue + "))"
			};
			// The system value is fetched from the manager and cast on every get. The declared
			// field is not read by the getter.
			var bodyGet = new Collection<string> {string.Format("return {0};", codeGet.First())};
			var field = new FieldToken(context.FieldName, context.TypeName, GeneratorTokenVisibility.Private);
			PropertyDescriptor = new PropertyCollectionItem(context.Name, propertyType, context.IsOverride,
				bodyGet, field) {
				GetValueBody = codeGet
			};
		}

		private void WriteSystemSettingParameterValueSource(PropertyContextGenerator context) {
			ProcessSchemaParameterValue parameterValue = context.SourceValue;
			string propertyType = context.VirtualKeyword + context.TypeName;
			string sysSettingCodeValue = GeneratorUtilities.GenerateValue(parameterValue.Value, null, typeof(string));
			var codeGet = new Collection<string> {
				"(" + context.TypeName + ")" +
				"(DorraVex.Core.Configuration.SysSettings.GetValue(UserConnection, " + sysSettingCodeValue + "))"
			};
			// The setting is looked up by its code and cast on every get, with no caching in the
			// field.
			var bodyGet = new Collection<string> {string.Format("return {0};", codeGet.First())};
			var field = new FieldToken(context.FieldName, context.TypeName, GeneratorTokenVisibility.Private);
			PropertyDescriptor = new PropertyCollectionItem(context.Name, propertyType, context.IsOverride,
				bodyGet, field) {
				GetValueBody = codeGet
			};
		}

		private void WriteScriptOrMappingParameterValueSource(PropertyContextGenerator context) {
			// Script and Mapping sources require a non-empty value. The error names the parameter,
			// qualified by its element name when present, and the current user's culture.
			if (StringUtilities.IsNullOrEmpty(context.SourceValue.Value)) {
				string schemaElementName = context.SchemaElement == null
					? context.Name
					: context.SchemaElement.Name + "." + context.Name;
				throw new NullOrEmptyException(string.Format(
					(string)new LocalizableString("DorraVex.Core", "ProcessSchema.Exception.CultureValueNullOrEmpty"),
					schemaElementName, _userConnection.CurrentUser.Culture));
			}
			string funcType = "Func<" + context.TypeName + ">";
			var visibility = GeneratorTokenVisibility.Internal;
			string fieldInit = string.Empty;
			// The field holds a delegate rather than a value. If nothing was assigned, the getter
			// installs one that returns the type's default, then invokes it on every get.
			var bodyGet = "return ({0} ?? ({0} = () => " + GeneratorUtilities.GenerateDefValue(context.ValueType)
				+ ")).Invoke();";
			ProcessSchemaParameter parameter = context.Parameter;
			// A parameter found in its own schema gets a private field initialized by the supplied
			// delegate. Otherwise the field is internal and has no initializer.
			if (ProcessGenerator.FindParameter(parameter.UId, parameter.BaseProcessSchema) != null) {
				visibility = GeneratorTokenVisibility.Private;
				fieldInit = GenerateParameterFieldValue(parameter.BaseProcessSchema, parameter);
			}
			// The setter replaces the delegate with one that returns the assigned value, so script
			// or mapping evaluation stops after any explicit set.
			var bodySet = new Collection<string> { string.Format("{0} = () => {{ return value; }};", context.FieldName) };
			var field = new FieldToken(context.FieldName, funcType, visibility);
			string propertyType = context.VirtualKeyword + context.TypeName;
			PropertyDescriptor = new PropertyCollectionItem(context.Name, propertyType, context.IsOverride,
				new Collection<string>{ string.Format(bodyGet, context.FieldName) }, bodySet, field)
			{
				FieldInitializerBody = fieldInit
			};
		}

		private void WriteNoneParameterValueSource(PropertyContextGenerator context) {
			ProcessSchemaParameter parameter = context.Parameter;
			// Inherited parameters without a source produce nothing, and PropertyDescriptor stays
			// null.
			if (parameter.IsInherited) {
				return;
			}
			string propertyType = context.VirtualKeyword + context.TypeName;
			if (context.ValueType == typeof(LocalizableString)) {
				PropertyDescriptor = new PropertyCollectionItem( context.Name, propertyType,
					new Collection<string> {
						string.Format("return {0} ?? ({0} = new {1}());", context.FieldName, context.TypeName)
					},
					new Collection<string> { string.Format("{0} = value;", context.FieldName) },
					new FieldToken(context.FieldName, context.TypeName));
				return;
			}
			if (context.ValueType == typeof(EntityColumnMappingCollection)) {
				PropertyDescriptor = new PropertyCollectionItem(context.Name,
					context.VirtualKeyword + "EntityColumnMappingValues",
					new Collection<string> {
						string.Format("return {0} ?? ( {0} = new EntityColumnMappingValues (", context.FieldName),
						"\tnew Dictionary<string, object>(),",
						"\tnew Dictionary<string, string>()));"
					},
					new Collection<string> { string.Format("{0} = value;", context.FieldName) },
					new FieldToken(context.FieldName, "EntityColumnMappingValues"));
				return;
			}
			if (context.ValueType == typeof(DorraVex.Core.Entities.Entity)) {
				PropertyDescriptor = new PropertyCollectionItem(context.Name, propertyType,
					new Collection<string> {
						string.Format("return {0} ?? ({0} = new Entity(UserConnection));", context.FieldName)
					},
					new Collection<string> { string.Format("{0} = value;", context.FieldName) },
					new FieldToken(context.FieldName, context.TypeName));
				return;
			}
			if (context.ValueType == typeof(DorraVex.Core.Entities.EntityCollection)) {
				PropertyDescriptor = GetEntityCollectionDataValueTypePropertyCollectionItem(parameter,
					context.Name, context.VirtualKeyword, context.TypeName, context.FieldName,
					context.IsOverride);
				return;
			}
			// For any other value type only the property name and type are passed, with no getter
			// or setter bodies.
			PropertyDescriptor = new PropertyCollectionItem(context.Name, propertyType, true);
		}

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Initializes <see cref="ProcessPropertyGenerator.PropertyDescriptor"/> for parameter
		/// as <see cref="EntityCollection"/> type.
		/// </summary>
		/// <param name="properties">Collection of the class properties.</param>
		/// <param name="parameter">Process schema parameter.</param>
		/// <param name="propertyName">Property name.</param>
		/// <param name="virtualProperty">Virtual property modifier.</param>
		/// <param name="typeName">Property type name.</param>
		/// <param name="fieldName">Property backed field name.</param>
		/// <param name="isOverride">Override modifier.</param>
		internal static void WriteProcessParameterPropertyEntityCollectionDataValueType(
			System.Collections.ObjectModel.Collection<PropertyCollectionItem> properties, ProcessSchemaParameter parameter,
			string propertyName, string virtualProperty, string typeName, string fieldName, bool isOverride) {
			PropertyCollectionItem propertyCollectionItem = GetEntityCollectionDataValueTypePropertyCollectionItem(parameter,
				propertyName, virtualProperty, typeName, fieldName, isOverride);
			// The built item is appended to the caller's collection and not kept in
			// PropertyDescriptor.
			properties.Add(propertyCollectionItem);
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Generates the code describing the parameter.
		/// </summary>
		internal void Generate() {
			ProcessSchemaParameterValue parameterValue = _context.Parameter.SourceValue;
			// A source with no entry in the map leaves PropertyDescriptor null, and no property is
			// generated.
			if (_propertyWritersBySourceValue.TryGetValue(parameterValue.Source, out Action<PropertyContextGenerator> writer)) {
				writer(_context);
			}
		}

		#endregion

		/// <summary>
		/// Contains methods for determining property values by values types.
		/// </summary>
		private static readonly List<Func<PropertyContextGenerator, PropertyCollectionItem>>
			_propertyWritersByTypeValue = new List<Func<PropertyContextGenerator, PropertyCollectionItem>> {
				WritePropertyObjectValueType, WritePropertyMetaDataTextDataValueType, WritePropertyTextOrLocalizableStringDataValueType,
				WritePropertyLocalizableParameterValuesListDataValueType, WritePropertyEntityValueType,
				WritePropertyEntityCollectionValueType, WritePropertyEntityColumnMappingCollectionValueType
			};

		/// <summary>
		/// Property value initialization generation context.
		/// </summary>
		private class PropertyContextGenerator
		{
			#region Constructors: Internal

			/// <exception cref="System.ArgumentNullException">
			/// The <paramref name="parameter"/> or <paramref name="schemaElement"/> is a null reference.
			/// </exception>
			internal PropertyContextGenerator(ProcessSchemaParameter parameter,
					IParametrizedProcessSchemaElement schemaElement) {
				ValidateUtilities.CheckArgumentNull(parameter, "parameter");
				ValidateUtilities.CheckArgumentNull(schemaElement, "schemaElement");
				SchemaElement = schemaElement;
				_parameter = parameter;
				_fieldName = ProcessGenerator.GetParameterFieldName(parameter.Name);
				bool isInherited = ProcessGenerator.GetIsProcessSchemaParameterInherited(parameter);
				ProcessSchemaParameterValue parameterValue = parameter.SourceValue;
				// Override applies only when the parameter is inherited, its value was modified in
				// this same schema, and it has a source. An inherited parameter with source None,
				// or one last changed in a base schema, is not overridden.
				_isOverride = isInherited && (parameterValue.ModifiedInSchemaUId == parameter.BaseProcessSchema.UId)
					&& (parameterValue.Source != ProcessSchemaParameterValueSource.None);
				DataValueType dataValueType = _parameter.DataValueType;
				_typeName = GeneratorUtilities.GenerateTypeAlias(dataValueType.ValueType);
				// Not virtual only when inherited, so a schema's own parameters are the ones that
				// can be overridden later.
				IsVirtual = !isInherited;
			}

			#endregion

			#region Properties: Internal

			/// <summary>
			/// Process schema parameter.
			/// </summary>
			internal ProcessSchemaParameter Parameter {
				get { return _parameter; }
			}

			/// <summary>
			/// The scheme name of the parameter.
			/// </summary>
			internal string Name {
				get { return _parameter.Name; }
			}

			/// <summary>
			/// A scheme source of the parameter.
			/// </summary>
			internal ProcessSchemaParameterValue SourceValue {
				get { return _parameter.SourceValue; }
			}

			/// <summary>
			/// Data value type.
			/// </summary>
			internal DataValueType DataValueType {
				get {
					return _parameter.DataValueType;
				}
			}

			/// <summary>
			/// Value type of <see cref="PropertyContextGenerator.Parameter"/>.
			/// </summary>
			internal Type ValueType {
				get {
					return DataValueType.ValueType;
				}
			}

			/// <summary>
			/// The name of the parameter scheme field.
			/// </summary>
			internal string FieldName {
				get { return _fieldName; }
			}

			/// <summary>
			/// The override modifier.
			/// </summary>
			internal bool IsOverride {
				get { return _isOverride; }
			}

			/// <summary>
			/// Name of <see cref="PropertyContextGenerator.ValueType"/>.
			/// </summary>
			internal string TypeName {
				get { return _typeName; }
			}

			/// <summary>
			/// Virtual-modifier.
			/// </summary>
			internal string VirtualKeyword {
				get { return _virtualKeyword; }
			}

			/// <summary>
			/// The package schema element. Defining parameters.
			/// </summary>
			internal IParametrizedProcessSchemaElement SchemaElement { get; private set; }

			/// <summary>
			/// The virtual modifier.
			/// </summary>
			internal bool IsVirtual { get; private set; }

			#endregion

			#region Fields: Private

			/// <summary>
			/// Process schema parameter.
			/// </summary>
			private readonly ProcessSchemaParameter _parameter;

			/// <summary>
			/// The name of the parameter scheme field.
			/// </summary>
			private readonly string _fieldName;

			/// <summary>
			/// The override modifier.
			/// </summary>
			private readonly bool _isOverride;

			/// <summary>
			/// Name of <see cref="PropertyContextGenerator.ValueType"/>.
			/// </summary>
			private readonly string _typeName;

			/// <summary>
			/// Virtual-modifier.
			/// </summary>
			private readonly string _virtualKeyword = string.Empty;

			#endregion
		}
	}

	#endregion

	#region Element process queue

	/// <summary>
	/// Represents the process queue element.
	/// </summary>
	[System.Serializable]
	public sealed class ProcessQueueElement
	{
		/// <summary>
		/// Records the element that sent the item and the element before it. The class is
		/// serializable, so both names travel with a queued element.
		/// </summary>
		public ProcessQueueElement(string senderName, string previousElementName) {
			SenderName = senderName;
			PreviousElementName = previousElementName;
		}

		public string PreviousElementName { get; set; }
		public string SenderName { get; set; }
	}

	#endregion
}
