/*
 * Abstract base that turns one schema of type TSchema into C# source text and stores it in
 * SysSchemaSource entities. GenerateSources builds the entity collection, and GenerateSourceCode
 * opens the namespace and writes the sorted using list. It then passes the shared GeneratorContext
 * to WriteSchemaSourceInContext, which writes the class region, documentation, attributes, class
 * header and a body supplied by the derived class. The protected Add… helpers fill method and
 * property collections with generated statements that recreate the schema's methods, usings and
 * localizable strings. The source configuration, package type provider and process schema manager
 * are created on first use and then reused.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using DorraVex.Common;
using DorraVex.Core.Configuration;
using DorraVex.Core.DI;
using DorraVex.Core.Entities;
using DorraVex.Core.Packages;
using DorraVex.Core.Process;

namespace DorraVex.Core.CodeGeneration
{

	/// <summary>
	/// Класс, выполняющий генерацию кода для работы схемы.
	/// </summary>
	/// <typeparam name="TSchema">Тип схемы, функции которой генерируются.</typeparam>
	public abstract class SchemaCodeGenerator<TSchema> : CodeGenerator where TSchema : Schema, ISchemaManagerSchema<TSchema>
	{

		#region Constants: Protected

		protected const string StringEmpty = "";

		#endregion

		#region Fields: Private

		/// <summary>
		/// Backing field for SchemaSourceConfiguration; it stays null until first read, when
		/// CreateSchemaSourceConfiguration fills it.
		/// </summary>
		private SchemaCodeGeneratorSourceConfiguration<TSchema> _schemaSourceConfiguration;

		/// <summary>
		/// Провайдер типов пакетов.
		/// </summary>
		private IPackageTypeProvider _packageTypeProvider;

		/// <summary>
		/// Both fields are set only by the constructor and exposed read-only through UserConnection
		/// and Namespace.
		/// </summary>
		private readonly UserConnection _userConnection;
		private readonly string _namespace;

		/// <summary>
		/// Менеджер схем бизнес-процесов.
		/// </summary>
		private ProcessSchemaManager _processSchemaManager;

		/// <summary>
		/// Список пространств имен, которые нежелательно включать в генерацию.
		/// </summary>
		private readonly string[] _skippedNamespaces = {
			"System.Runtime.Remoting",
			"DorraVex.UI.WebControls"
		};

		#endregion

		#region Constructors: Protected

		protected SchemaCodeGenerator(UserConnection userConnection, string namespaceName) {
			_userConnection = userConnection;
			_namespace = namespaceName;
		}

		#endregion

		#region Properties: Protected

		/// <summary>
		/// Конфигурация настроек генерации исходников.
		/// </summary>
		protected SchemaCodeGeneratorSourceConfiguration<TSchema> SchemaSourceConfiguration {
			get {
				// The configuration is created once and reused. As a result, entries that
				// SpecifyCommonUsingCollection adds on each GetUsingCollection call stay in the
				// same CommonUsingCollection across resources generated by this instance.
				return _schemaSourceConfiguration ?? (_schemaSourceConfiguration = CreateSchemaSourceConfiguration());
			}
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Добавляет в коллекцию свойства стандартный инициализирующий метод.
		/// </summary>
		/// <param name="schema">Схема, функции которой генерируются.</param>
		/// <param name="parentSchema">Родителькая схема.</param>
		/// <param name="methodCollection">Коллекция функций.</param>
		private void AddInitializeMethodsMethod(TSchema schema, TSchema parentSchema,
				Collection<MethodCollectionItem> methodCollection) {
			// SetMethodsDefInheritance is emitted first, so the inherited definitions are in place
			// before the own references and methods are added.
			var methodBody = new Collection<string> {
				"SetMethodsDefInheritance();"
			};
			foreach (var schemaReference in schema.Methods.References) {
				// Only references whose path the parent lacks are emitted. For example, if the
				// schema references paths p1 and p2 and the parent already has p1, only a line for
				// p2 is generated.
				if (parentSchema.Methods.References.FindByPath(schemaReference.Path) == null) {
					methodBody.Add("Methods.References.Add(\"" + schemaReference.Name + "\", \"" + schemaReference.Path + "\");");
				}
			}
			foreach (SchemaMethod method in schema.Methods) {
				// Inherited methods are not re-added here, because the parent's InitializeMethods
				// already creates them. Each own method gets a Create{Name}Method factory from
				// AddSchemaClassMethods.
				if (!method.IsInherited) {
					methodBody.Add("Methods.Add(Create" + method.Name + "Method());");
				}
			}
			methodCollection.Add(new MethodCollectionItem("InitializeMethods", true, string.Empty, true,
				string.Empty, methodBody));
		}

		/// <summary>
		/// Добавляет в коллекцию свойства стандартный инициализирующий метод для локализации.
		/// </summary>
		/// <param name="schema">Схема, функции которой генерируются.</param>
		/// <param name="methodCollection">Коллекция функций.</param>
		private void AddInitializeUsingsMethod(TSchema schema,
				Collection<MethodCollectionItem> methodCollection) {
			var methodBody = new Collection<string>();
			// With no usings, no InitializeUsings override is generated at all, so the parent's
			// version is left as is.
			if  (schema.Usings.Count == 0) {
				return;
			}
			foreach (SchemaUsing schemaUsing in schema.Usings) {
				// Each using becomes one object initializer. Guid values go through GenerateValue
				// so they appear as C# expressions rather than raw text.
				methodBody.AddRange(new Collection<string> {
					$"Usings.Add(new SchemaUsing() {{",
					$"\tUId = {schemaUsing.UId.GenerateValue()},",
					$"\tName = \"{schemaUsing.Name}\",",
					$"\tAlias = \"{schemaUsing.Alias}\",",
					$"\tCreatedInPackageId = {schemaUsing.CreatedInPackageId.GenerateValue()}",
					"});"
				});
			}
			methodCollection.Add(new MethodCollectionItem("InitializeUsings", true, string.Empty, false,
				string.Empty, methodBody));
		}

		/// <summary>
		/// Добавляет свойство для объявления строковой переменной локализации.
		/// </summary>
		/// <param name="publicProperties">Описатели свойств.</param>
		/// <param name="localizableString">Строковая константа локализации.</param>
		/// <param name="isOverride">Признак переопределения свойства.</param>
		private void AddLocalizableStringProperty(Collection<PropertyCollectionItem> publicProperties,
				SchemaLocalizableString localizableString, bool isOverride = false) {
			// The backing field name is an underscore plus the string's name converted by
			// ToLowerCamelCase. The same name is used both in the getter text and in the
			// FieldToken that declares the field.
			string variableName = "_" + localizableString.Name.ToLowerCamelCase();
			LocalizableString value = localizableString.Value;
			// The generated getter creates the LocalizableString on first access from Storage, the
			// schema's resource manager name and the value's ResourceItemName, then returns the
			// cached instance.
			publicProperties.Add(new PropertyCollectionItem(localizableString.Name, "LocalizableString", isOverride,
				new Collection<string> {
					string.Format("return {0} ?? ({0} = new LocalizableString(Storage, {1}, \"{2}\"));", variableName,
						$"{nameof(Schema)}.GetResourceManagerName()", value.ResourceItemName)
				}, new FieldToken(variableName, "LocalizableString")));
		}

		/// <summary>
		/// Проверить, нужно ли пропускать данное пространство имен.
		/// </summary>
		private bool SkipNamespace(string namespaceName) {
			// Both conditions must hold: outside NetStandardCompatibilityMode every namespace is
			// kept, even one listed in _skippedNamespaces.
			return GlobalAppSettings.NetStandardCompatibilityMode &&
				_skippedNamespaces.Contains(namespaceName);
		}

		/// <summary>
		/// Функция реализует алгоритм генерации исходников.
		/// </summary>
		/// <param name="resource">Текущий ресурс. Модифицируется во время процесса.</param>
		/// <param name="sourceFileName">Имя файла исходников.</param>
		/// <returns>Объект исходников.</returns>
		private SysSchemaSource GenerateSourceCode(SchemaCodeGeneratorResource<TSchema> resource, string sourceFileName) {
			var result = CreateSysSchemaSource(resource);
			// An explicit file name wins; otherwise the resource name is used. With resource name
			// "Account", no file name and the default configuration, the result name is
			// "Account.cs".
			var outFileName = string.IsNullOrEmpty(sourceFileName) ? resource.Name : sourceFileName;
			result.Name = outFileName + SchemaSourceConfiguration.OutputExtension;
			using (var ms = new MemoryStream()) {
				using (var writer = new StreamWriter(ms, Encoding.UTF8)) {
					// The inner GenerateSourceCode flushes the writer before returning, so the
					// memory stream already holds the full text when it is stored into the
					// "Source" column on the next line.
					GenerateSourceCode(resource, writer, WriteSchemaSourceInContext);
					result.SetStreamValue("Source", ms);
					ms.Flush();
				}
			}
			return result;
		}

		/// <summary>
		/// Формира список используемых пространств имен по умолчанию, а также пространств имен, добавляемых через SchemaUsing.
		/// </summary>
		/// <param name="resource">Ресурс, для которого формируется список пространств имен.</param>
		/// <returns>Список используемых пространств имен.</returns>
		private List<string> GetUsingCollection(SchemaCodeGeneratorResource<TSchema> resource) {
			var list = new List<string>();
			// The derived class adds its default namespaces to the shared configuration collection
			// first. The IndexOf check below drops duplicates, including those left by earlier
			// calls.
			SpecifyCommonUsingCollection(SchemaSourceConfiguration.CommonUsingCollection, resource.Item);
			foreach (string commonUsing in SchemaSourceConfiguration.CommonUsingCollection) {
				// Skipped namespaces are dropped here, and each name is added only once.
				if (!SkipNamespace(commonUsing) && list.IndexOf(commonUsing) == -1) {
					list.Add(commonUsing);
				}
			}
			foreach (SchemaUsing schemaUsing in resource.Item.Usings) {
				// Schema usings come after the common ones. The name is joined with its alias
				// through " = ", which produces an alias directive when an alias is set.
				if (!SkipNamespace(schemaUsing.Name) && !list.Contains(schemaUsing.Name)) {
					list.Add(new[] {schemaUsing.Alias, schemaUsing.Name}.ConcatIfNotEmpty(" = "));
				}
			}
			// Order here does not matter, because GenerateSourceCode sorts the list before writing
			// it.
			return list;
		}

		private void AddDocumentationSection(Collection<string> section, string sectionName, string documentation) {
			// A null or empty text adds nothing, so an absent summary or remarks produces no tags.
			if (!string.IsNullOrEmpty(documentation)) {
				// A final period is appended if missing, and each '\n'-separated line gets its own
				// "/// " prefix. For example, "Saves data" yields the lines "/// <summary>", "///
				// Saves data." and "/// </summary>".
				if (!documentation.EndsWith(".")) {
					documentation += ".";
				}
				section.Add("/// <" + sectionName + ">");
				foreach (string documentationString in documentation.Split('\n')) {
					section.Add("/// " + documentationString);
				}
				section.Add("/// </" + sectionName + ">");
			}
		}

		/// <summary>
		/// Корректирует код метода с учетом его совместимости .NET Standard.
		/// </summary>
		/// <param name="methodName">Имя метода.</param>
		/// <param name="methodBody">Код метода.</param>
		/// <param name="schemaName">Имя схемы, для которой сгенерирован метод.</param>
		/// <returns>Код метода.</returns>
		protected Collection<string> WrapInNetStandardCompatibleCode(string methodName,
				Collection<string> methodBody, string schemaName) {
			if (!IsNetStandardIncompatible) {
				// When the flag is off, the same collection instance is returned unchanged.
				return methodBody;
			}
			// The body is compiled only outside NETSTANDARD. Under .NET Standard the method still
			// exists but throws NotImplementedException naming the method and schema.
			var result = new Collection<string>{ "#if !NETSTANDARD" };
			result.AddRange(methodBody);
			result.Add("#else");
			result.Add("throw new NotImplementedException(\"Method '" + methodName +
				"' in '" + schemaName + "' is currently not supported on .NET Standard.\");");
			result.Add("#endif");
			return result;
		}

		private protected bool GetIsStandaloneAssemblyPackage(Guid packageUId) {
			// True only when standalone assemblies are allowed in settings and the package
			// provider reports the package as an Assembly package. The first call resolves
			// PackageTypeProvider from the container.
			return GlobalAppSettings.AllowStandaloneAssembly &&			
				PackageTypeProvider.GetPackageType(packageUId) == PackageType.Assembly;
		}
		#endregion

		#region Methods: Protected

		/// <summary>
		/// Создает конфигурацию настройек генерации исходников.
		/// </summary>		
		/// <returns>Конфигурация настроек генерации исходников.</returns>
		protected virtual SchemaCodeGeneratorSourceConfiguration<TSchema> CreateSchemaSourceConfiguration() {
			// The default output extension is ".cs"; derived generators can override this to
			// change it or to add common usings.
			return new SchemaCodeGeneratorSourceConfiguration<TSchema> {
				OutputExtension = ".cs"
			};
		}

		protected virtual void WriteSchemaClassName(GeneratorContext context, SchemaCodeGeneratorResource<TSchema> resource,
				GeneratorTokenVisibility sourceVisibility) {
			// The class is named SchemaName (Name plus "Schema") and derives from
			// ParentSchemaFullName (ParentFullName plus "Schema"). No documentation lines are
			// passed here, because WriteSchemaClassDocumentation writes them separately.
			WriteClassName(context, resource.SchemaName, resource.ParentSchemaFullName, false, resource.IsGeneric,
				resource.GenericTypeParameter, resource.GenericConstraint, sourceVisibility, null);
		}

		/// <summary>
		/// Empty hook; derived generators override it to emit attributes just before the class
		/// header.
		/// </summary>
		protected virtual void WriteSchemaClassAttributes(GeneratorContext context, TSchema schema) {
		}

		/// <summary>
		/// Empty hook; GenerateSources calls it after the main source so derived generators can add
		/// extra SysSchemaSource entities to the same collection.
		/// </summary>
		protected virtual void GenerateAdditionalSources(SchemaCodeGeneratorResource<TSchema> resource, EntityCollection sources) {
		}

		/// <summary>
		/// Добавляет в коллекцию метода инициализации методы локализации.
		/// </summary>
		/// <param name="schema">Схема, функции которой генерируются.</param>
		/// <param name="methodCollection">Коллекция функций.</param>
		protected virtual void AddOverrideSchemaLocalizableStringsMethods(TSchema schema,
				Collection<MethodCollectionItem> methodCollection) {
		}

		/// <summary>
		/// Функция добавляет в коллекцию свойство кода функцию схемы.
		/// </summary>
		/// <param name="protectedMethodCollection">Коллекция функций.</param>
		/// <param name="publicMethodCollection">Коллекция публичных функций.</param>
		/// <param name="method">Функция схемы.</param>
		protected virtual void AddSchemaMethod(Collection<MethodCollectionItem> protectedMethodCollection,
				Collection<MethodCollectionItem> publicMethodCollection, SchemaMethod method) {
			// An inherited method that is not overridden already exists in the base class, so
			// nothing is written for it.
			if (method.IsInherited && !method.IsOverride) {
				return;
			}
			Collection<string> resultBody = WrapInNetStandardCompatibleCode(method.Name, new Collection<string> { method.Body },
				method.ParentMetaSchema?.Name);
			// A custom method is added as its raw body only, without a generated signature.
			if (method.IsCustom) {
				var item = new MethodCollectionItem(resultBody);
				publicMethodCollection.Add(item);
				return;
			}
			// An inherited method is always written as an override, as is one flagged IsOverride.
			var isOverride = method.IsInherited || method.IsOverride;
			var methodItem = new MethodCollectionItem(method.Name, isOverride, method.ResultValueTypeName, method.Arguments.ToString(), false,
				string.Empty, resultBody);
			publicMethodCollection.Add(methodItem);
		}

		/// <summary>
		/// Записывает код документации класса схемы.
		/// </summary>
		/// <param name="context">Контекст генератора.</param>
		/// <param name="resource">Текущий ресурс генерации кода.</param>
		protected void WriteSchemaClassDocumentation(GeneratorContext context,
				SchemaCodeGeneratorResource<TSchema> resource) {
			context.WriteToken(new DocumentationToken(GetExcludeDocumentationSection()));
		}

		/// <summary>
		/// Either section may be null or empty; then that section contributes no lines, and both
		/// empty give an empty collection.
		/// </summary>
		protected Collection<string> GetDocumentationSection(string summary, string remarks = null) {
			var result = new Collection<string>();
			AddDocumentationSection(result, "summary", summary);
			AddDocumentationSection(result, "remarks", remarks);
			return result;
		}

		/// <summary>
		/// Добавляет в коллекцию метода инициализации методы локализации.
		/// </summary>
		/// <param name="schema">Схема, функции которой генерируются.</param>
		/// <param name="methodCollection">Коллекция функций.</param>
		protected void AddInitializeSchemaLocalizableStringsMethods(TSchema schema,
				Collection<MethodCollectionItem> methodCollection) {
			if (schema.LocalizableStrings.Count == 0) {
				// With no localizable strings, neither InitializeLocalizableStrings nor the
				// override hook nor any factory is generated.
				return;
			}
			var methodBody = new Collection<string> {
				"SetLocalizableStringsDefInheritance();",
			};
			foreach (SchemaLocalizableString localizableString in schema.LocalizableStrings) {
				if (!localizableString.IsInherited) {
					methodBody.Add("LocalizableStrings.Add(Create" + localizableString.Name
						+ "LocalizableString());");
				}
			}
			methodCollection.Add(new MethodCollectionItem("InitializeLocalizableStrings", true,
				string.Empty, true, string.Empty, methodBody));

			// The hook runs after InitializeLocalizableStrings is added and before the per-string
			// factories, which fixes the order of the generated members.
			AddOverrideSchemaLocalizableStringsMethods(schema, methodCollection);

			foreach (SchemaLocalizableString localizableString in schema.LocalizableStrings) {
				// Each non-inherited string gets a Create{Name}LocalizableString factory.
				// InitializeLocalizableStrings above calls this factory, so the two loops must
				// select the same strings.
				if (!localizableString.IsInherited) {
					var localizableStringMethodBody = new Collection<string> {
						"SchemaLocalizableString localizableString = new SchemaLocalizableString() {",
						"\tUId = " + localizableString.UId.GenerateValue() + ",",
						"\tName = \"" + localizableString.Name + "\",",
						"\tCreatedInPackageId = " + localizableString.CreatedInPackageId.GenerateValue() + ",",
						"\tCreatedInSchemaUId = " + localizableString.CreatedInSchemaUId.GenerateValue() + ",",
						"\tModifiedInSchemaUId = " + localizableString.ModifiedInSchemaUId.GenerateValue(),
						"};",
						"return localizableString;"
					};
					methodCollection.Add(new MethodCollectionItem(
						"Create" + localizableString.Name + "LocalizableString", "SchemaLocalizableString",
						string.Empty, false, string.Empty, localizableStringMethodBody));
				}
			}
		}

		/// <summary>
		/// Добавляет в коллекцию свойства стандартный инициализирующий метод для локализации.
		/// </summary>
		/// <param name="methodCollection">Коллекция функций.</param>
		/// <param name="realUId">Уникальный идентификатор объекта.</param>
		protected void AddGetParentRealUIdsMethod(Collection<MethodCollectionItem> methodCollection,
				Guid realUId) {
			var methodBody = new Collection<string> {
				string.Format("realUIds.Add({0});", realUId.GenerateValue())
			};
			// The generated override adds this object's real UId to the collection passed in by
			// the caller.
			methodCollection.Add(new MethodCollectionItem("GetParentRealUIds", true, "Collection<Guid> realUIds", true, "realUIds", methodBody));
		}

		/// <summary>
		/// Функция добавляет в коллекцию свойства схемы представления.
		/// </summary>
		/// <param name="schema">Текущая схема.</param>
		/// <param name="propertyCollection">Коллекция свойств.</param>
		protected void AddSchemaLocalizableStringsAsProperties(TSchema schema,
			Collection<PropertyCollectionItem> propertyCollection) {
			SchemaLocalizableStringCollection localizableStringCollection = schema.LocalizableStrings;
			if (localizableStringCollection.Count == 0) {
				return;
			}
			// This loop changes the schema itself. A string whose UId the parent also has is
			// marked as inherited before properties are generated, and the flag stays on the
			// schema afterwards.
			foreach (SchemaLocalizableString schemaLocalizableString in localizableStringCollection) {
				if (!schemaLocalizableString.IsInherited && schema.ParentSchema != null &&
						schema.ParentSchema.LocalizableStrings.FindByUId(schemaLocalizableString.UId) != null) {
					schemaLocalizableString.IsInherited = true;
				}
			}
			foreach (SchemaLocalizableString schemaLocalizableString in localizableStringCollection) {
				// A string of its own becomes a property, which is an override when it is flagged
				// IsOverride. An inherited string produces a property only when it is overridden,
				// and then always as an override.
				if (!schemaLocalizableString.IsInherited) {
					AddLocalizableStringProperty(propertyCollection, schemaLocalizableString,
						schemaLocalizableString.IsOverride);
				} else if (schemaLocalizableString.IsOverride) {
					AddLocalizableStringProperty(propertyCollection, schemaLocalizableString,
						schemaLocalizableString.IsOverride);
				}
			}
		}

		/// <summary>
		/// Функция добавляет в коллекцию код свойства схемы страницы.
		/// </summary>
		/// <param name="schema">Текущая схема.</param>
		/// <param name="parentSchema">Родительная схема.</param>
		/// <param name="methodCollection">Коллекция методов.</param>
		protected void AddSchemaClassMethods(TSchema schema, TSchema parentSchema, Collection<MethodCollectionItem> methodCollection) {
			// The initializer methods are added before the Create…Method factories, so the
			// generated class lists them first.
			AddInitializeMethodsMethod(schema, parentSchema, methodCollection);
			AddInitializeUsingsMethod(schema, methodCollection);
			foreach (SchemaMethod method in schema.Methods) {
				// An overridden inherited method starts from the base factory's result. It then
				// adds only the references the parent method lacks and replaces the body only when
				// the new body is not empty, so an empty body keeps the base one.
				if (method.IsInherited && method.IsOverride) {
					SchemaMethod parentMethod = parentSchema.Methods.FindByUId(method.UId);
					var methodBody = new Collection<string> {
						"SchemaMethod method = base.Create" + method.Name + "Method();",
						"method.IsOverride = true;"
					};
					foreach (CodeCompilerReference schemaReference in method.References) {
						if (parentMethod.References.FindByPath(schemaReference.Path) == null) {
							methodBody.Add("method.References.Add(\"" + schemaReference.Name + "\", \""
								+ schemaReference.Path + "\");");
						}
					}
					if (!string.IsNullOrEmpty(method.Body)) {
						// The body text is encoded as a byte-array expression by
						// GeneratorUtilities and assigned to ZipBody in the generated code.
						string bodyGenerated = GeneratorUtilities.GetByteArrayStringForCodeGeneration(method.Body);
						methodBody.Add("method.ZipBody = " + bodyGenerated + ";");
					}
					methodBody.Add("return method;");
					methodCollection.Add(new MethodCollectionItem("Create" + method.Name + "Method", true, "SchemaMethod",
						string.Empty, false, string.Empty, methodBody));
				}
			}
			foreach (SchemaMethod method in schema.Methods) {
				if (!method.IsInherited) {
					// The initializer's last line has no comma. Each optional property below first
					// appends a comma to the current last line.
					var methodBody = new Collection<string> {
						"SchemaMethod method = new SchemaMethod() {",
						"\tUId = " + method.UId.GenerateValue() + ",",
						"\tName = \"" + method.Name + "\",",
						"\tCreatedInSchemaUId = " + method.CreatedInSchemaUId.GenerateValue() + ",",
						"\tCreatedInPackageId = " + method.CreatedInPackageId.GenerateValue()
					};
					if (!string.IsNullOrEmpty(method.ResultValueTypeName)) {
						// For example, with ResultValueTypeName "bool" and IsOverride set, the
						// CreatedInPackageId line and the ResultValueTypeName line each gain a
						// comma, and "IsOverride = true" ends the initializer.
						methodBody[methodBody.Count - 1] = methodBody[methodBody.Count - 1] + ",";
						methodBody.Add("\tResultValueTypeName = \"" + method.ResultValueTypeName + "\"");
					}
					if (method.IsOverride) {
						methodBody[methodBody.Count - 1] = methodBody[methodBody.Count - 1] + ",";
						methodBody.Add("\tIsOverride = true");
					}
					if (method.IsCustom) {
						methodBody[methodBody.Count - 1] = methodBody[methodBody.Count - 1] + ",";
						methodBody.Add("\tIsCustom = true");
					}
					methodBody.Add("};");
					// Each argument becomes its own Arguments.Add initializer. The Direction value
					// is written as a member of DorraVex.Common.ParameterDirection.
					foreach (SchemaMethodArgument argument in method.Arguments) {
						methodBody.Add("method.Arguments.Add(new SchemaMethodArgument() {");
						methodBody.Add("\tUId = " + argument.UId.GenerateValue() + ",");
						methodBody.Add("\tName = \"" + argument.Name + "\",");
						methodBody.Add("\tCreatedInSchemaUId = " + argument.CreatedInSchemaUId.GenerateValue() + ",");
						methodBody.Add("\tModifiedInSchemaUId = " + argument.ModifiedInSchemaUId.GenerateValue() + ",");
						methodBody.Add($"\tDirection = DorraVex.Common.ParameterDirection.{argument.Direction},");
						methodBody.Add("\tValueTypeName = \"" + argument.ValueTypeName + "\",");
						methodBody.Add("\tCreatedInPackageId = " + method.CreatedInPackageId.GenerateValue());
						// IsParams uses the same comma technique, so the argument initializer also
						// ends without a comma.
						if (argument.IsParams) {
							methodBody[methodBody.Count - 1] = methodBody[methodBody.Count - 1] + ",";
							methodBody.Add("\tIsParams = true");
						}
						methodBody.Add("});");
					}
					foreach (CodeCompilerReference schemaReference in method.References) {
						methodBody.Add("method.References.Add(\"" + schemaReference.Name + "\", \""
							+ schemaReference.Path + "\");");
					}
					// A null or empty body is encoded as an empty string, so a method of its own
					// always gets ZipBody set, unlike the override branch.
					string body = string.IsNullOrEmpty(method.Body) ? string.Empty : method.Body;
					string bodyGenerated = GeneratorUtilities.GetByteArrayStringForCodeGeneration(body);
					methodBody.Add("method.ZipBody = " + bodyGenerated + ";");
					methodBody.Add("return method;");
					methodCollection.Add(new MethodCollectionItem("Create" + method.Name + "Method", "SchemaMethod",
						string.Empty, false, string.Empty, methodBody));
				}
			}
		}

		/// <summary>
		/// Функция добавляет в коллекцию свойства схемы страницы.
		/// </summary>
		/// <param name="schema">Текущая схема.</param>
		/// <param name="parentSchema">Родительная схема.</param>
		/// <param name="protectedMethodCollection">Коллекция защищенных методов.</param>
		/// <param name="publicMethodCollection">Коллекция публичных методов.</param>
		protected virtual void AddSchemaMethods(TSchema schema, TSchema parentSchema,
				Collection<MethodCollectionItem> protectedMethodCollection,
				Collection<MethodCollectionItem> publicMethodCollection) {
			foreach (SchemaMethod method in schema.Methods) {
				// Each method goes to AddSchemaMethod, which decides whether and how the method is
				// written.
				AddSchemaMethod(protectedMethodCollection, publicMethodCollection, method);
			}
		}

		/// <summary>
		/// Функция выполняет генерацию ресурса для работы с внутренним процессом.
		/// </summary>
		/// <param name="schema">Процесс, для которого необходимо выполнить генерацию.</param>
		/// <param name="context">Контекст генерации.</param>
		protected virtual void WriteInternalProcessSchemaInContext(ProcessBasedSchema schema, GeneratorContext context) {
			ProcessSchemaGenerator generator =
				schema.SchemaManager.GetProcessSchemaGenerator(UserConnection);
			string parentSchemaName, parentSchemaFullName;
			// When the events process has no parent, or its parent is the default process schema,
			// the embedded default schema is used instead. Its full name is taken from the
			// namespace of its CLR type rather than from Namespace.
			if (schema.EventsProcessSchema.ParentSchema == null ||
					schema.EventsProcessSchema.ParentSchema.UId.Equals(ProcessSchemaManager.DefSchema.UId)) {
				parentSchemaName = UserConnection.ProcessSchemaManager.DefEmbeddedProcessSchema.Name;
				parentSchemaFullName = UserConnection.ProcessSchemaManager.DefEmbeddedProcessSchema.GetType().Namespace +
					"." + parentSchemaName;
			} else {
				parentSchemaName = schema.EventsProcessSchema.ParentSchema.Name;
				// Any other parent is assumed to be generated into this generator's Namespace.
				parentSchemaFullName =
					Namespace + "." + schema.EventsProcessSchema.ParentSchema.Name;
			}
			// The process class is written into the caller's open context with public visibility,
			// so it becomes part of the same source file.
			generator.WriteSchemaSourceInContext(new SchemaCodeGeneratorResource<ProcessSchema> {
					Item = schema.EventsProcessSchema,
					Name = schema.EventsProcessSchema.Name,
					ParentName = parentSchemaName,
					ParentFullName = parentSchemaFullName
				}, context, GeneratorTokenVisibility.Public);
		}

		/// <summary>
		/// Выполняет генерацию исходников ресурса для схемы.
		/// </summary>
		/// <param name="resource">Ресурс, в котором будет храниться сгенерированный исходный код.</param>
		/// <param name="sourceCollection">Коллекция схемных записей.</param>
		/// <param name="sourceFileName">Имя файла исходников.</param>
		protected virtual void GenerateSchemaSource(SchemaCodeGeneratorResource<TSchema> resource,
				EntityCollection sourceCollection, string sourceFileName = null) {
			SysSchemaSource schemaSource = GenerateSourceCode(resource, sourceFileName);
			// A null result is not added, so the collection may stay empty.
			if (schemaSource != null) {
				sourceCollection.Add(schemaSource);
			}
		}

		/// <summary>
		/// Создает схемную запись для указанного схемного ресурса.
		/// </summary>
		/// <param name="resource">Схемный ресурс.</param>
		/// <returns>Схемная запись для указанного схемного ресурса.</returns>
		protected virtual SysSchemaSource CreateSysSchemaSource(SchemaCodeGeneratorResource<TSchema> resource) {
			// The new entity is tied to the schema only through resource.SchemaId; Name and the
			// Source stream are filled in by the caller.
			return new SysSchemaSource(UserConnection) { SysSchemaId = resource.SchemaId };
		}

		internal static EntityCollection CreateSourcesEntityCollection(UserConnection userConnection) {
			// Entities are of the "SysSchemaSource" schema taken from "SystemEntitySchemaManager".
			return new EntityCollection(userConnection, "SysSchemaSource", "SystemEntitySchemaManager");
		}

		#endregion

		#region Methods: Internal

		internal void GenerateSourceCode(SchemaCodeGeneratorResource<TSchema> resource, TextWriter streamWriter,
				Action<SchemaCodeGeneratorResource<TSchema>, GeneratorContext, GeneratorTokenVisibility> action) {
			List<string> namespaces = GetUsingCollection(resource);
			GeneratorContext generatorContext = new GeneratorContext(streamWriter);
			// The namespace token is opened before the usings, so the usings are written inside
			// it.
			WriteNamespace(generatorContext, Namespace);
			// The list is sorted with the default string comparer.
			namespaces.Sort();
			WriteUsingCollection(generatorContext, namespaces);
			// The action writes the class itself. Passing WriteSchemaSourceInContext is the
			// default, but callers may pass another writer.
			action(resource, generatorContext, GeneratorTokenVisibility.Public);
			// All open tokens down to level 0 are closed, which writes the closing braces of the
			// class and namespace. The writer is then flushed so the underlying stream holds the
			// complete text.
			generatorContext.CloseOpenedTokens(0);
			generatorContext.Writer.Flush();
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Выполняет генерацию исходников ресурса для схемы.
		/// </summary>
		/// <param name="resource">Ресурс, в котором будет храниться сгенерированный исходный код.</param>
		public virtual EntityCollection GenerateSources(SchemaCodeGeneratorResource<TSchema> resource) {
			TSchema parentSchema = default;
			// Only resources whose manager is named "ProcessSchemaManager" take part in the parent
			// swap below; for others parentSchema stays null.
			bool isProcessManager = resource.Item.Manager.Name == "ProcessSchemaManager";
			if (isProcessManager) {
				parentSchema = resource.Item.ParentSchema;
				var defSchema = ((SchemaManager<TSchema>)resource.Item.Manager).DefSchema;
				// A process whose parent differs from the manager's DefSchema is given DefSchema
				// as parent while its sources are generated.
				if (parentSchema != null && defSchema != null && parentSchema.UId != defSchema.UId) {
					resource.Item.ParentSchema = defSchema;
				}
			}
			var schemaSources = CreateSourcesEntityCollection(UserConnection);
			GenerateSchemaSource(resource, schemaSources, resource.SourceName);
			GenerateAdditionalSources(resource, schemaSources);
			// The original parent is put back after generation. When the parent already was
			// DefSchema, the same value is simply reassigned.
			if (parentSchema != null) {
				resource.Item.ParentSchema = parentSchema;
			}
			return schemaSources;
		}

		public virtual void WriteSchemaSourceInContext(SchemaCodeGeneratorResource<TSchema> resource,
				GeneratorContext context, GeneratorTokenVisibility sourceVisibility) {
			// The steps run in a fixed order: region, documentation, attributes, class header,
			// then body. Overrides of the hooks rely on this order to place their output.
			WriteClassRegion(context, resource.SchemaName, sourceVisibility);
			WriteSchemaClassDocumentation(context, resource);
			WriteSchemaClassAttributes(context, resource.Item);
			WriteSchemaClassName(context, resource, sourceVisibility);
			WriteSchemaClassBody(context, resource, sourceVisibility);
		}

		/// <summary>
		/// Функция записывает в контекст генерации кода общий код класса схемы.
		/// </summary>
		/// <param name="context">Контекст генератора.</param>
		/// <param name="resource">Текущий ресурс генерации кода.</param>
		/// <param name="sourceVisibility">Видимость записываемого блока.</param>
		protected abstract void WriteSchemaClassBody(GeneratorContext context,
			SchemaCodeGeneratorResource<TSchema> resource, GeneratorTokenVisibility sourceVisibility);

		/// <summary>
		/// The derived class fills the shared default using list for the given schema. It is called
		/// on every GetUsingCollection, so entries it adds repeatedly are filtered there.
		/// </summary>
		protected abstract void SpecifyCommonUsingCollection(Collection<string> commonUsingCollection,
			TSchema schema);

		/// <summary>
		/// Провайдер типов пакетов.
		/// </summary>
		internal IPackageTypeProvider PackageTypeProvider {
			get {
				// The provider is resolved from CoreApiContainer on first use unless the setter
				// has already assigned one.
				return _packageTypeProvider ?? (_packageTypeProvider = CoreApiContainer.Resolve<IPackageTypeProvider>());
			}
			set {
				_packageTypeProvider = value;
			}
		}

		/// <summary>
		/// Set from outside this class; when true, WrapInNetStandardCompatibleCode wraps method
		/// bodies in #if !NETSTANDARD guards.
		/// </summary>
		internal bool IsNetStandardIncompatible { get; set; }

		public UserConnection UserConnection {
			get {
				return _userConnection;
			}
		}

		public string Namespace {
			get {
				return _namespace;
			}
		}

		/// <summary>
		/// Менеджер схем бизнес-процессов.
		/// </summary>
		public virtual ProcessSchemaManager ProcessSchemaManager {
			get {
				// The manager is fetched by name from UserConnection and cast on first access,
				// then cached.
				return _processSchemaManager ??
					(_processSchemaManager =
						(ProcessSchemaManager)UserConnection.GetSchemaManager("ProcessSchemaManager"));
			}
		}

		public MemoryStream CodeStream { get; set; }
		#endregion
	}
}
