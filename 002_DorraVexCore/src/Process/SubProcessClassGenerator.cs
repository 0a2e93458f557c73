/*
 * Builds C# source text for a proxy class, derived from SubProcessProxy, for one sub-process
 * element of a process schema. WriteClass drives the output in order: class region and header,
 * constructor, one public property per parameter of the called schema, then private initial-value
 * getters and the protected initialization methods. Each entry in the initial data holds a
 * parameter name, an optional value expression and an optional property whose get body becomes a
 * private getter method. Getter names come from one helper, so the calls emitted in
 * InitializeParameterValues match the methods emitted by WritePrivateMethods.
 */
namespace DorraVex.Core.Process
{
	using System;
	using System.CodeDom;
	using System.CodeDom.Compiler;
	using System.Collections.ObjectModel;
	using DorraVex.Common;
	using DorraVex.Core.CodeGeneration;
	using CodeGenerator = DorraVex.Core.CodeGeneration.CodeGenerator;
	using DorraVex.Core.Factories;

	internal class SubProcessClassGenerator : CodeGenerator
	{

		#region Private Methods: Write Methods

		private void WriteMethod_InitializeOwnProperties(
				Collection<MethodCollectionItem> methods) {
			// The owning process schema, as opposed to the called schema, supplies the cast type
			// and the lane lookup.
			ProcessSchema process = _subProcessElement.ProcessSchema;
			Collection<string> methodBody = new Collection<string>() {
				string.Format("var process = ({0})owner;", process.Name),
				string.Format("Name = \"{0}\";", _subProcessElement.Name),
				string.Format("SerializeToDB = {0};", _subProcessElement.SerializeToDB ? "true" : "false"),
				string.Format("IsLogging = {0};", _subProcessElement.IsLogging ? "true" : "false"),
				string.Format("SchemaElementUId = {0};", GeneratorUtilities.GenerateValue(_subProcessElement.UId)),
				"CreatedInSchemaUId = process.InternalSchemaUId;"
			};
			// The lane is looked up by the element's container UId, and ProcessLane is assigned
			// only when the element sits in a lane.
			ProcessSchemaLane processLane = ProcessGenerator.FindProcessSchemaLane(process, _subProcessElement.ContainerUId);
			if (processLane != null) {
				methodBody.Add("ProcessLane = process." + processLane.Name + ";");
			}
			var item = new MethodCollectionItem("InitializeOwnProperties", true, string.Empty,
				"Process owner", true, "owner", methodBody);
			methods.Add(item);
		}

		private void WriteMethod_InitializeParameterValues(
				Collection<MethodCollectionItem> methods) {
			ProcessSchema process = _subProcessElement.ProcessSchema;
			Collection<string> methodBody = new Collection<string>() {
				string.Format("var process = ({0})Owner;", process.Name)
			};
			foreach (Tuple<string, string, PropertyCollectionItem> data in _initialData) {
				string parameterName = data.Item1;
				string parameterValue = data.Item2;
				PropertyCollectionItem propertyCollectionItem = data.Item3;
				// A missing value with a non-empty get body becomes a call to the generated
				// getter: parameter "Amount" gives "GetAmountInitialValue()".
				if ((parameterValue == null) && (propertyCollectionItem != null) &&
						!CollectionUtilities.IsNullOrEmpty(propertyCollectionItem.GetValueBody)) {
					string methodName = GetPropertyInitialValueMethodName(parameterName);
					parameterValue = methodName + "()";
				}
				// With neither a value nor a getter method there is nothing to set.
				if (parameterValue == null) {
					continue;
				}
				// For that example the emitted line is SetParameterValue("Amount",
				// GetAmountInitialValue());.
				methodBody.Add(string.Format("SetParameterValue(\"{0}\", {1});", parameterName, parameterValue));
			}
			var item = new MethodCollectionItem("InitializeParameterValues", true, string.Empty,
				string.Empty, true, string.Empty, methodBody);
			methods.Add(item);
		}

		private void WriteMethods() {
			WritePrivateMethods();
			WriteProtectedMethods();
		}

		/// <summary>
		/// Prefixes "return " to the first line and appends ";" to the last, so lines {"a", "+ b"}
		/// become {"return a", "+ b;"} and the single line "x" becomes "return x;".
		/// </summary>
		private Collection<string> GetPropertyInitialValueMethodBody(Collection<string> getValueBody) {
			const int methodReturnStatementLine = 0;
			Collection<string> bodyResult = new Collection<string>();
			int lastLineOfMethodBody = getValueBody.Count - 1;
			for (int i = 0; i < getValueBody.Count; i++) {
				string line = getValueBody[i];
				if (i == methodReturnStatementLine) {
					line = "return " + line;
				}
				if (i == lastLineOfMethodBody) {
					line = line + ";";
				}
				bodyResult.Add(line);
			}
			return bodyResult;
		}

