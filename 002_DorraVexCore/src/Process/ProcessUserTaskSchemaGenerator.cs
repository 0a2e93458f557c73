/*
 * Generates C# source text for a process user task schema. It produces a schema class with
 * constructors, protected Initialize and Create…Parameter methods and public Clone,
 * InitializePrimaryInfo and CreateProcessUserTask. It also produces a task class with design-mode
 * attributes, properties backed by parameters, InternalExecute and the methods that read and write
 * property data, plus an optional extension class holding edited designer methods. Each writer
 * fills collections of method or property items whose bodies are lines of source text, then passes
 * them to the inherited Write* methods in a fixed order. When a schema is partial or has
 * user-defined code, InternalExecute and the user methods leave the task class and go into the
 * partial class built by WritePartialClassWithUserDefineCode.
 */
namespace DorraVex.Core.Process {
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using System.Text;
	using System.Text.RegularExpressions;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.CodeGeneration;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities;
	using static DorraVex.Core.CodeGeneration.CodeGenerator;

	/// <summary>
	/// User task schema code generator.
	/// </summary>
	public class ProcessUserTaskSchemaGenerator : SchemaCodeGenerator<ProcessUserTaskSchema> {

		#region Constants: Protected

		/// <summary>
		/// String parameter default value.
		/// </summary>
		protected const string EmptyStringDefParameter = "";

		#endregion

		/// <summary>
		/// Used only by WriteReadAndWritePropertiesDataMethodsBody to fill the generated bodies of
		/// ApplyPropertiesDataValues and WritePropertiesData.
		/// </summary>
		private readonly ProcessGenerator _processGenerator = new ProcessGenerator();

		/// <summary>
		/// Starts from the global setting and can be replaced per instance; when true,
		/// WriteSchemaSourceInContext skips the base schema source and writes only the extension
		/// class and the task class.
		/// </summary>
		internal bool FeatureUseProcessUserTaskSchemaFromMetaData { get; set; } =
			GlobalAppSettings.FeatureUseProcessUserTaskSchemaFromMetaData;

		#region Constructors: Public

		/// <summary>
		/// Initialize <see cref="ProcessUserTaskSchemaGenerator"/> instance.
		/// </summary>
		/// <param name="userConnection">Current user connection.</param>
		/// <param name="namespaceName">Namespace name.</param>
		public ProcessUserTaskSchemaGenerator(UserConnection userConnection, string namespaceName)
				: base(userConnection, namespaceName) { }

		#endregion

		#region Methods: Private

		/// <summary>
		/// Emits a public override CreateProcessUserTask(UserConnection) that builds the generated
		/// task class and stamps it with this schema's UId; for a task class "MyTask" the body
		/// starts with "return new MyTask(userConnection) {".
		/// </summary>
		private static void AddCreateProcessUserTaskSchemaMethod(string name, ProcessUserTaskSchema schema,
				Collection<CodeGenerator.MethodCollectionItem> publicMethods) {
			// The object initializer spans three lines, so the SchemaUId line must stay between
			// the opening and closing lines.
			Collection<string> methodBody = new Collection<string> {
				"return new " + name + "(userConnection) {",
				"\tSchemaUId = " + GeneratorUtilities.GenerateValue(schema.UId),
				"};"
			};
			publicMethods.Add(new MethodCollectionItem("CreateProcessUserTask", true,
					"ProcessUserTask", "UserConnection userConnection", false, string.Empty, methodBody));
		}

		/// <summary>
		/// The generated override calls InitializeProperties, then the base InitializePrimaryInfo,
		/// then InitializeLocalizableValues, in that order; InitializeProperties is the protected
		/// method that AddInitializeSchemaPropertiesMethod emits.
		/// </summary>
		private static void AddInitializePrimaryInfoSchemaMethod(Collection<CodeGenerator.MethodCollectionItem> publicMethods) {
			Collection<string> methodBody = new Collection<string> {
				"InitializeProperties();",
				"base.InitializePrimaryInfo();",
				"InitializeLocalizableValues();"
			};
			publicMethods.Add(new MethodCollectionItem("InitializePrimaryInfo", true,
					"void", string.Empty, false, string.Empty, methodBody));
		}

		/// <summary>
		/// The generated Clone relies on the copy constructor taking a ProcessUserTaskSchema
		/// source, which WriteSchemaConstructors writes into the same schema class.
		/// </summary>
		private static void AddCloneSchemaMethod(string schemaName, Collection<CodeGenerator.MethodCollectionItem> publicMethods) {
			Collection<string> methodBody = new Collection<string> {
				"return new " + schemaName + "(this);"
			};
			publicMethods.Add(new MethodCollectionItem("Clone", true,
					"object", string.Empty, false, string.Empty, methodBody));
		}

		/// <summary>
		/// Copies into the task class every schema method whose name is not in DesignSchemaMethods,
		/// keeping each method's own override flag; designer methods are handled by
		/// FillPublicProcessSchemaUserTaskMethods instead.
		/// </summary>
		private static void FillPublicProcessUserTaskMethods(ProcessUserTaskSchema schema,
				Collection<CodeGenerator.MethodCollectionItem> publicMethods) {
			foreach (var method in schema.Methods) {
				if (!ProcessUserTaskSchema.DesignSchemaMethods.Contains(method.Name)) {
					AddSchemaMethod(publicMethods, method);
				}
			}
		}

		/// <summary>
		/// True when the body equals, by ordinal string equality, one of the three default bodies
		/// that ProcessUserTaskSchemaManager exposes, which means the designer method was never
		/// edited.
		/// </summary>
		private static bool GetIsDefMethodBodyValue(string methodBody) {
			return ProcessUserTaskSchemaManager.SynchronizeParametersMethodBody == methodBody ||
				ProcessUserTaskSchemaManager.SynchronizeDynamicParametersMethodBody == methodBody ||
				ProcessUserTaskSchemaManager.GetResultParameterAllValuesMethodBody == methodBody;
		}

