namespace DorraVex.Core.CodeGeneration
{
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;

	#region Class: CodeGenerator

	/// <summary>
	/// Base of the C# source generators: writes namespaces, usings, regions, classes, fields, properties,
	/// constructors and methods into a <see cref="GeneratorContext"/>.
	/// </summary>
	public abstract class CodeGenerator
	{

		#region Class: BaseMethodCollectionItem

		/// <summary>
		/// Describes a generated constructor: its arguments, the base call and the body.
		/// </summary>
		public class BaseMethodCollectionItem
		{

			#region Constructors: Public

			public BaseMethodCollectionItem(string arguments, bool callBase, string baseArguments,
					Collection<string> methodBody) {
				Arguments = arguments;
				CallBase = callBase;
				BaseArguments = baseArguments;
				MethodBody = methodBody ?? new Collection<string>();
			}

			public BaseMethodCollectionItem(string arguments, bool callBase, string baseArguments)
				: this(arguments, callBase, baseArguments, null) {
			}

			#endregion

			#region Properties: Public

			/// <summary>
			/// Arguments of the declaration, as they are written between the brackets.
			/// </summary>
			public string Arguments { get; set; }

			/// <summary>
			/// Whether the base member is called with <see cref="BaseArguments"/>.
			/// </summary>
			public bool CallBase { get; set; }

			/// <summary>
			/// Arguments of the base call.
			/// </summary>
			public string BaseArguments { get; set; }

			/// <summary>
			/// Lines of the body.
			/// </summary>
			public Collection<string> MethodBody { get; set; }

			#endregion

		}

		#endregion

		#region Class: MethodCollectionItem

		/// <summary>
		/// Describes a generated method, or a custom piece of code written as it is.
		/// </summary>
		public class MethodCollectionItem : BaseMethodCollectionItem
		{

			#region Constructors: Public

			/// <summary>
			/// Creates a custom item whose lines are written as they are, without a signature.
			/// </summary>
			public MethodCollectionItem(Collection<string> customBody)
				: base(string.Empty, false, string.Empty, customBody) {
				IsCustom = true;
			}

			public MethodCollectionItem(string name, bool isOverride, string resultType, string arguments, bool callBase,
					string baseArguments, Collection<string> methodBody)
				: base(arguments, callBase, baseArguments, methodBody) {
				MethodName = name;
				IsOverride = isOverride;
				ResultType = resultType;
			}

			public MethodCollectionItem(string name, bool isOverride, string arguments, bool callBase,
					string baseArguments, Collection<string> methodBody)
				: this(name, isOverride, string.Empty, arguments, callBase, baseArguments, methodBody) {
			}

			public MethodCollectionItem(string name, string resultType, string arguments, bool callBase,
					string baseArguments, Collection<string> methodBody)
				: this(name, false, resultType, arguments, callBase, baseArguments, methodBody) {
			}

			#endregion

			#region Properties: Public

			/// <summary>
			/// Method name.
			/// </summary>
			public string MethodName { get; set; }

			/// <summary>
			/// Whether the method overrides the base one.
			/// </summary>
			public bool IsOverride { get; set; }

			/// <summary>
			/// Type of the result; an empty one gives void.
			/// </summary>
			public string ResultType { get; set; }

			/// <summary>
			/// Whether the body is custom code written without a signature.
			/// </summary>
			public bool IsCustom { get; private set; }

			#endregion

		}

		#endregion

		#region Class: FieldCollectionItem

		/// <summary>
		/// Describes a generated field.
		/// </summary>
		public class FieldCollectionItem
		{

			#region Constructors: Public

			public FieldCollectionItem(string fieldName, string fieldType) {
				FieldName = fieldName;
				FieldType = fieldType;
			}

			#endregion

			#region Properties: Public

			/// <summary>
			/// Field name.
			/// </summary>
			public string FieldName { get; set; }

			/// <summary>
			/// Field type.
			/// </summary>
			public string FieldType { get; set; }

			#endregion

		}

		#endregion

		#region Class: PropertyCollectionItem

		/// <summary>
		/// Describes a generated property with its getter and setter bodies and its backing field.
		/// </summary>
		public class PropertyCollectionItem
		{

