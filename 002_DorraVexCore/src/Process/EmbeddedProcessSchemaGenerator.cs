/*
 * Generates C# source for embedded process schemas by specializing the base process schema
 * generator. WriteProcessCode copies the resource's generic constraint and type parameter into
 * ParentGenericConstraint and GenericTypeParameter, lets the base write the process class, then
 * writes a public class deriving from the generic form of the resource name with a UserConnection
 * constructor. For partial resources whose schema has no user-defined code, it closes two opened
 * tokens and appends a partial class with the schema's methods. The overrides change individual
 * members: signal catch events get a Message initializer, catch events after non-gateway nodes are
 * recorded in ActivatedEventElements, MetaPath parameter initialization is skipped, and
 * CloneShallow defers to the base.
 */
namespace DorraVex.Core.Process
{
	using System;
	using System.CodeDom;
	using System.Collections.ObjectModel;
	using System.Linq;
	using DorraVex.Common;
	using DorraVex.Core.CodeGeneration;
	
	public abstract class EmbeddedProcessSchemaGenerator: ProcessSchemaGenerator
	{

		#region Constructors: Protected

		protected EmbeddedProcessSchemaGenerator(UserConnection userConnection, string namespaceName)
			: base(userConnection, namespaceName) {}

		#endregion

		#region Initialization

		/// <summary>
		/// Name of the extra typed property that WriteProcessProperties may emit; it starts empty
		/// and is exposed read-only through TargetPropertyName.
		/// </summary>
		protected string _targetPropertyName = string.Empty;

		#endregion

		#region Properties: Public

		public string ParentGenericConstraint { get; set; }

		public string GenericTypeParameter { get; set; }

		public string TargetPropertyName {
			get {
				return _targetPropertyName;
			}
		}

		#endregion

		#region Methods: Protected

		#region Methods: Write

		protected override void WriteProcessIntermediateCatchSignalEventProperties(GeneratorContext context,
			Collection<CodeGenerator.PropertyCollectionItem> publicProperties, ProcessSchemaIntermediateCatchSignalEvent catchEvent) {
			// Default type name, which WriteFlowElementPropertyType may replace with a more
			// specific one.
			string flowElementType = "ProcessIntermediateCatchSignalEvent";
			string flowElementName = catchEvent.Name;
			// Backing field name for the generated property, e.g. a catch event named "SignalA"
			// gives "_signalA".
			string fieldName = "_" + StringUtilities.ToLowerCamelCase(flowElementName);
			flowElementType = WriteFlowElementPropertyType(context, catchEvent, flowElementType);
			// The only extra initializer line sets Message to the event's message text inside
			// quotes, e.g. Message "OrderSaved" gives the line Message = "OrderSaved".
			var initializeExpressions = new Collection<string>() {
				string.Concat("\tMessage = \"", catchEvent.Message, "\"")
			};
			publicProperties.Add(new CodeGenerator.PropertyCollectionItem(flowElementName, flowElementType,
				GenerateFlowElementObjectInitializer(
					catchEvent, fieldName, flowElementType, initializeExpressions, null, null, null),
				new CodeGenerator.FieldToken(fieldName, flowElementType)));
		}
		
		#endregion

		protected override void PrepareNextIntermediateCatchSignalEvent(ProcessSchemaFlowNode flowNode, 
			ProcessSchemaIntermediateCatchSignalEvent nextFlowNode, Collection<string> executedMethodBody, 
			bool isActivityConditionalFlow) {
			// Types are compared exactly, so only these four gateway classes themselves skip the
			// activation code; after a gateway nothing is emitted.
			if (flowNode.GetType() == typeof(ProcessSchemaParallelGateway)
			    || flowNode.GetType() == typeof(ProcessSchemaExclusiveGateway)
			    || flowNode.GetType() == typeof(ProcessSchemaInclusiveGateway)
			    || flowNode.GetType() == typeof(ProcessSchemaEventBasedGateway)) {
				return;
			}
			// The emitted code adds the event name to ActivatedEventElements only if it is not
			// there yet, so repeated execution keeps a single entry.
			executedMethodBody.Add("\t\t\tif (!ActivatedEventElements.Contains(\"" + nextFlowNode.Name + "\")) {");
			executedMethodBody.Add("\t\t\t\tActivatedEventElements.Add(\"" + nextFlowNode.Name + "\");");
			executedMethodBody.Add("\t\t\t}");
			// Only a closing brace is written here, so the block it ends must have been opened
			// before this call for the activity's conditional flow; it must follow the activation
			// lines, or the generated method would not balance its braces.
			if (isActivityConditionalFlow) {
				executedMethodBody.Add("\t\t\t}");
			}
		}
		
		protected override void AddInitializeMetaPathParameterValuesMethod(ProcessSchema schema, 
			Collection<CodeGenerator.MethodCollectionItem> protectedMethods) {
			//do not initialized parameter values from MetaPath
		}