		/// <summary>
		/// Selects only designer methods whose body differs from the defaults, for the extension
		/// class; a designer method left with a default body produces no code, and neither does any
		/// non-designer method.
		/// </summary>
		private static void FillPublicProcessSchemaUserTaskMethods(ProcessUserTaskSchema schema, Collection<CodeGenerator.MethodCollectionItem> publicMethods) {
			foreach (var method in schema.Methods) {
				var isDesignSchemaMethod = ProcessUserTaskSchema.DesignSchemaMethods.Contains(method.Name);
				var isDefBody = GetIsDefMethodBodyValue(method.Body);
				if (isDesignSchemaMethod && !isDefBody) {
					// Works on a clone so that setting IsOverride for the generated code leaves
					// the schema's own method object unchanged.
					var methodClone = (SchemaMethod)method.Clone();
					methodClone.IsOverride = true;
					AddSchemaMethod(publicMethods, methodClone);
				}
			}
		}

		/// <summary>
		/// The whole stored body goes in as one line of the method body, and the argument list is
		/// taken from the Arguments collection's ToString result.
		/// </summary>
		private static void AddSchemaMethod(Collection<CodeGenerator.MethodCollectionItem> publicMethods, SchemaMethod schemaMethod) {
			var methodItem = new MethodCollectionItem(schemaMethod.Name, schemaMethod.IsOverride, schemaMethod.ResultValueTypeName,
					schemaMethod.Arguments.ToString(), false, string.Empty, new Collection<string> {
						schemaMethod.Body
					});
			publicMethods.Add(methodItem);
		}

		/// <summary>
		/// Converts process parameter formula SourceValue to code.
		/// </summary>
		private string ConvertFormulaTaskBodyToCode(string formulaTaskBody) {
			// Works on a StringBuilder so that each macro conversion below can rewrite the formula
			// in place before the final conversion.
			var formulaTaskBodyCode = new StringBuilder(formulaTaskBody);
			// Process known macros.
			GeneratorUtilities.ConvertToCodeLookupValueMacros(formulaTaskBodyCode);
			// Expansion of system variable and system setting macros needs the current
			// UserConnection, which is why this method is an instance method.
			GeneratorUtilities.ConvertToCodeSysVariableMacros(UserConnection, formulaTaskBodyCode);
			GeneratorUtilities.ConvertToCodeSysSettingsMacros(UserConnection, formulaTaskBodyCode, null);
			GeneratorUtilities.ConvertToCodeAllDateTimeValuesMacros(formulaTaskBodyCode);
			var codeWithoutCommentsAndString = formulaTaskBodyCode.ToString();
			// The extra 64 characters are only initial capacity headroom; the builder grows if the
			// converted text is longer.
			var textCodeContent = new StringBuilder(codeWithoutCommentsAndString.Length + 64);
			// The converted formula is returned as an expression and is later placed inside
			// "return …;" of a lambda by GenerateInitializationParameterFieldValues.
			GeneratorUtilities.ConvertToCodeConstString(codeWithoutCommentsAndString, textCodeContent);
			return textCodeContent.ToString();
		}

		/// <summary>
		/// Returns each distinct, non-empty group once, in order of first appearance; for
		/// parameters in groups "A", "B", "A" and one with an empty group, the result is [A, B].
		/// Distinctness is judged by the group's Value string.
		/// </summary>
		private List<LocalizableString> GetParametersGroups(ProcessUserTaskSchema schema) {
			var variableGroups = new List<LocalizableString>();
			var groupNames = new List<string>();
			foreach (ProcessSchemaParameter parameter in schema.Parameters) {
				if (parameter.Group != null && parameter.Group.HasValue 
						&& !parameter.Group.Value.Equals(string.Empty)
						&& !groupNames.Contains(parameter.Group.Value)) {
					groupNames.Add(parameter.Group.Value);
					variableGroups.Add(parameter.Group);
				}
			}
			// The list order fixes the Position value that WriteProcessTaskCode gives to each
			// DesignModeGroup attribute.
			return variableGroups;
		}

		/// <summary>
		/// Adds one constructor line for each own Script parameter with a non-empty formula,
		/// assigning a lambda to the parameter's backing field; a formula F for a parameter whose
		/// field is "_x" yields "_x = () =&gt; { return F; };".
		/// </summary>
		private void GenerateInitializationParameterFieldValues(Collection<string> initParameterFieldValues,
				IEnumerable<ProcessSchemaParameter> parameters) {

			foreach (var parameter in parameters) {
				// Inherited parameters are skipped because their fields and initialization belong
				// to the parent class; parameters with empty formulas keep the default-value
				// fallback that the property getter provides.
				if (!parameter.IsInherited && parameter.SourceValue.Source ==
						ProcessSchemaParameterValueSource.Script
						&& !string.IsNullOrEmpty(parameter.SourceValue.Value)) {
					var formulaTaskBody = ConvertFormulaTaskBodyToCode(parameter.SourceValue.Value);
					// The field assigned here is the Func<T> field declared by the Script branch
					// of WriteProcessTaskCode, so both places must use GetParameterFieldName.
					formulaTaskBody = GetParameterFieldName(parameter) + " = () => { return " + formulaTaskBody + "; };";
					initParameterFieldValues.Add(formulaTaskBody);
				}
			}
		}

		/// <summary>
		/// Backing field name is an underscore followed by the ToLowerCamelCase form of the
		/// parameter name; the constructor lambdas, getters, setters and field declarations all
		/// rely on this one helper to match.
		/// </summary>
		private string GetParameterFieldName(ProcessSchemaParameter parameter) {
			return "_" + StringUtilities.ToLowerCamelCase(parameter.Name);
		}