			#region Constructors: Public

			/// <summary>
			/// Creates an auto-property when <paramref name="isAutoProperty"/> is set.
			/// </summary>
			public PropertyCollectionItem(string name, string type, bool isAutoProperty) {
				PropertyName = name;
				PropertyType = type;
				IsAutoProperty = isAutoProperty;
			}

			public PropertyCollectionItem(string name, string type, bool isOverride, Collection<string> getterBody,
					Collection<string> setterBody, FieldToken fieldToken) {
				PropertyName = name;
				PropertyType = type;
				IsOverride = isOverride;
				GetterBody = getterBody;
				SetterBody = setterBody;
				FieldToken = fieldToken;
			}

			public PropertyCollectionItem(string name, string type, bool isOverride, Collection<string> getterBody,
					FieldToken fieldToken)
				: this(name, type, isOverride, getterBody, null, fieldToken) {
			}

			public PropertyCollectionItem(string name, string type, bool isOverride, Collection<string> getterBody)
				: this(name, type, isOverride, getterBody, null, null) {
			}

			public PropertyCollectionItem(string name, string type, Collection<string> getterBody)
				: this(name, type, false, getterBody, null, null) {
			}

			public PropertyCollectionItem(string name, string type, Collection<string> getterBody,
					Collection<string> setterBody)
				: this(name, type, false, getterBody, setterBody, null) {
			}

			public PropertyCollectionItem(string name, string type, Collection<string> getterBody,
					Collection<string> setterBody, FieldToken fieldToken)
				: this(name, type, false, getterBody, setterBody, fieldToken) {
			}

			public PropertyCollectionItem(string name, string type, Collection<string> initializer,
					FieldToken locatedVariable)
				: this(name, type, false, initializer, null, locatedVariable) {
			}

			public PropertyCollectionItem(string name, string type, Collection<string> getterBody,
					Collection<string> setterBody, Collection<string> documentation)
				: this(name, type, false, getterBody, setterBody, null) {
				Documentation = documentation;
			}

			public PropertyCollectionItem(string name, string type, Collection<string> getterBody,
					FieldToken fieldToken, Collection<string> documentation)
				: this(name, type, false, getterBody, null, fieldToken) {
				Documentation = documentation;
			}

			#endregion

			#region Properties: Public

			/// <summary>
			/// Property name.
			/// </summary>
			public string PropertyName { get; set; }

			/// <summary>
			/// Property type, with the modifiers that precede it, such as "virtual ".
			/// </summary>
			public string PropertyType { get; set; }

			/// <summary>
			/// Whether the property overrides the base one.
			/// </summary>
			public bool IsOverride { get; set; }

			/// <summary>
			/// Whether the property is written as "{ get; set; }".
			/// </summary>
			public bool IsAutoProperty { get; set; }

			/// <summary>
			/// Lines of the getter.
			/// </summary>
			public Collection<string> GetterBody { get; set; }

			/// <summary>
			/// Lines of the setter; none gives a read-only property.
			/// </summary>
			public Collection<string> SetterBody { get; set; }

			/// <summary>
			/// Backing field, written before the property.
			/// </summary>
			public FieldToken FieldToken { get; set; }

			/// <summary>
			/// Documentation lines written before the property.
			/// </summary>
			public Collection<string> Documentation { get; set; }

			/// <summary>
			/// Code that computes the initial value of the property.
			/// </summary>
			public Collection<string> GetValueBody { get; set; }

			/// <summary>
			/// Expression assigned to the backing field in the constructor, if any.
			/// </summary>
			public string FieldInitializerBody { get; set; }

			#endregion

		}

		#endregion

		#region Class: CodeToken

		/// <summary>
		/// Token that writes the given lines when it opens and the closing line when it closes.
		/// </summary>
		private class CodeToken : VisibilityConfigurableToken
		{

			#region Fields: Private

			private readonly GeneratorTokenType _tokenType;
			private readonly bool _closeable;
			private readonly bool _isContainerToken;
			private readonly bool _changeContextLevel;
			private readonly bool _hasInternalIdent;
			private readonly bool _hasExternalIdent;
			private readonly IEnumerable<string> _openLines;
			private readonly string _closeLine;

