/*
 * Evaluates C# expressions with the Roslyn scripting API. Each variable becomes a typed local
 * declaration placed before the expression, reading its value from the Variables dictionary of
 * ScriptSessionGlobals. Compiled scripts sit in a static cache shared by all sessions, keyed by
 * references, imports and full code. Values are not part of the key, so a script reruns with new
 * values without recompiling. Eval compiles or reuses the script, runs it with the current values
 * and converts the result.
 */
namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Collections.Immutable;
	using System.Linq;
	using System.Reflection;
	using System.Text;
	using DorraVex.Common;
	using Microsoft.CodeAnalysis;
	using Microsoft.CodeAnalysis.CSharp.Scripting;
	using Microsoft.CodeAnalysis.CSharp.Syntax;
	using Microsoft.CodeAnalysis.Scripting;

	#region Class: ScriptSessionGlobals

	/// <summary>
	/// Globals of the scripts of <see cref="ScriptSession"/>: the values of the session variables.
	/// </summary>
	public class ScriptSessionGlobals
	{
		/// <summary>
		/// Variable values by name.
		/// </summary>
		public IDictionary<string, object> Variables { get; set; }
	}

	#endregion

	#region Class: ScriptSession

	/// <summary>
	/// Script session that evaluates C# expressions with the variables and references set on it.
	/// </summary>
	internal class ScriptSession : IScriptSession
	{

		#region Fields: Private

		private static readonly ConcurrentDictionary<string, Script<object>> _scripts =
			new ConcurrentDictionary<string, Script<object>>();
		/// <summary>
		/// Maps each name to its value and declared type. The type shapes the generated
		/// declaration, and the value is passed in the globals at run time.
		/// </summary>
		private readonly Dictionary<string, KeyValuePair<object, Type>> _variables =
			new Dictionary<string, KeyValuePair<object, Type>>();
		private readonly HashSet<Assembly> _references = new HashSet<Assembly> {
			typeof(object).Assembly, typeof(Enumerable).Assembly, typeof(ScriptSession).Assembly,
			typeof(StringUtilities).Assembly
		};
		/// <summary>
		/// A sorted set keeps the imports in one order, so the cache key does not depend on the
		/// order they were added.
		/// </summary>
		private readonly SortedSet<string> _imports = new SortedSet<string> {
			"System", "System.Linq", "System.Collections.Generic", "DorraVex.Common", "DorraVex.Core",
			"DorraVex.Core.Process"
		};

		#endregion

		#region Methods: Private

		/// <summary>
		/// Walks up the base types to the first publicly visible one, so the declaration names a
		/// type the script can see. A type with no visible base, such as a non-public interface,
		/// becomes object.
		/// </summary>
		private static Type GetVisibleType(Type type) {
			while (type != null && !type.IsVisible) {
				type = type.BaseType;
			}
			return type ?? typeof(object);
		}

		/// <summary>
		/// Builds a global-qualified C# name. Example: Dictionary&lt;string, int[,]&gt; gives
		/// global::System.Collections.Generic.Dictionary&lt;global::System.String,
		/// global::System.Int32[,]&gt;, with the backtick arity dropped and the rank-2 array
		/// written with one comma.
		/// </summary>
		private static string GetTypeName(Type type) {
			if (type.IsArray) {
				return GetTypeName(type.GetElementType()) + "[" + new string(',', type.GetArrayRank() - 1) + "]";
			}
			string name = type.IsGenericType ? type.Name.Substring(0, type.Name.IndexOf('`')) : type.Name;
			string ownerName = type.IsNested ? GetTypeName(type.DeclaringType) : "global::" + type.Namespace;
			string fullName = ownerName + "." + name;
			if (!type.IsGenericType) {
				return fullName;
			}
			Type[] arguments = type.GetGenericArguments();
			if (type.IsNested) {
				// A nested type's generic arguments include those of its declaring types; these
				// are skipped so that only its own are written.
				arguments = arguments.Skip(type.DeclaringType.GetGenericArguments().Length).ToArray();
			}
			return arguments.Length == 0 ? fullName
				: fullName + "<" + string.Join(", ", arguments.Select(GetTypeName)) + ">";
		}

		private string GetCode(string expression) {
			var code = new StringBuilder();
			foreach (KeyValuePair<string, KeyValuePair<object, Type>> variable in _variables) {
				code.AppendLine($"{GetTypeName(variable.Value.Value)} {variable.Key} = " +
					$"({GetTypeName(variable.Value.Value)})Variables[\"{variable.Key}\"];");
			}
			code.Append(expression);
			return code.ToString();
		}

		private Script<object> GetScript(string expression) {
			string code = GetCode(expression);
			string key = string.Join(";", _references.Select(assembly => assembly.FullName).OrderBy(name => name))
				+ "|" + string.Join(";", _imports) + "|" + code;
			// A failed compile throws from the factory, so nothing is cached and the next call
			// compiles again.
			return _scripts.GetOrAdd(key, scriptKey => {
				ScriptOptions options = ScriptOptions.Default
					.WithReferences(_references)
					.WithImports(_imports);
				Script<object> script = CSharpScript.Create<object>(code, options, typeof(ScriptSessionGlobals));
				Diagnostic[] errors = script.Compile()
					.Where(diagnostic => diagnostic.Severity == DiagnosticSeverity.Error).ToArray();
				if (errors.Length > 0) {
					throw new CompilationErrorException(string.Join(Environment.NewLine, errors.Select(error => error.ToString())),
						errors.ToImmutableArray());
				}
				return script;
			});
		}

		/// <summary>
		/// Example: a long 5 asked as int? unwraps to int and goes through Convert.ChangeType, and
		/// a GUID string asked as Guid is parsed. A value that is not IConvertible is returned
		/// unchanged.
		/// </summary>
		private static object ConvertResult(object result, Type resultType) {
			if (result == null || resultType == null || resultType.IsInstanceOfType(result)) {
				return result;
			}
			Type type = Nullable.GetUnderlyingType(resultType) ?? resultType;
			if (type.IsEnum) {
				return Enum.ToObject(type, result);
			}
			if (type == typeof(Guid)) {
				return Guid.Parse(result.ToString());
			}
			return result is IConvertible ? Convert.ChangeType(result, type) : result;
		}

		private object Run(string expression) {
			Script<object> script = GetScript(expression);
			var globals = new ScriptSessionGlobals {
				Variables = _variables.ToDictionary(variable => variable.Key, variable => variable.Value.Key)
			};
			// Blocks on the asynchronous run and returns the value of the last expression.
			return script.RunAsync(globals).GetAwaiter().GetResult().ReturnValue;
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public T Eval<T>(string expression) {
			return (T)Eval(expression, typeof(T));
		}

		/// <inheritdoc />
		public object Eval(string expression, Type resultType = null) {
			return ConvertResult(Run(expression), resultType);
		}

		/// <inheritdoc />
		public void SetVariable(string name, object value) {
			SetVariable(name, value, value?.GetType() ?? typeof(object));
		}

		/// <inheritdoc />
		public void SetVariable(string name, object value, Type type) {
			type = GetVisibleType(type);
			// A null value of a value type becomes its default, such as 0 for int, so the cast in
			// the generated declaration can unbox it.
			if (value == null && type.IsValueType) {
				value = Activator.CreateInstance(type);
			}
			_variables[name] = new KeyValuePair<object, Type>(value, type);
		}

		/// <inheritdoc />
		public void AddReference(Type type) {
			// A new reference or import changes the cache key, so later expressions are compiled
			// anew.
			_references.Add(type.Assembly);
			if (StringUtilities.IsNotNullOrEmpty(type.Namespace)) {
				_imports.Add(type.Namespace);
			}
		}

		/// <inheritdoc />
		public void Validate(string expression, Type resultType) {
			Script<object> script;
			try {
				script = GetScript(expression);
			} catch (CompilationErrorException exception) {
				throw new ValidateExpressionException(exception.Message, expression, exception);
			}
			Compilation compilation = script.GetCompilation();
			SyntaxTree syntaxTree = compilation.SyntaxTrees.Last();
			// Only a final expression statement has a type to check; a script ending in any other
			// statement is only compiled.
			var statement = syntaxTree.GetRoot().DescendantNodes().OfType<GlobalStatementSyntax>().LastOrDefault()
				?.Statement as ExpressionStatementSyntax;
			ITypeSymbol returnType = statement == null ? null
				: compilation.GetSemanticModel(syntaxTree).GetTypeInfo(statement.Expression).Type;
			ITypeSymbol expectedType = resultType == null ? null : compilation.GetTypeByMetadataName(resultType.FullName);
			// The check is skipped if either type is unknown to the compilation. Otherwise, for
			// example, a string expression asked as int fails.
			if (returnType != null && expectedType != null
					&& !compilation.ClassifyCommonConversion(returnType, expectedType).Exists) {
				throw new ValidateExpressionException(
					$"Cannot convert the expression of type {returnType} to {resultType}", expression);
			}
		}

		/// <inheritdoc />
		public void Dispose() {
			// Only the variables are dropped; the added references, the imports and the shared
			// script cache stay.
			_variables.Clear();
		}

		#endregion

	}

	#endregion

}