		/// <summary>
		/// Writes the task class: region, design-mode attributes, class header, constructor, one
		/// property per own parameter chosen by value source, localizable-string properties, then
		/// the task methods.
		/// </summary>
		private void WriteProcessTaskCode(GeneratorContext context, SchemaCodeGeneratorResource<ProcessUserTaskSchema> resource) {
			ProcessUserTaskSchema schema = resource.Item;
			// writing class start.
			WriteClassRegion(context, resource.Name, GeneratorTokenVisibility.Public);
			var parametersGroups = GetParametersGroups(schema);
			// Positions start at 1 and follow the order from GetParametersGroups; for groups [A,
			// B], A gets Position 1 and B gets Position 2.
			int parameterGroupPosition = 1;
			foreach (var groupItem in parametersGroups) {
				WriteAttribute(context, "DesignModeGroup", new List<string> {
					string.Format("Name = \"{0}\"", groupItem),
					string.Format("Position = {0}", parameterGroupPosition),
					"UseSolutionStorage = true",
					"ResourceManager = \"" + groupItem.ResourceManagerName + "\"",
					"CaptionResourceItem = \"" + groupItem.ResourceItemName + "\"",
					"DescriptionResourceItem = \"" + groupItem.ResourceItemName + "\""
				});
				parameterGroupPosition++;
			}
			// Every parameter, inherited ones included, gets a DesignModeProperty attribute; a
			// parameter without a group gets an empty Group value.
			foreach (var parameter in schema.Parameters) {
				bool hasGroup = parameter.Group != null && parameter.Group.HasValue;
				WriteAttribute(context, "DesignModeProperty", new List<string> {
					"Name = \"" + parameter.Name + "\"",
					"Group = \"" + (hasGroup ? parameter.Group.Value : string.Empty) + "\"",
					"ValuesProvider = \"ProcessSchemaParameterValueProvider\"",
					$"Editor=\"xtype=processschemaparametervalueedit;" +
						$"dataProvider=processschemaparametervalueprovider\"",
					"ResourceManager = \"" + parameter.Caption.ResourceManagerName + "\"",
					"CaptionResourceItem = \"" + parameter.Caption.ResourceItemName + "\"",
					"DescriptionResourceItem = \"" + parameter.Caption.ResourceItemName + "\"",
					"UseSolutionStorage = true"
				});
			}
			// The class is declared partial when the schema is partial or has user-defined code,
			// so that the class from WritePartialClassWithUserDefineCode can add InternalExecute
			// and the user methods to it.
			WriteClassName(context, resource.Name, resource.ParentName,
				schema.IsPartial || schema.HasUserDefinedCode,
				resource.IsGeneric, resource.GenericTypeParameter, resource.GenericConstraint,
				GeneratorTokenVisibility.Public,
				GetExcludeDocumentationSection());
			// writing class constructor.
			WriteRegion(context, RegionTokenType.Constructors, GeneratorTokenVisibility.Public);
			// SchemaUId is set first, and the script lambdas for formula parameters follow it; the
			// constructor passes userConnection on to the base constructor.
			var constructorBody = new Collection<string> {
				"SchemaUId = " + GeneratorUtilities.GenerateValue(schema.UId) + ";"
			};
			GenerateInitializationParameterFieldValues(constructorBody, schema.Parameters);
			WriteConstructor(context, resource.Name, GeneratorTokenVisibility.Public,
					"UserConnection userConnection", true, "userConnection", constructorBody);

			// writing class properties.
			var tempPropertyCollection = new Collection<CodeGenerator.PropertyCollectionItem>();
			// Only own parameters get properties; inherited ones are skipped and come from the
			// parent class.
			foreach (var parameter in schema.Parameters) {
				if (parameter.IsInherited) {
					continue;
				}
				string name = parameter.Name;
				bool isInherited = parameter.IsInherited;
				string propertyModifier = isInherited ? string.Empty : "virtual ";
				var fieldName = GetParameterFieldName(parameter);
				Type sourceType = parameter.DataValueType.ValueType;
				var propertyType = GeneratorUtilities.GenerateTypeAlias(sourceType);
				var propertyGetterBodyTemplate = "return {0};";
				// A property is generated only for the ConstValue, Script and None sources; any
				// other source falls to the default branch and yields no property.
				switch (parameter.SourceValue.Source) {
					case ProcessSchemaParameterValueSource.ConstValue:
						// A constant that refers to a metadata path produces no property here.
						if (!string.IsNullOrEmpty(parameter.SourceValue.MetaPath)) {
							continue;
						}
						// Reference types other than string and object get getters that create
						// their value on first access; each branch ends with continue, so the
						// value-type code below is never reached for them.
						if (sourceType.IsClass && sourceType != typeof(string) && sourceType != typeof(object)) {
							// Body generation for reference types.
							if (sourceType == typeof(LocalizableString)) {
								// The lazy LocalizableString reads its text from the resource item
								// named by the parameter's source value, in the schema's resource
								// manager.
								tempPropertyCollection.Add(new CodeGenerator.PropertyCollectionItem(name, propertyModifier + propertyType,
										isInherited, new Collection<string> {
											$"return {fieldName} ?? ({fieldName} = new LocalizableString" +
												"(Storage, Schema.GetResourceManagerName(), " +
												$"\"{parameter.SourceValue.ResourceItemName}\"));"
										}, new Collection<string> { fieldName + " = value;" },
										new FieldToken(fieldName, propertyType)));
							} else if (sourceType == typeof(Entity)) {
								// The lazy Entity is bound to the entity schema looked up by the
								// parameter's ReferenceSchemaUId, with UseLazyLoad set in the
								// initializer.
								tempPropertyCollection.Add(new CodeGenerator.PropertyCollectionItem(name, propertyModifier + propertyType,
										isInherited, new Collection<string> {
											"return " + fieldName + " ?? (" + fieldName + " =",
											"\tnew Entity(UserConnection) {",
											"\t\tSchema = UserConnection.EntitySchemaManager.GetInstanceByUId(",
											"\t\t\t" + GeneratorUtilities.GenerateValue(parameter.ReferenceSchemaUId) + "),",
											"\t\tUseLazyLoad = true",
											"\t});"
										}, new Collection<string> { fieldName + " = value;" },
										new FieldToken(fieldName, propertyType)));
							} else if (sourceType != typeof(EntityColumnMappingCollection)) {
								// Any other class is created through "new T()", so the generated
								// code compiles only if the type has a public parameterless
								// constructor; an EntityColumnMappingCollection constant gets no
								// property.
								tempPropertyCollection.Add(new CodeGenerator.PropertyCollectionItem(name, propertyModifier + propertyType,
										isInherited, new Collection<string> {
											$"return {fieldName} ?? ({fieldName} = new {propertyType}());"
										}, new Collection<string> { fieldName + " = value;" },
										new FieldToken(fieldName, propertyType)));
							}
							continue;
						}
						// Body generation for value types.
						Collection<string> value = new Collection<string> { fieldName + " = value;" };
						var typeBody = GeneratorUtilities.GenerateValue(parameter.SourceValue.Value,
								null, parameter.DataValueType.ValueType, 4);
						PropertyCollectionItem constValue = new CodeGenerator.PropertyCollectionItem(name, propertyModifier + propertyType,
								isInherited, new Collection<string> {
									string.Format(propertyGetterBodyTemplate, fieldName)
								}, value, new FieldToken(fieldName, propertyType,
									GeneratorTokenVisibility.Private, typeBody));
						tempPropertyCollection.Add(constValue);
						break;
					// With a formula, the backing field is a Func<T> that the constructor assigns.
					// The getter invokes it, first storing a lambda that returns the type's
					// default value if the field is still null. The setter wraps the assigned
					// value in a lambda.
					case ProcessSchemaParameterValueSource.Script:
						string body = propertyModifier + propertyType;
						if (!string.IsNullOrEmpty(parameter.SourceValue.Value)) {
							propertyGetterBodyTemplate = "return ({0} ?? ({0} = () => " +
									GeneratorUtilities.GenerateDefValue(parameter.DataValueType.ValueType) +
									")).Invoke();";
							var valueBody = new Collection<string> { fieldName + " = () => { return value; };" };
							var tokenType = "Func<" + propertyType + ">";
							var property = new CodeGenerator.PropertyCollectionItem(name, body, isInherited, new Collection<string> {
								string.Format(propertyGetterBodyTemplate, fieldName)
							}, valueBody, new FieldToken(fieldName, tokenType, GeneratorTokenVisibility.Private));
							tempPropertyCollection.Add(property);
						} else {
							// Without a formula, a Script parameter becomes a plain field-backed
							// property with no initializer.
							tempPropertyCollection.Add(new CodeGenerator.PropertyCollectionItem(name, body, isInherited,
									new Collection<string> {
										string.Format(propertyGetterBodyTemplate, fieldName)
									}, new Collection<string> { fieldName + " = value;" },
									new FieldToken(fieldName, propertyType)));
						}
						break;
					// Parameters with no source value get empty starting values: a new
					// LocalizableString, an empty mapping, or an Entity without a schema; other
					// types get the short property form with no bodies.
					case ProcessSchemaParameterValueSource.None:
						if (sourceType == typeof(LocalizableString)) {
							tempPropertyCollection.Add(new CodeGenerator.PropertyCollectionItem(name, propertyModifier + propertyType,
									new Collection<string> { $"return {fieldName} ?? ({fieldName} = new {propertyType}());" },
									new Collection<string> { fieldName + " = value;" },
									new FieldToken(fieldName, propertyType)));
						} else if (sourceType == typeof(EntityColumnMappingCollection)) {
							// An EntityColumnMappingCollection parameter is exposed as
							// EntityColumnMappingValues, started with two empty dictionaries, so
							// the property and field types differ from the parameter's data value
							// type.
							propertyType = "EntityColumnMappingValues";
							tempPropertyCollection.Add(new CodeGenerator.PropertyCollectionItem(name, propertyModifier + propertyType,
									new Collection<string> {
										$"return {fieldName} ?? ( {fieldName} = new EntityColumnMappingValues (",
										"\tnew Dictionary<string, object>(),",
										"\tnew Dictionary<string, string>()));"
									}, new Collection<string> {fieldName + " = value;"},
									new FieldToken(fieldName, propertyType)));
						} else if (sourceType == typeof(Entity)) {
							tempPropertyCollection.Add(new CodeGenerator.PropertyCollectionItem(name, propertyModifier + propertyType,
									new Collection<string> {
										$"return {fieldName} ?? ({fieldName} = new Entity(UserConnection));"
									}, new Collection<string> { fieldName + " = value;" },
									new FieldToken(fieldName, propertyType)));
						} else {
							tempPropertyCollection.Add(new CodeGenerator.PropertyCollectionItem(name,
									propertyModifier + propertyType, true));
						}
						break;
					default:
						continue;
				}
			}
			// Write schema's localizable string as class' properties.
			AddSchemaLocalizableStringsAsProperties(schema, tempPropertyCollection);
			// The property section is written only when at least one property was collected.
			if (tempPropertyCollection.Count > 0) {
				// Writing class' properties.
				WritePropertyCollection(context, GeneratorTokenVisibility.Public, tempPropertyCollection);
			}
			// Writing user defined process task methods: InternalExecute, WritePropertiesData,
			// ApplyPropertiesDataValues.
			WriteProcessUserTaskMethods(context, schema);
		}