			#endregion

			#region Constructors: Public

			public CodeToken(GeneratorTokenType tokenType, GeneratorTokenVisibility visibility, bool closeable,
					bool isContainerToken, bool changeContextLevel, bool hasInternalIdent, bool hasExternalIdent,
					IEnumerable<string> openLines, string closeLine) {
				_tokenType = tokenType;
				TokenVisibility = visibility;
				_closeable = closeable;
				_isContainerToken = isContainerToken;
				_changeContextLevel = changeContextLevel;
				_hasInternalIdent = hasInternalIdent;
				_hasExternalIdent = hasExternalIdent;
				_openLines = openLines;
				_closeLine = closeLine;
			}

			#endregion

			#region Properties: Public

			public override GeneratorTokenType TokenType {
				get { return _tokenType; }
			}

			public override bool Closeable {
				get { return _closeable; }
			}

			public override bool IsContainerToken {
				get { return _isContainerToken; }
			}

			public override bool ChangeContextLevel {
				get { return _changeContextLevel; }
			}

			public override bool HasInternalIdent {
				get { return _hasInternalIdent; }
			}

			public override bool HasExternalIdent {
				get { return _hasExternalIdent; }
			}

			#endregion

			#region Methods: Public

			public override void Open(GeneratorContext context) {
				base.Open(context);
				foreach (string line in _openLines) {
					WriteLine(line);
				}
			}

			public override void Close() {
				base.Close();
				if (_closeLine != null) {
					WriteLine(_closeLine);
				}
			}

			#endregion

		}

		#endregion

		#region Class: DocumentationToken

		/// <summary>
		/// Writes documentation comment lines before the next element.
		/// </summary>
		protected class DocumentationToken : GeneratorToken
		{

			#region Fields: Private

			private readonly Collection<string> _documentation;

			#endregion

			#region Constructors: Public

			public DocumentationToken(Collection<string> documentation) {
				_documentation = documentation;
			}

			#endregion

			#region Properties: Public

			public override GeneratorTokenType TokenType {
				get { return GeneratorTokenType.Documentation; }
			}

			public override bool Closeable {
				get { return false; }
			}

			public override bool ChangeContextLevel {
				get { return false; }
			}

			public override bool HasInternalIdent {
				get { return false; }
			}

			public override bool HasExternalIdent {
				get { return false; }
			}

			#endregion

			#region Methods: Public

			public override void Open(GeneratorContext context) {
				base.Open(context);
				if (_documentation == null) {
					return;
				}
				foreach (string line in _documentation) {
					WriteLine(line);
				}
			}

			#endregion

		}

		#endregion

		#region Class: FieldToken

		/// <summary>
		/// Generated field, for example the backing field of a property.
		/// </summary>
		public class FieldToken : GeneratorToken
		{

			#region Constructors: Public

			public FieldToken(string name, string type, GeneratorTokenVisibility visibility, string initialValue) {
				Name = name;
				FieldType = type;
				FieldVisibility = visibility;
				InitialValue = initialValue;
			}

			public FieldToken(string name, string type, GeneratorTokenVisibility visibility)
				: this(name, type, visibility, null) {
			}

			public FieldToken(string name, string type)
				: this(name, type, GeneratorTokenVisibility.Private, null) {
			}

			#endregion

			#region Properties: Public

			public override GeneratorTokenType TokenType {
				get { return GeneratorTokenType.Field; }
			}

			public override bool Closeable {
				get { return false; }
			}

			public override bool ChangeContextLevel {
				get { return false; }
			}

			public override bool HasInternalIdent {
				get { return false; }
			}

			public override bool HasExternalIdent {
				get { return false; }
			}

			/// <summary>
			/// Field type.
			/// </summary>
			public string FieldType { get; private set; }

			/// <summary>
			/// Field visibility.
			/// </summary>
			public GeneratorTokenVisibility FieldVisibility { get; private set; }

			/// <summary>
			/// Expression that initializes the field, if any.
			/// </summary>
			public string InitialValue { get; private set; }