		private void WritePrivateMethods() {
			var methods = new Collection<MethodCollectionItem>();
			foreach (Tuple<string, string, PropertyCollectionItem> data in _initialData) {
				string parameterName = data.Item1;
				PropertyCollectionItem propertyCollectionItem = data.Item3;
				// Only property get value body can contain method code.
				if (propertyCollectionItem != null) {
					Collection<string> getValueBody = propertyCollectionItem.GetValueBody;
					// Same condition as in WriteMethod_InitializeParameterValues, so every getter
					// called there is defined here.
					if (!CollectionUtilities.IsNullOrEmpty(getValueBody)) {
						string methodName = GetPropertyInitialValueMethodName(parameterName);
						Collection<string> methodBody = GetPropertyInitialValueMethodBody(getValueBody);
						// The generated getter returns the property's own type.
						var item = new MethodCollectionItem(methodName, false, propertyCollectionItem.PropertyType, string.Empty,
							false, string.Empty, methodBody);
						methods.Add(item);
					}
				}
			}
			// No private method section is written when no parameter has a get body.
			if (methods.Count > 0) {
				WriteMethodCollection(_context, GeneratorTokenVisibility.Private, methods);
			}
		}

		private void WriteProtectedMethods() {
			var methods = new Collection<MethodCollectionItem>();
			WriteMethod_InitializeOwnProperties(methods);
			WriteMethod_InitializeParameterValues(methods);
			// ProcessGenerator adds its assign method to the same protected collection.
			ProcessGenerator.WriteMethodAssign(methods, _className, _subProcessElement);
			WriteMethodCollection(_context, GeneratorTokenVisibility.Protected, methods);
		}

		#endregion

		#region Private Methods: Write Properties

		private void WriteParameterAsClassProperty(Collection<PropertyCollectionItem> properties,
				ProcessSchemaParameter parameter) {
			string parameterName = parameter.Name;
			string parameterType = GeneratorUtilities.GenerateTypeAlias(parameter.DataValueType.ValueType);
			// Each property reads and writes the underlying parameter by name, e.g. "return
			// GetParameterValue<T>(\"Amount\");" with T the generated type alias.
			var getValueBody = new Collection<string>() {
				string.Format("return GetParameterValue<{0}>(\"{1}\");", parameterType, parameterName)
			};
			var setValueBody = new Collection<string>() {
				string.Format("SetParameterValue(\"{0}\", value);", parameterName)
			};
			var item = new PropertyCollectionItem(parameterName, parameterType, getValueBody, setValueBody);
			properties.Add(item);
		}

		private void WritePublicProperties() {
			var properties = new Collection<PropertyCollectionItem>();
			// Parameters come from the called schema, not from the process that contains the
			// element.
			foreach (ProcessSchemaParameter parameter in _subProcessElement.Schema.Parameters) {
				WriteParameterAsClassProperty(properties, parameter);
			}
			WritePropertyCollection(_context, GeneratorTokenVisibility.Public, properties);
		}

		private void WriteProperties() {
			WritePublicProperties();
		}

		#endregion

		#region Private Methods: Common

		private void WriteConstructor() {
			ProcessSchema schema = _subProcessElement.Schema;
			// InitialSchemaUId is set to the called schema's UId.
			var methodBody = new Collection<string> {
				string.Format("InitialSchemaUId = {0};", GeneratorUtilities.GenerateValue(schema.UId))
			};
			string flowElementType = ProcessGenerator.GetFlowNodeSchemaName(_subProcessElement);
			// The constructor takes the user connection and the owning flow node type, forwarding
			// both to the base constructor.
			string signature = "UserConnection userConnection, " + flowElementType + " process";
			WriteConstructor(_context, _className, GeneratorTokenVisibility.Public,
				signature, true, "userConnection, process", methodBody);
		}

		#endregion

		#region Constructors: Internal

		internal SubProcessClassGenerator(GeneratorContext context,
				ProcessSchemaSubProcess subProcessElement,
				Collection<Tuple<string, string, PropertyCollectionItem>> initialData) {
			ValidateUtilities.CheckArgumentNull(context, "context");
			ValidateUtilities.CheckArgumentNull(subProcessElement, "subProcessElement");
			ValidateUtilities.CheckArgumentNull(initialData, "initialData");
			_context = context;
			_subProcessElement = subProcessElement;
			_initialData = initialData;
			// The class name is computed once here and reused for the header, constructor and
			// assign method.
			_className = ProcessGenerator.GetProcessElementClassName(_subProcessElement);
		}

		#endregion


		private readonly GeneratorContext _context;
		private readonly ProcessSchemaSubProcess _subProcessElement;
		private readonly Collection<Tuple<string, string, PropertyCollectionItem>> _initialData;
		private readonly string _className;

		internal string ClassName {
			get {
				return _className;
			}
		}

		private string GetPropertyInitialValueMethodName(string parameterName) {
			return "Get" + parameterName + "InitialValue";
		}

		#region Internal Methods

		internal void WriteClass() {
			WriteClassRegion(_context, _className, GeneratorTokenVisibility.Private);
			var excludeDocumentationSection = GetExcludeDocumentationSection();
			WriteClassName(_context, _className, "SubProcessProxy", false, false,
				string.Empty, string.Empty, GeneratorTokenVisibility.Public, excludeDocumentationSection);
			WriteRegion(_context, RegionTokenType.Constructors, GeneratorTokenVisibility.Public);
			WriteConstructor();
			WriteProperties();
			WriteMethods();
			// Closes two opened generator tokens; adding or removing a class-level token above
			// would need this count changed.
			_context.CloseOpenedTokens(2);
		}

		#endregion

	}

}