		/// <summary>
		/// True only when the schema is neither partial nor has user-defined code; otherwise
		/// InternalExecute and the user methods are written into the partial class instead.
		/// </summary>
		private bool CanFillAndWritePublicAndProtectedMethods(ProcessUserTaskSchema schema) {
			return !schema.IsPartial && !schema.HasUserDefinedCode;
		}

		/// <summary>
		/// An ExecuteBody equal to the empty string becomes "return true;"; any other body is
		/// emitted as a single line inside a protected override
		/// InternalExecute(ProcessExecutingContext).
		/// </summary>
		private void WriteInternalExecuteMethod(GeneratorContext context, ProcessUserTaskSchema schema) {
			var methodBody = new Collection<string> {
				schema.ExecuteBody == string.Empty ? "return true;" : schema.ExecuteBody
			};
			var tempMethodCollection = new Collection<CodeGenerator.MethodCollectionItem> {
				new MethodCollectionItem("InternalExecute", true,
					"bool", "ProcessExecutingContext context", false, string.Empty, methodBody)
			};
			WriteMethodCollection(context, GeneratorTokenVisibility.Protected, tempMethodCollection);
		}

		/// <summary>
		/// Writes InternalExecute first, when allowed, then one public collection (user methods,
		/// WritePropertiesData and TryGetPerformer when present), then a protected collection
		/// holding ApplyPropertiesDataValues.
		/// </summary>
		private void WriteProcessUserTaskMethods(GeneratorContext context, ProcessUserTaskSchema schema) {
			var publicTempMethodCollection = new Collection<CodeGenerator.MethodCollectionItem>();
			var protectedTempMethodCollection = new Collection<MethodCollectionItem>();
			if (CanFillAndWritePublicAndProtectedMethods(schema)) {
				WriteInternalExecuteMethod(context, schema);
				FillPublicProcessUserTaskMethods(schema, publicTempMethodCollection);
			}
			var applyMetaDataMethodBody = new Collection<string>();
			var writePropertiesDataMethodBody = new Collection<string>();
			// Both bodies are filled in one call, so ApplyPropertiesDataValues and
			// WritePropertiesData come from the same pass over the schema.
			WriteReadAndWritePropertiesDataMethodsBody(schema, applyMetaDataMethodBody, writePropertiesDataMethodBody);
			// Writing method WritePropertiesData.
			publicTempMethodCollection.Add(new CodeGenerator.MethodCollectionItem("WritePropertiesData", true,
					string.Empty, "DataWriter writer", false, string.Empty, writePropertiesDataMethodBody));
			// Writing method TryGetPerformer.
			ProcessSchemaParameter performerParameter = schema.Parameters.GetPerformerParameter();
			// TryGetPerformer is generated only when the schema has a performer parameter; for a
			// parameter "Owner" it emits "performerUId = Owner;", so that property must be
			// assignable to Guid for the code to compile.
			if (performerParameter != null) {
				publicTempMethodCollection.Add(new MethodCollectionItem("TryGetPerformer", true, "bool",
						"out Guid performerUId", false, string.Empty, new Collection<string> {
							"performerUId = " + performerParameter.Name + ";",
							"return true;"
						}));
			}
			// Writing method ApplyPropertiesData.
			protectedTempMethodCollection.Add(new CodeGenerator.MethodCollectionItem("ApplyPropertiesDataValues",
				true, string.Empty, "DataReader reader", false, String.Empty, applyMetaDataMethodBody));
			// Write user task "designer" methods in user task schema only if there is at least one "designer" method.
			if (publicTempMethodCollection.Count != 0) {
				WriteMethodCollection(context, GeneratorTokenVisibility.Public, publicTempMethodCollection);
			}
			// Write protected override generating methods.
			if (protectedTempMethodCollection.Count != 0) {
				WriteMethodCollection(context, GeneratorTokenVisibility.Protected, protectedTempMethodCollection);
			}
		}