			#endregion

			#region Methods: Public

			/// <summary>
			/// Returns the declaration of the field, as in "private int _count = 0;".
			/// </summary>
			public string GetDeclaration() {
				string declaration = JoinModifiers(GetVisibilityModifier(FieldVisibility), FieldType, Name);
				return string.IsNullOrEmpty(InitialValue)
					? declaration + ";"
					: declaration + " = " + InitialValue + ";";
			}

			public override void Open(GeneratorContext context) {
				base.Open(context);
				WriteLine(GetDeclaration());
			}

			#endregion

		}

		#endregion

		#region Constants: Public

		/// <summary>
		/// Macro that stands for the schema name in generated code.
		/// </summary>
		public const string SchemaNameMacros = "[#SchemaName#]";

		/// <summary>
		/// Macro that stands for the parent schema name in generated code.
		/// </summary>
		public const string ParentSchemaNameMacros = "[#ParentSchemaName#]";

		#endregion

		#region Methods: Private

		private static string GetVisibilityModifier(GeneratorTokenVisibility visibility) {
			switch (visibility) {
				case GeneratorTokenVisibility.Public:
				case GeneratorTokenVisibility.Protected:
				case GeneratorTokenVisibility.Internal:
				case GeneratorTokenVisibility.Private:
					return visibility.ToString().ToLowerInvariant();
				default:
					return string.Empty;
			}
		}

		private static string JoinModifiers(params string[] parts) {
			return string.Join(" ", parts.Where(part => !string.IsNullOrEmpty(part)));
		}

		private static IEnumerable<string> Indent(IEnumerable<string> lines) {
			return lines == null ? Enumerable.Empty<string>() : lines.Select(line => "\t" + line);
		}

		private static void WriteLines(GeneratorContext context, GeneratorTokenType tokenType, IEnumerable<string> lines) {
			context.WriteToken(new CodeToken(tokenType, GeneratorTokenVisibility.None, false, false, false, false, false,
				lines, null));
		}

		private static void WriteMember(GeneratorContext context, GeneratorTokenType tokenType,
				GeneratorTokenVisibility visibility, IEnumerable<string> lines, string closeLine) {
			context.WriteToken(new CodeToken(tokenType, visibility, true, false, false, false, true, lines, closeLine));
		}

