/*
 * Renders a process schema as PlantUML text for debugging. A private Builder accumulates the text:
 * Start opens the diagram, then either the schema's parameters or a runtime flow schema's elements
 * and sequence flows are appended, and End closes it. Elements must be appended before flows,
 * because flows are named through the UId-to-name map that AppendNode fills. GetDebugInfo picks a
 * generator by a type key, or returns an HTML list of links to both kinds.
 */
namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reflection;
	using System.Text;
	using DorraVex.Common;

	internal class ProcessSchemaDebugInfoGenerator
	{
		#region Constructors: Public

		public ProcessSchemaDebugInfoGenerator(BaseProcessSchema schema) {
			_schema = schema;
			// The keys are the type values that GetDebugInfo accepts, and they match the names on
			// its link page.
			_actions = new Dictionary<string, Action<DebugInfo>> {
				{"plantUml_parameters", GeneratePlantUmlParameters},
				{"plantUml_flowSchema", GeneratePlantUmlFlowSchema}
			};
		}

		#endregion

		#region Nested: Private

		private class Builder
		{
			#region Constructors: Public

			public Builder(BaseProcessSchema schema, string[] excludeProperties = null) {
				_schema = schema;
				// Excluded property names compare case-insensitively; FlowSchema, Name and
				// DataWriterSettings are always skipped, and any names from the caller are added
				// to them.
				_excludeProperties = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
					"FlowSchema",
					"Name",
					"DataWriterSettings"
				};
				if (excludeProperties != null) {
					excludeProperties.ForEach(name => _excludeProperties.Add(name));
				}
			}

			#endregion

			#region Methods: Private

			private string FindNodeName(Guid elementUId) {
				// An unknown UId yields placeholder text instead of throwing, so a flow to an
				// element that was never appended still produces a line.
				if (!_nodeMap.TryGetValue(elementUId, out string result)) {
					return $"not exist element {elementUId}";
				}
				return result;
			}

			private void DumpParametrizedNode(IParametrizedProcessSchemaElement node) {
				// The caption is taken from the user-task type first, then from the schema element
				// type; if neither applies it is null and prints as empty.
				LocalizableString caption = (node as BaseProcessUserTaskSchema)?.Caption ??
					(node as BaseProcessSchemaElement)?.Caption;
				_body.AppendLine("class " + node.Name + " {");
				_body.AppendLine($"+Caption: {caption}");
				foreach (ProcessSchemaParameter parameter in node.Parameters) {
					string parameterCaption = string.IsNullOrWhiteSpace(parameter.Caption) ? parameter.Name : parameter.Caption;
					_body.AppendLine($"+{parameter.UId} {parameterCaption}");
					DumpParameter(parameter);
				}
				_body.AppendLine("}");
			}

			/// <summary>
			/// Nested item properties are written depth-first as flat lines in the same class body,
			/// so nesting shows only through their order.
			/// </summary>
			private void DumpParameter(ProcessSchemaParameter parameter) {
				foreach (ProcessSchemaParameter item in parameter.ItemProperties) {
					string parameterCaption = string.IsNullOrWhiteSpace(item.Caption) ? item.Name : item.Caption;
					_body.AppendLine($"+{item.UId} {parameterCaption}");
					DumpParameter(item);
				}
			}

			private void AppendProperty(FlowElement element, PropertyInfo property) {
				if (_excludeProperties.Contains(property.Name)) {
					return;
				}
				object value = property.GetValue(element);
				// Enumerables with no items are skipped, which also drops empty strings; other
				// values print only when non-null and unequal to the type's default, and enums
				// print by member name.
				var enumerable = value as System.Collections.IEnumerable;
				if (enumerable != null && !enumerable.GetEnumerator().MoveNext()) {
					return;
				}
				if (value != null && !value.Equals(property.PropertyType.GetDefValue())) {
					string strTypeValue = property.PropertyType.IsEnum ? Enum.GetName(property.PropertyType, value) :
						(value != null ? value.ToString() : null);
					_body.AppendLine("+" + property.Name + ": " + strTypeValue);
				}
			}

			#endregion

			#region Methods: Public

			public void Start(string title) {
				_body.AppendLine("@startuml");
				_body.AppendLine("title " + title);
			}

			public void AppendNode(FlowElement element) {
				// The counter is 1-based and follows append order, so __index shows each element's
				// position in the sequence passed in.
				_nodeCounter++;
				_nodeMap[element.UId] = element.Name;
				_body.AppendLine("class " + element.Name + " {");
				_body.AppendLine($"+__index: {_nodeCounter}");
				// The caption comes from the design-time element with the same UId and is written
				// only when it is not blank.
				BaseProcessSchemaElement schemaElement = _schema.BaseElements.FindByUId(element.UId);
				if (!string.IsNullOrWhiteSpace(schemaElement?.Caption)) {
					_body.AppendLine($"+Caption: {schemaElement.Caption}");
				}
				// Both public and non-public instance properties of the element's actual runtime
				// type are reflected.
				var flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
				foreach (PropertyInfo property in element.GetType().GetProperties(flags)) {
					AppendProperty(element, property);
				}
				_body.AppendLine("}");
				// Iterator gateways and iteration tokens are kept for End, which links each of
				// them to its iterable element.
				if (element is FlowJoinIteratorGateway || element is FlowIterationToken) {
					_customRelationElements.Add(element);
				}
			}

			public void AppendEdge(SequenceFlow edge) {
				_edgeCounter++;
				string strSource = FindNodeName(edge.SourceFlowElementUId);
				string strTarget = FindNodeName(edge.TargetFlowElementUId);
				// Conditional flows use an o-- link with the expression text, plus a note that
				// lists only the non-empty result parameter name, activity results and pressed
				// buttons; other flows use a plain arrow. Both kinds carry the 1-based edge
				// number.
				if (edge is ConditionalSequenceFlow sequenceFlow) {
					_body.AppendLine(string.Format("{0} o-- {1} : [{2}] {3}", strTarget, strSource, _edgeCounter,
						sequenceFlow.ExpressionText));
					var lables = new List<string>();
					if (sequenceFlow.ResultParameterName.IsNotNullOrWhiteSpace()) {
						lables.Add("ResultParameterName: " + sequenceFlow.ResultParameterName);
					}
					if (!sequenceFlow.ActivityResults.IsNullOrEmpty()) {
						lables.Add("ActivityResults: " + string.Join(",", sequenceFlow.ActivityResults));
					}
					if (!sequenceFlow.PressedButtonsCode.IsNullOrEmpty()) {
						lables.Add("PressedButtonsCode: " + string.Join(",", sequenceFlow.PressedButtonsCode));
					}
					if (lables.Any()) {
						_body.AppendLine("note on link");
						lables.ForEach(l => _body.AppendLine(l));
						_body.AppendLine("end note");
					}
				} else {
					_body.AppendLine(string.Format("{0} <-- {1}: [{2}]", strTarget, strSource, _edgeCounter));
				}
			}

			public void End() {
				foreach (FlowElement element in _customRelationElements) {
					string strSource = FindNodeName(element.UId);
					Guid iterableUId = Guid.Empty;
					string strTarget;
					if (element is FlowJoinIteratorGateway iteratorGateway) {
						iterableUId = iteratorGateway.IterableElementUId;
					} else if (element is FlowIterationToken iterationToken) {
						iterableUId = iterationToken.IterableElementUId;
					} else {
						continue;
					}
					strTarget = FindNodeName(iterableUId);
					// Drawn as a dotted red link that points from the iterating element to its
					// iterable element.
					_body.AppendLine(strTarget + " <.. " + strSource + " #red: IterableElement");
				}
				_body.AppendLine("@enduml");
			}

			public void AppendParametersInfo() {
				// The schema itself is dumped first, followed by every base element that carries
				// parameters.
				DumpParametrizedNode(_schema);
				foreach (IParametrizedProcessSchemaElement element in _schema.BaseElements.OfType<IParametrizedProcessSchemaElement>()) {
					DumpParametrizedNode(element);
				}
			}

			public override string ToString() {
				return _body.ToString();
			}
			#endregion

			#region Fields: Private

			private readonly BaseProcessSchema _schema;
			private int _nodeCounter;
			private int _edgeCounter;
			private readonly StringBuilder _body = new StringBuilder();
			private readonly Dictionary<Guid, string> _nodeMap = new Dictionary<Guid, string>();
			private readonly HashSet<string> _excludeProperties;
			private readonly List<FlowElement> _customRelationElements = new List<FlowElement>();
			#endregion
		}

		public class DebugInfo
		{
			public string Body { get; set; }
			public string ContentType { get; set; }
		}

		#endregion

		#region Methods: Private

		private void GeneratePlantUmlParameters(DebugInfo debugInfo) {
			debugInfo.Body = GeneratePlantUmlParameters();
		}

		private void GeneratePlantUmlFlowSchema(DebugInfo debugInfo) {
			// The runtime flow schema is fetched by the schema's Id from the internal flow engine
			// state service.
			IFlowSchemaManager manager = ProcessServiceProvider.GetInstance().InternalFlowEngineStateService;
			FlowSchema schema = manager.GetFlowSchema(_schema.Id);
			debugInfo.Body = GeneratePlantUmlFlowSchema(schema);
		}

		#endregion

		#region Methods: Public

		public string GeneratePlantUmlFlowSchema(FlowSchema schema, params string[] excludeProperties) {
			var builder = new Builder(_schema, excludeProperties);
			builder.Start($"Flow schema {schema.Name} [{schema.SchemaId}]");
			schema.FlowElements.ForEach(builder.AppendNode);
			schema.SequenceFlows.ForEach(builder.AppendEdge);
			builder.End();
			return builder.ToString();
		}

		public string GeneratePlantUmlParameters() {
			var builder = new Builder(_schema);
			builder.Start($"Parameters of {_schema.Name} [{_schema.UId}]");

			builder.AppendParametersInfo();

			builder.End();
			return builder.ToString();
		}

		public DebugInfo GetDebugInfo(string baseUrl, string type) {
			var info = new DebugInfo { ContentType = "text/plain" };
			// A null type is treated as empty and falls through to the link page; known types
			// produce plain text.
			if (_actions.TryGetValue(type ?? string.Empty, out Action<DebugInfo> action)) {
				action(info);
				return info;
			}
			info.ContentType = "text/html";
			string[] types = { "plantUml_parameters", "plantUml_flowSchema" };
			// Example: for manager M and schema S, each link reads
			// baseUrl?manager=M&schema=S&type= followed by the type key, and the links are joined
			// with <br>.
			string urlTemplate = "manager=" + _schema.Manager.Name + "&schema=" + _schema.Name + "&type=";
			IEnumerable<string> urls = types.Select(t => "<a href='" + baseUrl + "?" + urlTemplate + t + "'>" +
				t + "</a>");
			info.Body = string.Join("<br>", urls);
			return info;
		}
		#endregion

		#region Fields: Private

		private readonly BaseProcessSchema _schema;
		private readonly Dictionary<string, Action<DebugInfo>> _actions;
		#endregion
	}
}