		/// <summary>
		/// Runs two passes. The first overrides Create&lt;Name&gt;Parameter for inherited
		/// parameters whose data value type or caption differs from the parent's. The second emits
		/// a virtual Create&lt;Name&gt;Parameter for each own parameter.
		/// </summary>
		private void WriteSchemaCreateParametersMethods(ProcessUserTaskSchema processTaskSchema,
				Collection<MethodCollectionItem> protectedMethods) {
			// Processes schema's parameters.
			foreach (ProcessSchemaParameter schemaParameter in processTaskSchema.Parameters) {
				// FindByName looks the name up in the parent schema's Parameters, so parentParameter
				// is the inherited definition whose DataValueType and Caption are compared.
				var parentSchema = processTaskSchema.ParentSchema;
				// Parameters that are not inherited, or that have no match by name in the parent
				// schema, need no override and are skipped.
				ProcessSchemaParameter parentParameter = parentSchema?.Parameters.FindByName(schemaParameter.Name);
				if (!schemaParameter.IsInherited || parentParameter == null) {
					continue;
				}
				DataValueType parent = parentParameter.DataValueType;
				DataValueType current = schemaParameter.DataValueType;
				// Gets current parameter's DataValueType all properties.
				System.Reflection.PropertyInfo[] properties = current.GetType().GetProperties();
				bool diffDataTypes = false;
				bool diffCaption;
				// Data value types with different names count as different at once. With the same
				// name, every public property except Manager is read reflectively and compared
				// with Equals, and the first difference stops the loop.
				if (string.CompareOrdinal(parent.Name, current.Name) == 0) {
					foreach (System.Reflection.PropertyInfo property in properties) {
						//Ignore Manager property in DataValueType.
						if (string.Equals(property.Name, "Manager", StringComparison.Ordinal)) {
							continue;
						}
						var parentValue = property.ForceGetValue(parent);
						var currentValue = property.ForceGetValue(current);
						if (!Equals(parentValue, currentValue)) {
							diffDataTypes = true;
							break;
						}
					}
				} else {
					diffDataTypes = true;
				}
				// Captions are compared ordinally; a changed caption alone is enough to generate
				// an override.
				diffCaption = string.CompareOrdinal(schemaParameter.Caption, parentParameter.Caption) != 0;
				if (!diffDataTypes && !diffCaption) {
					continue;
				}
				// Generates createParameter method for parameter by his DataValueType and Caption.
				Type type = current.GetType();
				// The override starts from the base Create…Parameter result and changes only what
				// differs.
				var parameterBody = new Collection<string> {
					"ProcessSchemaParameter parameter = base.Create" + parentParameter.Name + "Parameter();"
				};
				if (diffDataTypes) {
					parameterBody.Add("parameter.DataValueType =");
					// The override works on a clone from DataValueTypeManager so that the
					// following property assignments do not change the shared type instance. The
					// clone and the cast use the parameter's own DataValueType.
					parameterBody.Add("\tDataValueTypeManager.GetDataValueTypeClone(\"" + current.Name + "\");");
					// The cast uses the runtime class name of the current data value type, so the
					// property assignments below are written against that concrete type.
					parameterBody.Add(string.Format("{0} dataValueType = parameter.DataValueType as {0};", type.Name));
					// Only properties marked with MetaTypePropertyAttribute whose value differs
					// from the attribute's DefValue are emitted; Name is skipped because the clone
					// already has it.
					foreach (System.Reflection.PropertyInfo property in properties) {
						if (property.Name == "Name") {
							continue;
						}
						//Gets metadata attribute for property.
						Attribute attribute = Attribute.GetCustomAttribute(property, typeof(MetaTypePropertyAttribute));
						MetaTypePropertyAttribute metaPropertyAttr = attribute as MetaTypePropertyAttribute;
						if (metaPropertyAttr == null) {
							continue;
						}
						object value = property.ForceGetValue(current);
						//Passing property to parameterBody only if it is not default value.
						if (!Equals(value, metaPropertyAttr.DefValue)) {
							parameterBody.Add(string.Format("dataValueType.{0} = {1};", property.Name,
								GeneratorUtilities.GenerateValue(value, null, 3)));
						}
					}
				}
				if (diffCaption) {
					// The new caption points at the parameter's resource item in this schema's
					// resource manager.
					parameterBody.Add(string.Format("parameter.Caption = new LocalizableString(Storage, GetResourceManagerName(), " +
							"\"{0}\");", schemaParameter.Caption.ResourceItemName));
				}
				parameterBody.Add("return parameter;");
				protectedMethods.Add(new MethodCollectionItem("Create" + parentParameter.Name + "Parameter", true,
					nameof(ProcessSchemaParameter), string.Empty, false, string.Empty, parameterBody));
			}
			// Second pass: each own parameter gets a virtual creation method that derived schemas
			// can override, as the first pass does.
			foreach (var parameter in processTaskSchema.Parameters) {
				if (parameter.IsInherited) {
					continue;
				}
				var createParameterBody = new Collection<string> {
					$"return new {nameof(ProcessSchemaParameter)}(SchemaManagerProvider) {{",
					"\tUId = " + GeneratorUtilities.GenerateValue(parameter.UId) + ",",
					"\tName = \"" + parameter.Name + "\""
				};
				// Each initializer line after the opening one needs a trailing comma except the
				// last (IsLazy), so the Name line gets its comma appended here.
				createParameterBody[createParameterBody.Count - 1] += ",";
				createParameterBody.Add($"\tDataValueType = DataValueTypeManager.GetInstanceByName" +
						$"(\"{parameter.DataValueType.Name}\"),");
				// SourceValue is emitted only when the parameter has a source; a parameter with
				// source None keeps the default.
				if (parameter.SourceValue.Source != ProcessSchemaParameterValueSource.None) {
					createParameterBody.Add(string.Format("\tSourceValue = {0},", GeneratorUtilities.GenerateValue(
							parameter.SourceValue, null, parameter.SourceValue.GetType(), 4)));
				}
				Guid referenceSchemaUId = parameter.ReferenceSchemaUId;
				string referenceSchemaName = parameter.ReferenceSchemaName;
				// ReferenceSchemaName is emitted only when the reference UId is empty and a name
				// is given; ReferenceSchemaUId is emitted in every case.
				if (referenceSchemaUId.IsEmpty() && referenceSchemaName.IsNotNullOrEmpty()) {
					createParameterBody.Add($"\tReferenceSchemaName = {GeneratorUtilities.GenerateValue(referenceSchemaName)},");
				}
				createParameterBody.Add("\tReferenceSchemaUId = "+ GeneratorUtilities.GenerateValue(parameter.ReferenceSchemaUId) +
						",");
				createParameterBody.Add("\tIsResult = " +
						GeneratorUtilities.GenerateValue(parameter.IsResult, null, parameter.IsResult.GetType(), 4) + ",");
				createParameterBody.Add("\tIsPerformer = " +
						GeneratorUtilities.GenerateValue(parameter.IsPerformer, null, parameter.IsPerformer.GetType(), 4) + ",");
				createParameterBody.Add("\tIsValueSerializable = " +
						GeneratorUtilities.GenerateValue(parameter.IsValueSerializable, null,
								parameter.IsValueSerializable.GetType(), 4) + ",");
				createParameterBody.Add("\tIsRequired = " +
						GeneratorUtilities.GenerateValue(parameter.IsRequired, null, parameter.IsRequired.GetType(), 4) + ",");
				createParameterBody.Add("\tIsLazy = " +
						GeneratorUtilities.GenerateValue(parameter.IsLazy, null, parameter.IsLazy.GetType(), 4));
				createParameterBody.Add("};");
				// Uses the overload without an override flag and with "virtual
				// ProcessSchemaParameter" as the return type, which makes the method overridable
				// by the first pass in derived schemas.
				protectedMethods.Add(new MethodCollectionItem("Create" + parameter.Name + "Parameter", 
						"virtual " + nameof(ProcessSchemaParameter), string.Empty, false, string.Empty, createParameterBody));
			}
		}