		private static string GetMethodSignature(GeneratorTokenVisibility visibility, bool isOverride, string resultType,
				string name, string arguments) {
			string result = string.IsNullOrEmpty(resultType) ? "void" : resultType;
			return JoinModifiers(GetVisibilityModifier(visibility), isOverride ? "override" : null, result,
				name + "(" + arguments + ") {");
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Returns the documentation section that keeps a generated element out of the documentation.
		/// </summary>
		protected static Collection<string> GetExcludeDocumentationSection() {
			return new Collection<string> { "/// <exclude/>" };
		}

		/// <summary>
		/// Opens the namespace.
		/// </summary>
		protected void WriteNamespace(GeneratorContext context, string namespaceName) {
			context.WriteToken(new CodeToken(GeneratorTokenType.Namespace, GeneratorTokenVisibility.None, true, true, true,
				true, true, new[] { "namespace " + namespaceName, "{" }, "}"));
		}

		/// <summary>
		/// Writes a using directive for each namespace; an item can be an alias form "Alias = Namespace".
		/// </summary>
		protected void WriteUsingCollection(GeneratorContext context, IEnumerable<string> namespaces) {
			WriteLines(context, GeneratorTokenType.Using, namespaces.Select(namespaceName => "using " + namespaceName + ";")
				.ToList());
		}

		/// <summary>
		/// Opens a region of the given type named after the visibility, as in "#region Methods: Public".
		/// </summary>
		protected void WriteRegion(GeneratorContext context, RegionTokenType regionType,
				GeneratorTokenVisibility visibility) {
			context.WriteToken(new RegionToken(regionType, visibility));
		}

		/// <summary>
		/// Opens a custom region, which the next region of the same type does not close.
		/// </summary>
		protected void WriteCustomRegion(GeneratorContext context, RegionTokenType regionType) {
			context.WriteToken(new RegionToken(regionType));
		}

		/// <summary>
		/// Opens the region of a class. A private class is nested in the open class; any other one closes the
		/// open tokens down to the namespace, so it is written beside the classes before it.
		/// </summary>
		protected void WriteClassRegion(GeneratorContext context, string className, GeneratorTokenVisibility visibility) {
			if (visibility != GeneratorTokenVisibility.Private) {
				context.CloseOpenedTokens(1);
			}
			context.WriteToken(new RegionToken(RegionTokenType.Class, className));
		}

		/// <summary>
		/// Writes an attribute of the next element, with its parameters if any.
		/// </summary>
		protected void WriteAttribute(GeneratorContext context, string attributeName,
				IEnumerable<string> parameters = null) {
			string attribute = parameters == null || !parameters.Any()
				? attributeName
				: attributeName + "(" + string.Join(", ", parameters) + ")";
			WriteLines(context, GeneratorTokenType.Attribute, new[] { "[" + attribute + "]" });
		}

		/// <summary>
		/// Opens the declaration of a class, as in "public partial class Name&lt;T&gt; : Base where T : Constraint".
		/// </summary>
		protected void WriteClassName(GeneratorContext context, string className, string baseClassName, bool isPartial,
				bool isGeneric, string genericTypeParameter, string genericConstraint, GeneratorTokenVisibility visibility,
				Collection<string> documentation = null) {
			var lines = new List<string>();
			if (documentation != null) {
				lines.AddRange(documentation);
			}
			bool hasTypeParameter = isGeneric && !string.IsNullOrEmpty(genericTypeParameter);
			string declaration = JoinModifiers(GetVisibilityModifier(visibility), isPartial ? "partial" : null, "class",
				hasTypeParameter ? className + "<" + genericTypeParameter + ">" : className);
			if (!string.IsNullOrEmpty(baseClassName)) {
				declaration += " : " + baseClassName;
			}
			if (hasTypeParameter && !string.IsNullOrEmpty(genericConstraint)) {
				declaration += " where " + genericTypeParameter + " : " + genericConstraint;
			}
			lines.Add(declaration);
			lines.Add("{");
			context.WriteToken(new CodeToken(GeneratorTokenType.Class, visibility, true, true, true, true, false, lines,
				"}"));
		}

		/// <summary>
		/// Writes an enumeration of the given items, which already hold their values and commas.
		/// </summary>
		protected void WriteEnum(GeneratorContext context, string enumName, IEnumerable<string> items, bool isFlags) {
			var lines = new List<string>();
			if (isFlags) {
				lines.Add("[Flags]");
			}
			lines.Add("public enum " + enumName);
			lines.Add("{");
			lines.AddRange(Indent(items));
			WriteMember(context, GeneratorTokenType.Enum, GeneratorTokenVisibility.Public, lines, "}");
		}

		/// <summary>
		/// Writes a region of fields.
		/// </summary>
		protected void WriteFieldCollection(GeneratorContext context, GeneratorTokenVisibility visibility,
				Collection<FieldCollectionItem> fields) {
			WriteRegion(context, RegionTokenType.Fields, visibility);
			WriteLines(context, GeneratorTokenType.Field, fields
				.Select(field => new FieldToken(field.FieldName, field.FieldType, visibility).GetDeclaration()).ToList());
		}

		/// <summary>
		/// Writes a property preceded by its backing field, if any.
		/// </summary>
		protected void WriteProperty(GeneratorContext context, string propertyName, GeneratorTokenVisibility visibility,
				string propertyType, Collection<string> getterBody, Collection<string> setterBody, FieldToken fieldToken,
				bool isOverride = false, bool isAutoProperty = false, Collection<string> documentation = null) {
			var lines = new List<string>();
			if (fieldToken != null) {
				lines.Add(fieldToken.GetDeclaration());
			}
			if (documentation != null) {
				lines.AddRange(documentation);
			}
			string declaration = JoinModifiers(GetVisibilityModifier(visibility), isOverride ? "override" : null,
				propertyType, propertyName);
			if (isAutoProperty) {
				lines.Add(declaration + " { get; set; }");
				WriteMember(context, GeneratorTokenType.Property, visibility, lines, null);
				return;
			}
			lines.Add(declaration + " {");
			lines.Add("\tget {");
			lines.AddRange(Indent(Indent(getterBody)));
			lines.Add("\t}");
			if (setterBody != null) {
				lines.Add("\tset {");
				lines.AddRange(Indent(Indent(setterBody)));
				lines.Add("\t}");
			}
			WriteMember(context, GeneratorTokenType.Property, visibility, lines, "}");
		}

		/// <summary>
		/// Writes a region of properties.
		/// </summary>
		protected void WritePropertyCollection(GeneratorContext context, GeneratorTokenVisibility visibility,
				Collection<PropertyCollectionItem> properties) {
			WriteRegion(context, RegionTokenType.Properties, visibility);
			foreach (PropertyCollectionItem property in properties) {
				WriteProperty(context, property.PropertyName, visibility, property.PropertyType, property.GetterBody,
					property.SetterBody, property.FieldToken, property.IsOverride, property.IsAutoProperty,
					property.Documentation);
			}
		}

		/// <summary>
		/// Writes a constructor, with the call of the base constructor when <paramref name="callBase"/> is set.
		/// </summary>
		protected void WriteConstructor(GeneratorContext context, string className, GeneratorTokenVisibility visibility,
				string arguments, bool callBase, string baseArguments, Collection<string> constructorBody) {
			string declaration = JoinModifiers(GetVisibilityModifier(visibility), className + "(" + arguments + ")");
			var lines = new List<string>();
			if (callBase) {
				lines.Add(declaration);
				lines.Add("\t: base(" + baseArguments + ") {");
			} else {
				lines.Add(declaration + " {");
			}
			lines.AddRange(Indent(constructorBody));
			WriteMember(context, GeneratorTokenType.Constructor, visibility, lines, "}");
		}

		/// <summary>
		/// Writes a region of constructors.
		/// </summary>
		protected void WriteConstructorCollection(GeneratorContext context, string className,
				GeneratorTokenVisibility visibility, Collection<BaseMethodCollectionItem> constructors) {
			WriteRegion(context, RegionTokenType.Constructors, visibility);
			foreach (BaseMethodCollectionItem constructor in constructors) {
				WriteConstructor(context, className, visibility, constructor.Arguments, constructor.CallBase,
					constructor.BaseArguments, constructor.MethodBody);
			}
		}

		/// <summary>
		/// Writes a method; when <paramref name="callBase"/> is set, the body starts with the call of the base
		/// method.
		/// </summary>
		protected void WriteMethod(GeneratorContext context, string methodName, GeneratorTokenVisibility visibility,
				bool isOverride, string resultType, string arguments, bool callBase, string baseArguments,
				Collection<string> methodBody) {
			var lines = new List<string> {
				GetMethodSignature(visibility, isOverride, resultType, methodName, arguments)
			};
			if (callBase) {
				lines.Add("\tbase." + methodName + "(" + baseArguments + ");");
			}
			lines.AddRange(Indent(methodBody));
			WriteMember(context, GeneratorTokenType.Method, visibility, lines, "}");
		}

		/// <summary>
		/// Writes the methods, in a region of the given visibility unless <paramref name="writeRegion"/> is off;
		/// custom items are written as they are.
		/// </summary>
		protected void WriteMethodCollection(GeneratorContext context, GeneratorTokenVisibility visibility,
				Collection<MethodCollectionItem> methods, bool writeRegion = true) {
			if (writeRegion) {
				WriteRegion(context, RegionTokenType.Methods, visibility);
			}
			foreach (MethodCollectionItem method in methods) {
				if (method.IsCustom) {
					WriteMember(context, GeneratorTokenType.Code, visibility, method.MethodBody, null);
					continue;
				}
				WriteMethod(context, method.MethodName, visibility, method.IsOverride, method.ResultType, method.Arguments,
					method.CallBase, method.BaseArguments, method.MethodBody);
			}
		}

		#endregion

	}

	#endregion

}
