/*
 * Turns process schema metadata into C# source text for the properties of a generated process
 * class: process parameters, execution context items, a column-value function lookup for column
 * mapping collections, and flow elements such as events, timers, lanes and gateways. Most methods
 * append a PropertyCollectionItem (name, type, getter lines, optional setter lines, backing field
 * token) to a collection supplied by the caller. WriteProcessParameterFields differs: it adds
 * internal fields to the caller's collection and writes a private GetColumnValueFunctions property
 * itself through WriteProperty. The getter that WriteProcessParameterProperties emits for a
 * constant EntityColumnMappingCollection parameter reads from that GetColumnValueFunctions
 * property. Backing fields are named "_" plus the lower camel case of the element name, and most
 * generated getters create their value on first read with a `??` assignment and reuse it after
 * that.
 */
namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Globalization;
	using System.Linq;
	using System.Text;
	using DorraVex.Common;
	using DorraVex.Core.CodeGeneration;
	using DorraVex.Core.Entities;

	public partial class ProcessSchemaGeneratorNew : SchemaCodeGenerator<ProcessSchema>
	{

			#region Methods: Private

		/// <summary>
		/// Runs only for constant parameters whose data type is an entity column mapping
		/// collection. For each mapping it adds a delegate field to internalFields, which changes
		/// the caller's collection. It then emits a GetColumnValueFunctions property whose getter
		/// fills a name-to-Func&lt;object&gt; dictionary once and returns it on every later call.
		/// </summary>
		private void WriteProcessParameterFields(GeneratorContext context, Collection<CodeGenerator.FieldCollectionItem> internalFields,
			ProcessSchemaParameter parameter) {
			// Any other source or data type emits nothing, and internalFields stays unchanged.
			if (parameter.SourceValue.Source != ProcessSchemaParameterValueSource.ConstValue ||
				!(parameter.DataValueType is EntityColumnMappingCollectionDataValueType)) {
				return;
			}
			var getColumnValueFunctions = new Collection<string>();
			var getColumnValueFunctionsType = "Dictionary<string, Func<object>>";
			var getColumnValueFunctionsBody = new StringBuilder();
			// The generated getter builds the dictionary only while the field is null, so every
			// entry is added once per generated instance.
			getColumnValueFunctionsBody.AppendFormat("if ({0} == null) {{\n",
				"_getColumnValueFunctions");
			getColumnValueFunctionsBody.AppendFormat("\t\t\t\t\t\t{0} = new {1}();\n",
				"_getColumnValueFunctions", getColumnValueFunctionsType);
			// This loop runs before any mapping fields are added below, so it covers only the
			// fields that were already present. Each one is keyed by its own field name, and its
			// entry calls .Invoke() on it, so the generated code needs those fields to be
			// delegates.
			foreach (CodeGenerator.FieldCollectionItem field in internalFields) {
				getColumnValueFunctionsBody.AppendFormat("\t\t\t\t\t\t{0}.Add(\"{1}\", () => {1}.Invoke());\n",
					"_getColumnValueFunctions", field.FieldName);
			}
			// The mapping items are read from the parameter's serialized constant value.
			var entityColumnMappingCollection =
				EntityColumnMappingCollection.DeserializeValue(parameter.SourceValue);
			foreach (EntityColumnMappingItem item in entityColumnMappingCollection) {
				EntitySchemaColumn entitySchemaColumn;
				// If a column cannot be resolved, a warning is logged and the item gets no field
				// and no dictionary entry. The rest of the items are still processed.
				if (!TryFindSchemaColumn(parameter, item, out entitySchemaColumn)) {
					ProcessDesignLog.Warn($"Can't find schema column '{item.ColumnMetaPath}' " +
						$"in schema '{item.SchemaUId}'. Skipping mapping generation.");
					continue;
				}
				// The field name joins the parameter and column names, so each column of a
				// parameter gets its own field. The same name is also the dictionary key that the
				// generated getColumnValue delegate looks up.
				string columnDataValueFieldName =
					GenerateEntityColumnMappingFieldName(parameter.Name, entitySchemaColumn.Name);
				// The column's value type becomes T in the Func<T> field emitted for non-sampling
				// mappings.
				string columnValueType = GeneratorUtilities.GenerateTypeAlias(entitySchemaColumn.ValueType);
				// A sampling mapping is stored as Func<Entity, object> and is added to the
				// dictionary through a getter that returns that function. Any other mapping is a
				// typed Func<T>, which is wrapped so that it fits Func<object>.
				if (item.Value.Source == ProcessSchemaParameterValueSource.SamplingEntityMapping) {
					string samplingEntityMappingFunctionType = "Func<Entity, object>";
					internalFields.Add(new CodeGenerator.FieldCollectionItem(columnDataValueFieldName,
						samplingEntityMappingFunctionType));
					getColumnValueFunctionsBody.AppendFormat("\t\t\t\t\t\t{0}.Add(\"{1}\", () => {1});\n",
						"_getColumnValueFunctions", columnDataValueFieldName);
				} else {
					internalFields.Add(new CodeGenerator.FieldCollectionItem(columnDataValueFieldName,
						"Func<" + columnValueType + ">"));
					getColumnValueFunctionsBody.AppendFormat("\t\t\t\t\t\t{0}.Add(\"{1}\", () => {1}.Invoke());\n",
						"_getColumnValueFunctions", columnDataValueFieldName);
				}
			}
			// Closes the `if` block opened by the first AppendFormat. The whole getter body is
			// kept as one string with embedded newlines and tabs.
			getColumnValueFunctionsBody.Append("\t\t\t\t\t}\n");
			getColumnValueFunctionsBody.AppendFormat("\t\t\t\t\treturn {0};", "_getColumnValueFunctions");
			getColumnValueFunctions.Add(getColumnValueFunctionsBody.ToString());
			// The null argument means the property is written without setter lines, so the
			// dictionary can only be filled by the getter.
			WriteProperty(context, "GetColumnValueFunctions",
				GeneratorTokenVisibility.Private, getColumnValueFunctionsType, getColumnValueFunctions,
				null, new CodeGenerator.FieldToken("_getColumnValueFunctions",
					getColumnValueFunctionsType));
		}

		/// <summary>
		/// Builds the field name as "_" + lower-camel parameter name + "_" + the column name, which
		/// is left unchanged.
		/// </summary>
		private string GenerateEntityColumnMappingFieldName(string parameterName, string columnName) {
			return "_" + StringUtilities.ToLowerCamelCase(parameterName) + "_" + columnName;
		}

		/// <summary>
		/// Emits a virtual property whose getter returns the result of the execution-context method
		/// named for this parameter. Inherited parameters get no property here.
		/// </summary>
		private void WriteProcessExecutionContextItemProperty(
			Collection<CodeGenerator.PropertyCollectionItem> publicProperties, ProcessSchemaParameter parameter) {
			var name = parameter.Name;
			var isParameterInherited = ProcessGenerator.GetIsProcessSchemaParameterInherited(parameter);
			if (isParameterInherited) {
				return;
			}
			var type = GeneratorUtilities.GenerateTypeAlias(parameter.DataValueType.ValueType);
			var methodName = GetExecutionContextItemMethodName(parameter);
			publicProperties.Add(new
				CodeGenerator.PropertyCollectionItem(name, "virtual " + type, false, new Collection<string> {
					string.Format("return {0}();", methodName)
				}));
		}

		/// <summary>
		/// Emits the property for one process parameter, choosing the getter, setter and backing
		/// field from the value source: constant, mapping or script, system value, system setting,
		/// or empty. A value has one source, so at most one of the source branches below adds a
		/// property. Any other source adds nothing. schemaElement is used only to build the
		/// parameter path in the empty-value exception.
		/// </summary>
		private void WriteProcessParameterProperties(Collection<CodeGenerator.PropertyCollectionItem> publicProperties,
			ProcessSchemaParameter parameter,
			IParametrizedProcessSchemaElement schemaElement = null) {
			string name = parameter.Name;
			bool isParameterInherited = ProcessGenerator.GetIsProcessSchemaParameterInherited(parameter);
			ProcessSchemaParameterValue value = parameter.SourceValue;
			// An inherited parameter counts as overridden only when its value was last modified in
			// this schema and is not empty.
			bool isOverrided = isParameterInherited &&
				value.ModifiedInSchemaUId.Equals(parameter.ProcessSchema.UId) &&
				value.Source != ProcessSchemaParameterValueSource.Empty;
			// An inherited parameter that is not overridden keeps the base definition, so nothing
			// is emitted.
			if (!isOverrided && isParameterInherited) {
				return;
			}
			string parameterFieldName = ProcessGenerator.GetParameterFieldName(name);
			string getPropertyBodyFormat = "return {0};";
			Type parameterType = parameter.DataValueType.ValueType;
			string returnTypeAlias = GeneratorUtilities.GenerateTypeAlias(parameterType);
			// Only parameters declared in this schema are marked virtual. The overridden flag is
			// passed separately to each property item.
			string virtualDirective = !isParameterInherited ? "virtual " : string.Empty;
			if (value.Source == ProcessSchemaParameterValueSource.ConstValue) {
				// Class types other than object get getters that build the value on first read.
				// Value types and object fall to the else branch, which uses a plain field
				// initializer.
				if (parameterType.IsClass && parameterType != typeof (object)) {
					// When the process schema belongs to an owner schema, localized resources are
					// read from the owner's resource manager.
					string resourceClassName = parameter.ProcessSchema.OwnerSchema == null
						? parameter.ProcessSchema.GetResourceManagerName() :
						parameter.ProcessSchema.OwnerSchema.GetResourceManagerName();
					if (parameter.DataValueType is MetaDataTextDataValueType) {
						// Metadata text is emitted as a compressed byte array literal. The
						// generated getter unzips and UTF-8 decodes it on first read and then
						// caches the string.
						var zippedData = value.Value;
						zippedData = GeneratorUtilities.GetByteArrayStringForCodeGeneration(zippedData);
						string bodyValue = string.Format("return {0} ?? ({0} = Encoding.UTF8.GetString(Compressor.UnZip({1})));",
							parameterFieldName, zippedData);
						publicProperties.Add(new CodeGenerator.PropertyCollectionItem(name,
							virtualDirective + returnTypeAlias, isOverrided,
							new Collection<string>(new[] {
								bodyValue
							}),
							new Collection<string> { parameterFieldName + " = value;" },
							new CodeGenerator.FieldToken(parameterFieldName, returnTypeAlias)));
					} else if (parameter.DataValueType is TextDataValueType ||
						parameter.DataValueType is LocalizableStringDataValueType) {
						// Text and localizable strings are not embedded. On first read the
						// generated getter loads them from resources by resource class name and
						// item name.
						string bodyValue = string.Format("return {0} ?? ({0} = GetLocalizableString(\"{1}\",\n" +
							"\t\t\t\t\t\t \"{2}\"));",
							parameterFieldName, resourceClassName, value.ResourceItemName);
						publicProperties.Add(new CodeGenerator.PropertyCollectionItem(name,
							virtualDirective + returnTypeAlias, isOverrided,
							new Collection<string>(new[] {
								bodyValue
							}),
							new Collection<string> { parameterFieldName + " = value;" },
							new CodeGenerator.FieldToken(parameterFieldName, returnTypeAlias)));
					} else if (parameter.DataValueType is LocalizableParameterValuesListDataValueType) {
						// When the values list has serialized items, the generated getter unzips
						// and deserializes them once, binds the localizable values through
						// Storage, and caches the serialized result. Otherwise it falls back to a
						// plain localizable string lookup.
						LocalizableParameterValuesList valuesList = value.LocalizableCollectionValue;
						string zippedSerializedItems = valuesList?.GetSerializedMetaDataItems();
						string bodyValue;
						if (StringUtilities.IsNotNullOrEmpty(zippedSerializedItems)) {
							zippedSerializedItems = GeneratorUtilities.GetByteArrayStringForCodeGeneration(zippedSerializedItems);
							bodyValue = $@"if ({parameterFieldName} == null) {{
						var zippedData = {zippedSerializedItems};
						string serializedData =
							Encoding.UTF8.GetString(Compressor.UnZip(zippedData));
						LocalizableParameterValuesList dataList =
							LocalizableParameterValuesList.DeserializeData(serializedData);
						dataList.InitializeLocalizableValues(Storage, ""{resourceClassName}"",
							""{value.ResourceItemName}"");
						dataList.LoadLocalizableValues();
						{parameterFieldName} = dataList.GetSerializedItems();
						}};
					return {parameterFieldName};";
						} else {
							bodyValue = string.Format("return {0} ?? ({0} = GetLocalizableString(\"{1}\",\n" +
								"\t\t\t\t\t\t \"{2}\"));",
								parameterFieldName, resourceClassName, value.ResourceItemName);
						}
						publicProperties.Add(new CodeGenerator.PropertyCollectionItem(name,
							virtualDirective + returnTypeAlias, isOverrided,
							new Collection<string>(new[] {
								bodyValue
							}),
							new Collection<string> { parameterFieldName + " = value;" },
							new CodeGenerator.FieldToken(parameterFieldName, returnTypeAlias)));
					} else if (parameterType == typeof (Entity)) {
						// The generated getter creates an Entity of the parameter's reference
						// schema on first read, with UseAdminRights set to false.
						publicProperties.Add(new CodeGenerator.PropertyCollectionItem(name,
							virtualDirective + returnTypeAlias, isOverrided,
							new Collection<string>(new[] {
								string.Format("return {0} ?? ({0} =", parameterFieldName),
								"\tnew Entity(UserConnection) {",
								"\t\tSchema = UserConnection.EntitySchemaManager.GetInstanceByUId(",
								string.Format("\t\t\t{0}),", GeneratorUtilities.GenerateValue(parameter.ReferenceSchemaUId)),
								"\t\tUseAdminRights = false",
								"\t});"
							}),
							new Collection<string> { parameterFieldName + " = value;" },
							new CodeGenerator.FieldToken(parameterFieldName, returnTypeAlias)));
					} else if (parameterType == typeof (EntityCollection)) {
						// Entity collections are handled entirely by ProcessPropertyGenerator.
						ProcessPropertyGenerator.WriteProcessParameterPropertyEntityCollectionDataValueType(
							publicProperties, parameter, name, virtualDirective, returnTypeAlias,
							parameterFieldName, isOverrided);
					} else if (parameterType == typeof (EntityColumnMappingCollection)) {
						// The property and its backing field are typed EntityColumnMappingValues
						// rather than the parameter's own value type, because returnTypeAlias is
						// replaced here.
						LocalizableParameterValuesList valuesList = value.LocalizableCollectionValue;
						string zippedSerializedItems = valuesList?.GetSerializedMetaDataItems();
						returnTypeAlias = typeof (EntityColumnMappingValues).Name;
						string bodyValue;
						if (StringUtilities.IsNotNullOrEmpty(zippedSerializedItems)) {
							zippedSerializedItems = GeneratorUtilities.GetByteArrayStringForCodeGeneration(zippedSerializedItems);
							// The package id comes from the owner schema when there is one, which
							// matches how the resource class name was chosen above.
							ProcessSchema schema = parameter.ProcessSchema;
							var schemaPackageUId =
								schema.OwnerSchema == null ? schema.PackageUId : schema.OwnerSchema.PackageUId;
							// The generated getColumnValue delegate resolves each member name
							// through GetColumnValueFunctions and invokes the delegate it finds.
							// This is how column values reach the EntityColumnMappingValues built
							// on first read.
							bodyValue = $@"if ({parameterFieldName} == null) {{
						var zippedData = {zippedSerializedItems};
						string serializedData =
							Encoding.UTF8.GetString(Compressor.UnZip(zippedData));
						LocalizableParameterValuesList dataList =
							LocalizableParameterValuesList.DeserializeData(serializedData);
						dataList.InitializeLocalizableValues(Storage, ""{resourceClassName}"",
							""{value.ResourceItemName}"");
						dataList.LoadLocalizableValues();
						var packageUId = new Guid(""{schemaPackageUId}"");
						Func<string, object> getColumnValue = delegate(string memberName) {{
							Func<object> getValueFunc = GetColumnValueFunctions[memberName];
							getValueFunc.CheckArgumentNull(memberName);
							return getValueFunc.Invoke();
						}};
						{parameterFieldName} = new {returnTypeAlias}(UserConnection, packageUId,
							(EntityColumnMappingCollection)dataList, ""{name}"", getColumnValue);
					}}
					return {parameterFieldName};";
						} else {
							// Without serialized items, the getter returns whatever the setter
							// stored, or null if nothing was set.
							bodyValue = $"return {parameterFieldName};";
						}
						publicProperties.Add(new CodeGenerator.PropertyCollectionItem(name,
							virtualDirective + returnTypeAlias, isOverrided,
							new Collection<string>(new[] {
								bodyValue
							}),
							new Collection<string> { parameterFieldName + " = value;" },
							new CodeGenerator.FieldToken(parameterFieldName, returnTypeAlias)));
					} else {
						// Any other class type is default-constructed on first read, and this
						// branch emits no setter.
						string getPropertyBody = string.Format("return {0} ?? ({0} = new {1}());",
							parameterFieldName, returnTypeAlias);
						publicProperties.Add(new CodeGenerator.PropertyCollectionItem(name,
							virtualDirective + returnTypeAlias, isOverrided,
							new Collection<string>(new[] {
								getPropertyBody
							}),
							new CodeGenerator.FieldToken(parameterFieldName, returnTypeAlias)));
					}
				} else {
					// For value types and object, the constant is emitted as the field initializer
					// at indent level 4, and the getter simply returns the field.
					Collection<string> setPropertyBody = new Collection<string> {
						string.Format("{0} = value;", parameterFieldName)
					};
					var classProperty = new CodeGenerator.PropertyCollectionItem(name, virtualDirective + returnTypeAlias, isOverrided,
						new Collection<string>(new[] {
							string.Format(getPropertyBodyFormat, parameterFieldName)
						}), setPropertyBody,
						new CodeGenerator.FieldToken(parameterFieldName, returnTypeAlias,
							GeneratorTokenVisibility.Private,
							GeneratorUtilities.GenerateValue(value.Value, null, parameterType, 4)));
					publicProperties.Add(classProperty);
				}
			}
			// Mapping and script values need a non-empty expression. If it is empty, a
			// NullOrEmptyException is thrown naming the parameter as "Element.Parameter" (or just
			// the parameter name when there is no element), together with the current user's
			// culture.
			if (value.Source == ProcessSchemaParameterValueSource.Mapping ||
				value.Source == ProcessSchemaParameterValueSource.Script) {
				if (StringUtilities.IsNullOrEmpty(value.Value)) {
					string parameterPath = schemaElement == null
						? parameter.Name
						: schemaElement.Name + "." + parameter.Name;
					throw new NullOrEmptyException(string.Format(
						new LocalizableString("DorraVex.Core",
							"ProcessSchema.Exception.CultureValueNullOrEmpty"),
						parameterPath, UserConnection.CurrentUser.Culture));
				}
				// Here the backing field holds a Func<T> instead of the value, so each read
				// evaluates the mapping again.
				string parameterFuncType = "Func<" + returnTypeAlias + ">";
				GeneratorTokenVisibility parameterFuncVisibility = GeneratorTokenVisibility.Internal;
				string tokenName = parameterFieldName;
				string fieldInitializerBody = string.Empty;
				// This format is used only by the getter in this branch. If the field is null, the
				// getter stores a delegate that returns the type's default value and invokes it.
				getPropertyBodyFormat = "return ({0} ?? ({0} = () => " +
					GeneratorUtilities.GenerateDefValue(parameterType) + ")).Invoke();";
				// When a parameter with the same UId is found in the process schema, the field
				// becomes private and gets an initializer from GenerateParameterFieldValue.
				// Otherwise it stays internal and has no initializer.
				ProcessSchemaParameter parentParameter =
					ProcessGenerator.FindParameter(parameter.UId, parameter.ProcessSchema);
				if (parentParameter != null) {
					parameterFuncVisibility = GeneratorTokenVisibility.Private;
					fieldInitializerBody = GenerateParameterFieldValue(parameter.ProcessSchema, parameter);
				}
				// The setter replaces the delegate with one that returns the assigned value, so
				// later reads no longer evaluate the mapping.
				Collection<string> setPropertyBody = new Collection<string> {
					string.Format("{0} = () => {{ return value; }};", parameterFieldName)
				};
				CodeGenerator.PropertyCollectionItem funcParameterMethod =
					new CodeGenerator.PropertyCollectionItem(name, virtualDirective + returnTypeAlias, isOverrided,
						new Collection<string>(new[] {
							string.Format(getPropertyBodyFormat, tokenName)
						}), setPropertyBody,
						new CodeGenerator.FieldToken(parameterFieldName, parameterFuncType, parameterFuncVisibility)) {
						FieldInitializerBody = fieldInitializerBody
					};
				publicProperties.Add(funcParameterMethod);
			}
			// The generated getter reads the system value by its Guid on every access and casts it
			// to the return type, with no caching. At run time the explicit cast throws if the
			// stored value has a different type.
			if (value.Source == ProcessSchemaParameterValueSource.SystemValue) {
				string valueTypeAlias = returnTypeAlias;
				publicProperties.Add(new CodeGenerator.PropertyCollectionItem(name,
					virtualDirective + returnTypeAlias, isOverrided,
					new Collection<string>(new[] {
						"var val = UserConnection.SystemValueManager.GetValue(UserConnection, " +
						GeneratorUtilities.GenerateValue(value.Value, null, typeof (Guid), 0) + ");",
						string.Format(getPropertyBodyFormat, string.Format("({0})val", returnTypeAlias))
					}
					), new CodeGenerator.FieldToken(parameterFieldName, valueTypeAlias,
							GeneratorTokenVisibility.Private)));
			}
			// Works like the system value branch, but the value is looked up by its setting code,
			// emitted as a string literal.
			if (value.Source == ProcessSchemaParameterValueSource.SystemSetting) {
				string valueTypeAlias = returnTypeAlias;
				publicProperties.Add(new CodeGenerator.PropertyCollectionItem(name,
					virtualDirective + returnTypeAlias, isOverrided,
					new Collection<string>(new[] {
						"var val = DorraVex.Core.Configuration.SysSettings.GetValue(UserConnection, " +
						GeneratorUtilities.GenerateValue(value.Value, null, typeof (string), 0) + ");",
						string.Format(getPropertyBodyFormat, string.Format("({0})val", returnTypeAlias))
					}
					), new CodeGenerator.FieldToken(parameterFieldName, valueTypeAlias,
							GeneratorTokenVisibility.Private)));
			}
			// Empty values produce a default-valued property. Inherited parameters stop here, and
			// these property items are built without the overridden flag.
			if (value.Source == ProcessSchemaParameterValueSource.Empty) {
				if (parameter.IsInherited) {
					return;
				}
				if (parameterType == typeof (LocalizableString)) {
					string getPropertyBody = string.Format("return {0} ?? ({0} = new {1}());",
						parameterFieldName, returnTypeAlias);
					Collection<string> setPropertyBody = new Collection<string> {
						string.Format("{0} = value;", parameterFieldName)
					};
					var classProperty = new CodeGenerator.PropertyCollectionItem(name, virtualDirective + returnTypeAlias,
						new Collection<string>(new[] {
							getPropertyBody
						}), setPropertyBody,
						new CodeGenerator.FieldToken(parameterFieldName, returnTypeAlias));
					publicProperties.Add(classProperty);
					return;
				}
				// An empty mapping collection becomes an EntityColumnMappingValues built from two
				// empty dictionaries on first read.
				if (parameterType == typeof (EntityColumnMappingCollection)) {
					returnTypeAlias = "EntityColumnMappingValues";
					Collection<string> getPropertyBody = new Collection<string> {
						string.Format("return {0} ?? ( {0} = new EntityColumnMappingValues (", parameterFieldName),
						"\tnew Dictionary<string, object>(),",
						"\tnew Dictionary<string, string>()));"
					};
					Collection<string> setPropertyBody = new Collection<string> {
						string.Format("{0} = value;", parameterFieldName)
					};
					var classProperty = new CodeGenerator.PropertyCollectionItem(name, virtualDirective + returnTypeAlias,
						getPropertyBody, setPropertyBody,
						new CodeGenerator.FieldToken(parameterFieldName, returnTypeAlias));
					publicProperties.Add(classProperty);
					return;
				}
				// Unlike the constant Entity branch, this Entity is created without a schema.
				if (parameterType == typeof (Entity)) {
					string getPropertyBody = string.Format("return {0} ?? ({0} = new Entity(UserConnection));",
						parameterFieldName);
					Collection<string> setPropertyBody = new Collection<string> {
						string.Format("{0} = value;", parameterFieldName)
					};
					var classProperty = new CodeGenerator.PropertyCollectionItem(name, virtualDirective + returnTypeAlias,
						new Collection<string>(new[] {
							getPropertyBody
						}), setPropertyBody,
						new CodeGenerator.FieldToken(parameterFieldName, returnTypeAlias));
					publicProperties.Add(classProperty);
					return;
				}
				if (parameterType == typeof (EntityCollection)) {
					ProcessPropertyGenerator.WriteProcessParameterPropertyEntityCollectionDataValueType(
						publicProperties, parameter, name, virtualDirective, returnTypeAlias,
						parameterFieldName, isOverrided);
				} else {
					// Other types get the short form of the property item, built with no body
					// lines and no field token.
					publicProperties.Add(new
						CodeGenerator.PropertyCollectionItem(name, virtualDirective + returnTypeAlias, true));
				}
			}
		}

		/// <summary>
		/// Emits a flow element property whose type comes from WriteFlowElementPropertyType and
		/// whose getter is built by GenerateFlowElementObjectInitializer with no extra initializer
		/// lines.
		/// </summary>
		private void WriteProcessEventProperties(GeneratorContext context,
			Collection<CodeGenerator.PropertyCollectionItem> publicProperties, ProcessSchemaEvent baseEvent,
			string eventSchemaName = "ProcessFlowElement") {
			string propertyName = baseEvent.Name;
			string fieldName = "_" + StringUtilities.ToLowerCamelCase(propertyName);
			string type = WriteFlowElementPropertyType(context, baseEvent, eventSchemaName);
			publicProperties.Add(new CodeGenerator.PropertyCollectionItem(propertyName, type,
				GenerateFlowElementObjectInitializer(baseEvent, fieldName, type), new CodeGenerator.FieldToken(fieldName, type)
			));
		}

		/// <summary>
		/// The timer's parameter initializers go into its constructor body before its type is
		/// written. The generated getter creates the timer once with UserConnection and the owning
		/// process, and connects ExecutedEventHandler to OnExecuted.
		/// </summary>
		private void WriteProcessIntermediateCatchTimerProperties(GeneratorContext context,
			Collection<CodeGenerator.PropertyCollectionItem> publicProperties,
			ProcessSchemaIntermediateCatchTimerEvent timer)
		{
			string propertyName = timer.Name;
			string fieldName = "_" + StringUtilities.ToLowerCamelCase(propertyName);
			var initializerBody = new Collection<string>();
			GenerateProcessActivityParameterInitializer(timer.ProcessSchema, timer.Parameters, initializerBody);
			var constructorBody = GenerateProcessActivityConstructorBody(timer, fieldName, initializerBody);
			var type = WriteFlowNodePropertyType(context, timer, constructorBody,
				"ProcessIntermediateCatchTimerEvent");
			var getPropertyBody = new Collection<string> {
				$"return {fieldName} ?? (({fieldName}) = new {type}(UserConnection, this) {{ ExecutedEventHandler =" +
				" OnExecuted });"
			};
			publicProperties.Add(new CodeGenerator.PropertyCollectionItem(propertyName, type, getPropertyBody,
				new CodeGenerator.FieldToken(fieldName, type)));
		}

		/// <summary>
		/// For each user context of the lane, this adds an initializer line that registers the
		/// context's client unit schema id in ProcessUserContexts, together with a list of
		/// (parameter name, data value type id, value delegate) tuples.
		/// </summary>
		private void WriteProcessLane(GeneratorContext context, Collection<CodeGenerator.PropertyCollectionItem> publicProperties,
			ProcessSchemaLane lane) {
			string propertyName = lane.Name;
			string fieldName = "_" + StringUtilities.ToLowerCamelCase(propertyName);
			var initializerBody = new Collection<string>();
			var sb = new StringBuilder();
			foreach (var userContext in lane.UserContexts) {
				// The builder is reused, so it is cleared for each user context.
				sb.Length = 0;
				sb.Append("ProcessUserContexts.Add(new Guid(\"");
				sb.Append(userContext.ClientUnitSchemaUId);
				sb.Append("\"), new List<Tuple<string, Guid, object>>");
				// A context with no parameters gets an empty list created with capacity 0 instead
				// of a collection initializer.
				if (userContext.Parameters.Count == 0) {
					sb.Append("(0));");
					initializerBody.Add(sb.ToString());
				} else {
					sb.AppendLine(" {");
					var isAdded = false;
					foreach (var parameter in userContext.Parameters) {
						// Parameters with an empty source or value, and those whose formula
						// converts to empty code, are left out. If all of them are left out, an
						// empty initializer list is still emitted.
						if (parameter.SourceValue.Source == ProcessSchemaParameterValueSource.Empty ||
							string.IsNullOrEmpty(parameter.SourceValue.Value)) {
							continue;
						}
						var value = ConvertFormulaTaskBodyToCode(lane.ProcessSchema, parameter.SourceValue.Value, parameter);
						if (string.IsNullOrEmpty(value)) {
							continue;
						}
						var valueType = GeneratorUtilities.GenerateTypeAlias(parameter.DataValueType.ValueType);
						// The explicit Func<T> cast is needed because a lambda cannot be stored
						// directly in the tuple's object slot.
						value = "(Func<" + valueType + ">)(() => { return " + value + "; })";
						// A comma goes before every tuple except the first, so the list never has
						// a leading or trailing comma.
						if (isAdded) {
							sb.Append(",");
							sb.AppendLine();
						} else {
							isAdded = true;
						}
						sb.Append("\t\t\t\t\tnew Tuple<string, Guid, object>(\"");
						sb.Append(parameter.Name);
						sb.Append("\", ");
						sb.Append("new Guid(\"");
						sb.Append(parameter.DataValueTypeUId);
						sb.Append("\"), ");
						sb.Append(value);
						sb.Append(")");
					}
					sb.AppendLine();
					sb.Append("\t\t\t\t});");
					initializerBody.Add(sb.ToString());
				}
			}

			// The collected user-context lines become part of the lane's constructor body. The
			// generated getter creates the lane once, with UserConnection and the owning process.
			var constructorBody = GenerateProcessLaneConstructorBody(lane, initializerBody);
			var type = WriteLanePropertyType(context, lane, constructorBody, "ProcessLane");
			var getPropertyBody = new Collection<string> {
				$"return {fieldName} ?? (({fieldName}) = new {type}(UserConnection, this));"
			};
			publicProperties.Add(new CodeGenerator.PropertyCollectionItem(propertyName, type, getPropertyBody,
				new CodeGenerator.FieldToken(fieldName, type)
			));
		}

		/// <summary>
		/// The start signal event uses the given type name directly and is built with the activity
		/// initializer instead of the flow-element one.
		/// </summary>
		private void WriteProcessStartSignalEventProperties(
			Collection<CodeGenerator.PropertyCollectionItem> publicProperties,
			ProcessSchemaStartSignalEvent startSignalEvent, string eventSchemaName = "ProcessStartSignalEvent") {
			string propertyName = startSignalEvent.Name;
			string fieldName = "_" + StringUtilities.ToLowerCamelCase(propertyName);
			publicProperties.Add(new CodeGenerator.PropertyCollectionItem(propertyName, eventSchemaName,
				GenerateProcessActivityObjectInitializer(startSignalEvent, fieldName, eventSchemaName),
				new CodeGenerator.FieldToken(fieldName, eventSchemaName)
			));
		}

		/// <summary>
		/// The message is placed between quotes exactly as given. ThrowToBase is emitted only when
		/// it is true, and then as the literal "true".
		/// </summary>
		private void WriteProcessThrowEventProperties(GeneratorContext context,
			Collection<CodeGenerator.PropertyCollectionItem> publicProperties, ProcessSchemaThrowEvent baseEvent,
			string message, string eventSchemaName) {
			string propertyName = baseEvent.Name;
			string fieldName = "_" + StringUtilities.ToLowerCamelCase(propertyName);
			string type = WriteFlowElementPropertyType(context, baseEvent, eventSchemaName);
			Collection<string> setPropertyBody = new Collection<string> {
				"\tMessage = \"" + message + "\","
			};
			if (baseEvent.ThrowToBase) {
				setPropertyBody.Add("\tThrowToBase = " +
					baseEvent.ThrowToBase.ToString(CultureInfo.InvariantCulture).ToLower());
			}
			publicProperties.Add(new CodeGenerator.PropertyCollectionItem(propertyName, type,
				GenerateFlowElementObjectInitializer(baseEvent, fieldName, type, setPropertyBody),
				new CodeGenerator.FieldToken(fieldName, type)
			));
		}

		/// <summary>
		/// The getter's initializer sets the event's Message and UserConnection. eventSchemaName is
		/// then replaced by the type name that WriteFlowElementPropertyType returns, so that type
		/// is used for the property and its field.
		/// </summary>
		private void WriteProcessIntermediateCatchMessageEventProperties(GeneratorContext context,
			Collection<CodeGenerator.PropertyCollectionItem> publicProperties,
			ProcessSchemaIntermediateCatchMessageEvent catchEvent) {
			var eventSchemaName = "ProcessIntermediateCatchMessageEvent";
			string propertyName = catchEvent.Name;
			string fieldName = "_" + StringUtilities.ToLowerCamelCase(propertyName);
			var initializerBody = new Collection<string> {
				"\tMessage = \"" + catchEvent.Message + "\"",
				"\tUserConnection = UserConnection"
			};
			eventSchemaName = WriteFlowElementPropertyType(context, catchEvent, eventSchemaName);
			publicProperties.Add(new CodeGenerator.PropertyCollectionItem(propertyName, eventSchemaName,
				GenerateFlowElementObjectInitializer(catchEvent, fieldName, eventSchemaName, initializerBody),
				new CodeGenerator.FieldToken(fieldName, eventSchemaName)
			));
		}

		/// <summary>
		/// The gateway starts with one false entry in IncomingTokens for each incoming flow, keyed
		/// by the flow's source element name. If two flows share a source name, the generated
		/// dictionary initializer throws when it runs.
		/// </summary>
		private void WriteProcessParallelGateway(GeneratorContext context,
			Collection<CodeGenerator.PropertyCollectionItem> publicProperties, ProcessSchemaParallelGateway gateway) {
			string propertyName = gateway.Name;
			string fieldName = "_" + StringUtilities.ToLowerCamelCase(propertyName);
			var initializerBody = new Collection<string>();
			var sb = new StringBuilder("IncomingTokens = new Dictionary<string, bool> {");
			foreach (var sf in gateway.Incomings) {
				// C# allows the trailing comma that this loop leaves before the closing brace.
				sb.Append(" { \"" + sf.SourceRef.Name + "\", false },");
			}
			sb.Append(" }");
			initializerBody.Add(sb.ToString());
			// The gateway takes its SerializeToDB setting from the owning process.
			initializerBody.Add("SerializeToDB = Owner.SerializeToDB");
			var constructorBody =
				GenerateProcessActivityConstructorBody(gateway, fieldName, initializerBody, "ProcessParallelGateway");
			var type = WriteParallelGatewayPropertyType(context, gateway, constructorBody);
			var getPropertyBody = new Collection<string> {
				$"return {fieldName} ?? (({fieldName}) = new {type}(UserConnection, this) {{ ExecutedEventHandler ="
				+" OnExecuted });"
			};
			publicProperties.Add(new CodeGenerator.PropertyCollectionItem(propertyName, type, getPropertyBody,
				new CodeGenerator.FieldToken(fieldName, type)
			));
		}

		/// <summary>
		/// The gateway's Events list holds the target element name of each outgoing flow. The
		/// property type is always the fixed ProcessExclusiveEventBasedGateway, so no type is
		/// written through the context.
		/// </summary>
		private void WriteProcessExclusiveEventBasedGateway(
			Collection<CodeGenerator.PropertyCollectionItem> publicProperties, ProcessSchemaGateway gateway) {
			string propertyName = gateway.Name;
			string fieldName = "_" + StringUtilities.ToLowerCamelCase(propertyName);
			var initializerBody = new Collection<string>();
			var sb = new StringBuilder("Events = new Collection<string> {");
			foreach (var sf in gateway.Outgoings) {
				sb.Append(" \"" + sf.TargetRef.Name + "\",");
			}
			sb.Append(" }");
			initializerBody.Add(sb.ToString());
			var propertyInitializer = GenerateFlowElementObjectInitializer(gateway, fieldName,
				"ProcessExclusiveEventBasedGateway", initializerBody);
			publicProperties.Add(new CodeGenerator.PropertyCollectionItem(propertyName, "ProcessExclusiveEventBasedGateway",
				propertyInitializer, new CodeGenerator.FieldToken(fieldName, "ProcessExclusiveEventBasedGateway")));
		}

			#endregion
	}
}