		/// <summary>
		/// All protected schema methods go out in one collection: initialize methods, then
		/// parameter creation methods, then the schema's class methods.
		/// </summary>
		private void WriteSchemaProtectedMethods(GeneratorContext context, SchemaCodeGeneratorResource<ProcessUserTaskSchema> resource,
				ProcessUserTaskSchema processTaskSchema) {
			var protectedMethods = new Collection<CodeGenerator.MethodCollectionItem>();
			AddSchemaInitializeMethods(resource, processTaskSchema, protectedMethods);
			WriteSchemaCreateParametersMethods(processTaskSchema, protectedMethods);
			AddSchemaClassMethods(resource.Item, resource.Item.ParentSchema, protectedMethods);
			WriteMethodCollection(context, GeneratorTokenVisibility.Protected, protectedMethods);
		}

		private void AddSchemaInitializeMethods(SchemaCodeGeneratorResource<ProcessUserTaskSchema> resource,
				ProcessUserTaskSchema processTaskSchema, Collection<CodeGenerator.MethodCollectionItem> protectedMethods) {
			AddInitializeSchemaPropertiesMethod(resource, processTaskSchema, protectedMethods);
			AddInitializeSchemaParametersMethods(processTaskSchema, protectedMethods);
			AddInitializeSchemaLocalizableStringsMethods(processTaskSchema, protectedMethods);
		}