		protected override void WriteCloneShallowMethodBody(ProcessSchema schema, 
			Collection<string> cloneShallowMethodBody) {
			// The generated CloneShallow copies nothing of its own and returns the base result.
			cloneShallowMethodBody.Add("return base.CloneShallow();");
		}

		#region Methods: Write

		protected override void WriteProcessProperties(GeneratorContext context, ProcessSchema processSchema,
			Collection<CodeGenerator.PropertyCollectionItem> publicProperties) {
			base.WriteProcessProperties(context, processSchema, publicProperties);
			// The property is skipped only when both tests fail; it is written if
			// ParentGenericConstraint equals the target property name or if the parent schema is
			// the default process schema.
			if (!string.Equals(ParentGenericConstraint, _targetPropertyName) &&
				!Equals(processSchema.ParentSchema.UId, ProcessSchemaManager.DefSchema.UId)) {
				return;
			}
			string fieldName = "_" + StringUtilities.ToLowerCamelCase(_targetPropertyName);
			// A plain get/set property of type GenericTypeParameter over the backing field, e.g.
			// target "Entity" gives field "_entity".
			CodeGenerator.PropertyCollectionItem processProperty = new CodeGenerator.PropertyCollectionItem(_targetPropertyName,
				GenericTypeParameter, new Collection<string>() {
					"return " + fieldName + ";"
				}, new Collection<string>() {
					fieldName + " = value;"
				}, new CodeGenerator.FieldToken(fieldName, GenericTypeParameter));
			// Written directly through WriteProperty, not added to publicProperties, so it is
			// emitted as soon as the base properties are done.
			WriteProperty(context, processProperty.PropertyName, GeneratorTokenVisibility.Public,
				processProperty.PropertyType, processProperty.GetterBody, processProperty.SetterBody,
				processProperty.FieldToken);
		}
		
		#endregion
		
		#endregion

		#region Methods: Internal

		/// <summary>
		/// Writes a public partial class region and header with type parameter "TEntity" and fills
		/// it with the schema's methods, taking ParentSchema into account. Methods to decorate are
		/// written as protected only when there are any, while the public collection is always
		/// written.
		/// </summary>
		internal void WritePartialClass(GeneratorContext context, ProcessSchema processSchema, string className) {
			WriteClassRegion(context, className, GeneratorTokenVisibility.Public);
			WriteClassName(context, className, null, true, true, "TEntity", string.Empty,
				GeneratorTokenVisibility.Public, null);
			var publicMethods = new Collection<CodeGenerator.MethodCollectionItem>();
			var methodsToDecorate = new Collection<CodeGenerator.MethodCollectionItem>();
			AddSchemaMethods(processSchema, processSchema.ParentSchema, methodsToDecorate, publicMethods);
			if (methodsToDecorate.Any()) {
				WriteMethodCollection(context, GeneratorTokenVisibility.Protected, methodsToDecorate);
			}
			WriteMethodCollection(context, GeneratorTokenVisibility.Public, publicMethods);
		}
		
		#endregion

		#region Methods: Public

		public override void WriteProcessCode(GeneratorContext context, SchemaCodeGeneratorResource<ProcessSchema> resource,
			GeneratorTokenVisibility sourceVisibility) { 
			// These are stored before any base generation runs, because WriteProcessProperties
			// reads them.
			ParentGenericConstraint = resource.ParentGenericConstraint;
			GenericTypeParameter = resource.GenericTypeParameter;
			base.WriteProcessCode(context, resource, sourceVisibility);
			WriteClassRegion(context, resource.Name, GeneratorTokenVisibility.Public);
			// The class derives from the generic form of its own name, e.g. name "MyProc" with
			// constraint "Account" gives base type "MyProc<Account>".
			WriteClassName(context, resource.Name, string.Concat(resource.Name,
				"<", resource.GenericConstraint, ">"), false, false, string.Empty, string.Empty,
				GeneratorTokenVisibility.Public, GetExcludeDocumentationSection());
				// The constructor takes a UserConnection and passes it on to the base constructor.
				WriteConstructor(context, resource.Name, GeneratorTokenVisibility.Public, 
				"UserConnection userConnection", true, "userConnection", new Collection<string>());
			if (!resource.IsPartial) {
				return;
			}
			// The cast throws InvalidCastException if a partial resource's Item is not an
			// EmbeddedProcessSchema.
			var processSchema = (EmbeddedProcessSchema)resource.Item;
			// Schemas with user-defined code get no generated partial class.
			if (processSchema.HasUserDefinedCode) {
				return;
			}
			context.CloseOpenedTokens(2);
			WritePartialClass(context, processSchema, resource.Name);

		}

		#endregion

	}
}
