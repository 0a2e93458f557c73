/*
 * Decides whether a process schema can be interpreted or must be compiled, by adding rules to the
 * base default rule set. Each nested rule inspects one aspect of the schema and returns a result
 * whose Results list holds one entry per finding, with ExecutionMode set to Compile or
 * CompileInterpretable. A rule with no finding returns an empty result. The parameter
 * constant-values rule is added only when its feature setting is on.
 */
namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Common;

	#region Class: ProcessInterpretationValidator

	internal sealed class ProcessInterpretationValidator : BaseInterpretationValidator<ProcessSchema>
	{

		#region Constructors: Public

		public ProcessInterpretationValidator(UserConnection userConnection) : base(userConnection)
		{
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Rules are appended after the base defaults in a fixed order, and the list is built anew
		/// on each call.
		/// </summary>
		protected internal override List<IProcessSchemaValidationRule> GetDefaultValidationRules(ProcessSchema schema) {
			var rules = base.GetDefaultValidationRules(schema);
			rules.Add(new ForceCompileRule(schema));
			rules.Add(new CreatedInVersionRule(schema));
			rules.Add(new SchemaElementsRule(schema));
			rules.Add(new SchemaMethodsRule(schema));
			rules.Add(new ChangedSchemaMethodsRule(schema));
			rules.Add(new ParameterValuesValidationRule(schema, UserConnection));
			if (GlobalAppSettings.FeatureUseParameterConstValuesValidationRule) {
				rules.Add(new ParameterConstValuesValidationRule(schema, UserConnection));
			}
			return rules;
		}

		#endregion

		#region Nested Class: CreatedInVersionRule

		/// <summary>
		/// Flags schemas whose CreatedInVersion the flow engine does not support, setting Compile
		/// and a message on the top-level result itself rather than adding a child entry.
		/// </summary>
		private class CreatedInVersionRule : ProcessSchemaValidationRule<ProcessSchema>
		{

			#region Constructors: Public

			public CreatedInVersionRule(ProcessSchema schema) : base(schema)
			{
			}

			#endregion

			#region Methods: Public

			public override IProcessValidationResult Validate() {
				var result = new ProcessValidationResult {
					Results = new LinkedList<IProcessValidationResult>()
				};
				if (!CommonProcessUtilities.GetIsVersionSupportedByFlowEngine(Schema.CreatedInVersion)) {
					result.Message = new LocalizableString("DorraVex.Core",
						"ProcessSchema.CreatedInPreviousApplicationVersion.Message");
					result.ExecutionMode = ExecutionMode.Compile;
				}
				return result;
			}

			#endregion

		}

		#endregion

		#region Nested Class: ForceCompileRule

		/// <summary>
		/// Forces Compile whenever the schema has UseForceCompile set, whatever its contents.
		/// </summary>
		private class ForceCompileRule : ProcessSchemaValidationRule<ProcessSchema>
		{

			#region Constructors: Public

			public ForceCompileRule(ProcessSchema schema) : base(schema)
			{
			}

			#endregion

			#region Methods: Public

			public override IProcessValidationResult Validate() {
				var result = new ProcessValidationResult {
					Results = new LinkedList<IProcessValidationResult>()
				};
				if (Schema.UseForceCompile) {
					result.ExecutionMode = ExecutionMode.Compile;
					result.Message = new LocalizableString("DorraVex.Core",
						"ProcessSchema.ForceCompileEnabled.Message");
				}
				return result;
			}

			#endregion

		}

		#endregion

		#region Nested Class: SchemaElementsRule

		private class SchemaElementsRule : ProcessSchemaValidationRule<ProcessSchema>
		{

			#region Constructors: Public

			public SchemaElementsRule(ProcessSchema schema) : base(schema)
			{
			}

			#endregion

			#region Methods: Private

			/// <summary>
			/// Walks flow elements depth-first and descends into ESP elements, cast to event
			/// subprocesses, so nested elements are checked too. EBG elements add a Compile entry
			/// unless the interpretable-only feature is on. ST elements, cast to script tasks, add
			/// one only when they do not use the flow-engine script version. Every other element
			/// type adds nothing.
			/// </summary>
			private void InternalValidate(IEnumerable<ProcessSchemaFlowElement> flowElements,
					LinkedList<IProcessValidationResult> results) {
				foreach (ProcessSchemaFlowElement flowElement in flowElements) {
					IProcessValidationResult result = null;
					switch (flowElement.BpmnElementName) {
						case "EBG": {
							if (GlobalAppSettings.FeatureUseInterpretableProcessOnly) {
								// continue skips the null check below, which has the same effect
								// as leaving result null.
								continue;
							}
							result = new ProcessValidationResult {
								Message = flowElement.Name,
								ExecutionMode = ExecutionMode.Compile
							};
							break;
						}
						case "ST": {
							var schemaScriptTask = (ProcessSchemaScriptTask)flowElement;
							if (schemaScriptTask.UseFlowEngineScriptVersion) {
								break;
							}
							result = new ProcessValidationResult {
								Message = schemaScriptTask.Name,
								ExecutionMode = ExecutionMode.Compile
							};
							break;
						}
						case "ESP": {
							var subprocess = (ProcessSchemaEventSubProcess)flowElement;
							InternalValidate(subprocess.FlowElements, results);
							break;
						}
					}
					if (result != null) {
						results.AddLast(result);
					}
				}
			}

			#endregion

			#region Methods: Public

			public override IProcessValidationResult Validate() {
				var results = new LinkedList<IProcessValidationResult>();
				InternalValidate(Schema.FlowElements, results);
				return new ProcessValidationResult {
					Results = results
				};
			}

			#endregion

		}

		#endregion

		#region Nested Class: SchemaMethodsRule

		private class SchemaMethodsRule : ProcessSchemaValidationRule<ProcessSchema>
		{

			#region Constructors: Public

			public SchemaMethodsRule(ProcessSchema schema) : base(schema)
			{
			}

			#endregion

			#region Methods: Public

			public override IProcessValidationResult Validate() {
				var results = new LinkedList<IProcessValidationResult>();
				SchemaMethodCollection methods = Schema.Methods;
				// A non-blank compiled methods body yields one Compile entry and the individual
				// methods are not inspected; otherwise each method without the flow-engine script
				// version adds its own Compile entry.
				if (Schema.CompiledMethodsBody.IsNotNullOrWhiteSpace()) {
					var methodResult = new ProcessValidationResult {
						Message = new LocalizableString("DorraVex.Core",
							"ProcessSchemaDesigner.Messages.CompiledProcessSchemaMethodsBodyCaption"),
						ExecutionMode = ExecutionMode.Compile
					};
					results.AddLast(methodResult);
				} else {
					foreach (SchemaMethod method in methods) {
						if (!method.UseFlowEngineScriptVersion) {
							var methodResult = new ProcessValidationResult {
								Message = method.Name,
								ExecutionMode = ExecutionMode.Compile
							};
							results.AddLast(methodResult);
						}
					}
				}
				return new ProcessValidationResult {
					Results = results
				};
			}

			#endregion

		}

		#endregion

		#region Nested Class: ChangedSchemaMethodsRule

		private class ChangedSchemaMethodsRule : ProcessSchemaValidationRule<ProcessSchema>
		{

			#region Constructors: Public

			public ChangedSchemaMethodsRule(ProcessSchema schema) : base(schema)
			{
			}

			#endregion

			#region Methods: Private

			/// <summary>
			/// Used when no methods are recorded as changed: if the schema has methods but the
			/// process is not found in the assembly, it adds a single CompileInterpretable entry
			/// listing all method names, such as "Validate, Prepare" for two methods.
			/// </summary>
			private IProcessValidationResult ValidateCompiledMethodsInAssembly(ProcessSchema processSchema) {
				var results = new LinkedList<IProcessValidationResult>();
				var changedMethods = processSchema.ChangedMethods;
				if (changedMethods.IsNullOrEmpty()) {
					var methodNames = processSchema.GetMethodNames();
					bool methodsInSchema = methodNames.IsNotEmpty();
					if (methodsInSchema && !processSchema.ProcessSchemaManager.GetIsProcessExistsInAssembly(processSchema)) {
						var methodResult = new ProcessValidationResult {
							Message = String.Join(", ", methodNames),
							ExecutionMode = ExecutionMode.CompileInterpretable
						};
						results.AddLast(methodResult);
					}
				}
				return new ProcessValidationResult {
					Results = results
				};
			}

			#endregion

			#region Methods: Public

			/// <summary>
			/// Each changed method yields its own CompileInterpretable entry; with none changed,
			/// the check moves to whether the compiled process exists in the assembly.
			/// </summary>
			public override IProcessValidationResult Validate() {
				var changedMethods = Schema.ChangedMethods;
				if (changedMethods.IsNullOrEmpty()) {
					return ValidateCompiledMethodsInAssembly(Schema);
				}
				var results = new LinkedList<IProcessValidationResult>();
				foreach (ChangedSchemaMethod method in changedMethods.Values) {
					var methodResult = new ProcessValidationResult {
						Message = method.Name,
						ExecutionMode = ExecutionMode.CompileInterpretable
					};
					results.AddLast(methodResult);
				}
				return new ProcessValidationResult {
					Results = results
				};
			}

			#endregion

		}

		#endregion

	}

	#endregion

}