		/// <summary>
		/// Emits the protected InitializeProperties override, which assigns identity, usage type,
		/// edit page UIds, zipped execute body, reference schema UIds and flags.
		/// </summary>
		private void AddInitializeSchemaPropertiesMethod(SchemaCodeGeneratorResource<ProcessUserTaskSchema> resource,
				ProcessUserTaskSchema processTaskSchema, Collection<CodeGenerator.MethodCollectionItem> protectedMethods) {
			var initializePropertiesBody = new Collection<string> {
				"UId = " + GeneratorUtilities.GenerateValue(processTaskSchema.UId) + ";",
				"RealUId = " + GeneratorUtilities.GenerateValue(processTaskSchema.RealUId) + ";",
				"Name = \"" + resource.Name + "\";",
				"CreatedInPackageId = " + GeneratorUtilities.GenerateValue(resource.Item.CreatedInPackageId) + ";"
			};
			var usabilityType = GeneratorUtilities.GeneratePropertyValue(processTaskSchema,
					processTaskSchema.GetType().GetProperty("UsageType"));
			initializePropertiesBody.Add($"UsageType = {usabilityType};");
			initializePropertiesBody.Add(string.Format("ParametersEditPageSchemaUId = {0};",
					GeneratorUtilities.GenerateValue(processTaskSchema.ParametersEditPageSchemaUId)));
			initializePropertiesBody.Add(string.Format("ParametersEditPageSchemaV2UId = {0};",
					GeneratorUtilities.GenerateValue(processTaskSchema.ParametersEditPageSchemaV2UId)));
			initializePropertiesBody.Add(string.Format("DcmParametersEditPageSchemaV2UId = {0};",
					GeneratorUtilities.GenerateValue(processTaskSchema.DcmParametersEditPageSchemaV2UId)));

			// The regex expects the generated value to end with a closing quote preceded by
			// "return <word>;". If it does not match, "return true;" is inserted on a new line
			// just before that last character; for example, a body ending "x = 1;" then ends with
			// "return true;".
			var executeBody = GeneratorUtilities.GeneratePropertyValue(processTaskSchema,
				processTaskSchema.GetType().GetProperty("ExecuteBody"));
			//The user expression should return result. Otherwise, the result of execution can cause an error.
			var regex = new Regex("return\\s+\\w+\\s*;\\s*\"$");
			if (regex.Match(executeBody).Length == 0) {
				executeBody = executeBody.Insert(executeBody.Length - 1, "\nreturn true;");
			}
			// The execute body is stored in the generated code as byte array source for
			// ZipExecuteBody, not as plain text.
			var zippedExecuteBody = GeneratorUtilities.GetByteArrayStringForCodeGeneration(executeBody);
			initializePropertiesBody.Add($"ZipExecuteBody = {zippedExecuteBody};");

			// One ReferenceSchemaUIds.Add line is emitted per reference schema UId, in the
			// schema's order.
			foreach (Guid referenceSchemaUId in processTaskSchema.ReferenceSchemaUIds) {
				initializePropertiesBody.Add("ReferenceSchemaUIds.Add(" + GeneratorUtilities.GenerateValue(referenceSchemaUId)
					+ ");");
			}
			var serializeStringBody = GeneratorUtilities.GeneratePropertyValue(processTaskSchema,
				processTaskSchema.GetType().GetProperty("SerializeToDB"));
			initializePropertiesBody.Add("SerializeToDB = " + serializeStringBody + ";");
			var userTaskBody = GeneratorUtilities.GeneratePropertyValue(processTaskSchema,
				processTaskSchema.GetType().GetProperty(nameof(ProcessUserTaskSchema.IsUserTask)));

			initializePropertiesBody.Add($"{nameof(ProcessUserTaskSchema.IsUserTask)} = {userTaskBody};");
			
			var partialPropertyBody = GeneratorUtilities.GeneratePropertyValue(processTaskSchema,
				processTaskSchema.GetType().GetProperty(nameof(ProcessUserTaskSchema.IsPartial)));
			
			initializePropertiesBody.Add($"{nameof(ProcessUserTaskSchema.IsPartial)} = {partialPropertyBody};");
			
			protectedMethods.Add(new MethodCollectionItem("InitializeProperties", true,
				string.Empty, true, string.Empty, initializePropertiesBody));
		}

		/// <summary>
		/// SetParametersDefInheritance runs first, then each own parameter is added through the
		/// Create&lt;Name&gt;Parameter method emitted by WriteSchemaCreateParametersMethods;
		/// inherited parameters are not added here.
		/// </summary>
		private void AddInitializeSchemaParametersMethods(ProcessUserTaskSchema processTaskSchema,
				Collection<CodeGenerator.MethodCollectionItem> protectedMethods) {
			var initializeParametersBody = new Collection<string> {
				"SetParametersDefInheritance();"
			};
			foreach (ProcessSchemaParameter parameter in processTaskSchema.Parameters) {
				if (parameter.IsInherited) {
					continue;
				}
				initializeParametersBody.Add("Parameters.Add(Create" + parameter.Name + "Parameter());");
			}
			protectedMethods.Add(new MethodCollectionItem("InitializeParameters", true, string.Empty,
				true, string.Empty, initializeParametersBody));
		}

		/// <summary>
		/// Emits the public Clone, GetParentRealUIds, InitializePrimaryInfo and
		/// CreateProcessUserTask methods of the schema class, all in one collection.
		/// </summary>
		private void WriteSchemaPublicMethods(GeneratorContext context,
				SchemaCodeGeneratorResource<ProcessUserTaskSchema> resource, ProcessUserTaskSchema schema) {
			var publicMethods = new Collection<CodeGenerator.MethodCollectionItem>();
			AddCloneSchemaMethod(resource.SchemaName, publicMethods);
			AddGetParentRealUIdsMethod(publicMethods, resource.Item.RealUId);
			AddInitializePrimaryInfoSchemaMethod(publicMethods);
			AddCreateProcessUserTaskSchemaMethod(resource.Name, schema, publicMethods);
			WriteMethodCollection(context, GeneratorTokenVisibility.Public, publicMethods);
		}

		/// <summary>
		/// Two constructors pass their argument straight to the base: one takes the schema manager,
		/// and the other copies from a source schema and serves the generated Clone.
		/// </summary>
		private void WriteSchemaConstructors(GeneratorContext context, string className) {
			var constructors = new Collection<BaseMethodCollectionItem> {
				new BaseMethodCollectionItem($"{nameof(ProcessUserTaskSchemaManager)} " +
						"processUserTaskSchemaManager", true,
						"processUserTaskSchemaManager", new Collection<string>()),
				new BaseMethodCollectionItem($"{nameof(ProcessUserTaskSchema)} source", true, "source",
						new Collection<string>())
			};
			WriteConstructorCollection(context, className, GeneratorTokenVisibility.Public, constructors);
		}

		/// <summary>
		/// Writes nothing unless at least one designer method has an edited body; otherwise it
		/// writes a class deriving from ProcessUserTaskSchemaExtension that holds those methods as
		/// overrides.
		/// </summary>
		private void WriteSchemaExtension(ProcessUserTaskSchema schema, GeneratorContext context,
			Collection<string> excludeDocumentationSection) {
			var schemaMethods = new Collection<MethodCollectionItem>();
			FillPublicProcessSchemaUserTaskMethods(schema, schemaMethods);
			if (!schemaMethods.Any()) {
				return;
			}
			string className = GetSchemaExtensionClassName(schema.Name);
			WriteClassRegion(context, className, GeneratorTokenVisibility.Public);
			WriteClassName(context, className, $"{nameof(ProcessUserTaskSchema)}Extension", false, false, null,
				null, GeneratorTokenVisibility.Public, excludeDocumentationSection);
			WriteMethodCollection(context, GeneratorTokenVisibility.Public, schemaMethods);
		}

		/// <summary>
		/// Adds the standard System, collection, globalization and DorraVex namespaces to the
		/// generated file's usings.
		/// </summary>
		protected override void SpecifyCommonUsingCollection(Collection<string> commonUsingCollection,
			ProcessUserTaskSchema schema) {
			commonUsingCollection.Add(nameof(System));
			commonUsingCollection.Add(typeof(List<>).Namespace);
			commonUsingCollection.Add(typeof(Collection<>).Namespace);
			commonUsingCollection.Add(typeof(System.Globalization.NumberFormatInfo).Namespace);
			commonUsingCollection.Add("DorraVex.Common");
			commonUsingCollection.Add("DorraVex.Core");
			commonUsingCollection.Add("DorraVex.Core.Configuration");
			commonUsingCollection.Add("DorraVex.Core.DB");
			commonUsingCollection.Add("DorraVex.Core.Entities");
			commonUsingCollection.Add("DorraVex.Core.Process");
			// Standalone assembly packages stop here, without the Newtonsoft.Json usings.
			if (GetIsStandaloneAssemblyPackage(schema.PackageUId)) {
				return;
			}
			commonUsingCollection.Add("Newtonsoft.Json");
			commonUsingCollection.Add("Newtonsoft.Json.Linq");
		}

		/// <summary>
		/// The schema class members are written in this order: constructors, protected methods,
		/// then public methods.
		/// </summary>
		protected override void WriteSchemaClassBody(GeneratorContext context, SchemaCodeGeneratorResource<ProcessUserTaskSchema> resource,
				GeneratorTokenVisibility sourceVisibility) {
			ProcessUserTaskSchema schema = resource.Item;
			WriteSchemaConstructors(context, resource.SchemaName);
			WriteSchemaProtectedMethods(context, resource, schema);
			WriteSchemaPublicMethods(context, resource, schema);
		}

		/// <summary>
		/// Appends "Schema" to the file name; a resource named "MyTask" with no explicit file name
		/// yields "MyTaskSchema".
		/// </summary>
		protected override void GenerateSchemaSource(SchemaCodeGeneratorResource<ProcessUserTaskSchema> resource,
				EntityCollection sourceCollection, string sourceFileName = null) {
			string name = sourceFileName ?? resource.Name;
			base.GenerateSchemaSource(resource, sourceCollection, name + "Schema");
		}

		/// <summary>
		/// Only schemas with user-defined code get an extra source record. It is named after the
		/// resource plus the configured output extension, and its "Source" stream holds the user
		/// code.
		/// </summary>
		protected override void GenerateAdditionalSources(SchemaCodeGeneratorResource<ProcessUserTaskSchema> resource,
			EntityCollection sources) {
			ProcessUserTaskSchema schema = resource.Item;
			if (!schema.HasUserDefinedCode) {
				return;
			}
			SysSchemaSource sourceBin = CreateSysSchemaSource(resource);
			sourceBin.Name = resource.Name + SchemaSourceConfiguration.OutputExtension;
			string source = schema.ForceGetUserDefinedCode();
			sourceBin.SetStreamValue("Source", source.ToStream());
			sources.Add(sourceBin);
		}

		/// <summary>
		/// Virtual hook, so a derived generator can replace how the two property-data method bodies
		/// are built.
		/// </summary>
		protected virtual void WriteReadAndWritePropertiesDataMethodsBody(ProcessUserTaskSchema schema,
				Collection<string> applyMetaDataMethodBody, Collection<string> writePropertiesDataMethodBody) {
			_processGenerator.GenerateMethodsApplyAndWritePropertyValues(
					schema, applyMetaDataMethodBody, writePropertiesDataMethodBody);
		}

		/// <summary>
		/// For example, "MyTask" becomes "MyTaskSchemaExtension"; WriteSchemaExtension uses this
		/// name for the class it writes.
		/// </summary>
		internal static string GetSchemaExtensionClassName(string schemaName) {
			return schemaName + "SchemaExtension";
		}

		/// <summary>
		/// Builds the companion partial class as text: a partial class named after the schema with
		/// no parent. It holds InternalExecute and the user methods unless the schema is partial,
		/// followed by the extension class.
		/// </summary>
		internal string WritePartialClassWithUserDefineCode(SchemaCodeGeneratorResource<ProcessUserTaskSchema> resource) {
			var builder = new StringBuilder();
			GenerateSourceCode(resource, new System.IO.StringWriter(builder),
				(generatorResource, context, visibility) => {
				Collection<string> excludeDocumentationSection = GetExcludeDocumentationSection();
				ProcessUserTaskSchema schema = resource.Item;
				WriteClassRegion(context, schema.Name, GeneratorTokenVisibility.Public);
				WriteClassName(context, schema.Name, null, true, false, null, null, GeneratorTokenVisibility.Public,
					excludeDocumentationSection);
				var tempMethodCollection = new Collection<CodeGenerator.MethodCollectionItem>();
				if (!schema.IsPartial) {
					WriteInternalExecuteMethod(context, schema);
					FillPublicProcessUserTaskMethods(schema, tempMethodCollection);
					WriteMethodCollection(context, GeneratorTokenVisibility.Public, tempMethodCollection);
				}
				WriteSchemaExtension(schema, context, excludeDocumentationSection);
			});
			return builder.ToString();
		}

		/// <summary>
		/// Entry point for one schema. The base output is written only when the flag is off; the
		/// extension class and the task class are then written into the same context in every case.
		/// </summary>
		public override void WriteSchemaSourceInContext(SchemaCodeGeneratorResource<ProcessUserTaskSchema> resource,
			GeneratorContext context, GeneratorTokenVisibility sourceVisibility) {
			if (!FeatureUseProcessUserTaskSchemaFromMetaData) {
				base.WriteSchemaSourceInContext(resource, context, sourceVisibility);
			}
			WriteSchemaExtension(resource.Item, context, GetExcludeDocumentationSection());
			WriteProcessTaskCode(context, resource);
		}

		#endregion

	}

}
