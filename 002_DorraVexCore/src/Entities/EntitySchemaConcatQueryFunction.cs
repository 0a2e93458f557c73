/*
 * Joins several text expressions into one text value inside an entity schema query. The array
 * constructor skips null entries and checks each remaining argument's result type against the
 * supported types before adding it. Arguments live in a collection that is created only on first
 * access, so HasExpressions can test for arguments without creating it. Metadata holds all
 * arguments as one nested object under a private key. When the query is built, each argument is
 * converted in order to its database form and the list is handed to a database concat function.
 * The result type is always looked up by the name "Text".
 */
namespace DorraVex.Core.Entities
{

	using DorraVex.Common;

	#region Class: EntitySchemaConcatQueryFunction

		public class EntitySchemaConcatQueryFunction : EntitySchemaQueryFunction
		{

			#region Fields: Private

			private const string ExpressionsPropertyName = "HV3";

			/// <summary>
			/// Stays null until Expressions is first read or the copy constructor finds arguments
			/// to copy.
			/// </summary>
			private EntitySchemaQueryExpressionCollection _expressions;

			#endregion

			#region Constructors: Public

			public EntitySchemaConcatQueryFunction(EntitySchemaQuery parentQuery)
					: base(parentQuery) { }

			public EntitySchemaConcatQueryFunction(EntitySchemaQuery parentQuery,
					EntitySchemaQueryExpression[] expressions)
					: base(parentQuery) {
				DataValueTypeManager dataValueTypeManager = parentQuery.DataValueTypeManager;
				// Keeps the given order and skips nulls: an array {a, null, b} yields the two
				// arguments a and b, each first passed through the base class's type check.
				foreach (EntitySchemaQueryExpression expression in expressions) {
					if (expression != null) {
						DataValueType dataValueType = expression.GetResultDataValueType(dataValueTypeManager);
						CheckIsSupportedDataValueType(dataValueType);
						Expressions.Add(expression);
					}
				}
			}

			public EntitySchemaConcatQueryFunction(EntitySchemaConcatQueryFunction source)
					: base(source) {
				// An absent or empty source collection leaves _expressions null, so the clone
				// builds its own collection on first access.
				if (source.HasExpressions) {
					// The clone gets its own collection, so adding or removing arguments on it
					// does not change the source.
					_expressions = new EntitySchemaQueryExpressionCollection(source.Expressions);
				}
			}

			#endregion

			#region Properties: Public

			public override string QueryAlias {
				get {
					return "Concat";
				}
			}

			public EntitySchemaQueryExpressionCollection Expressions {
				get {
					// Creates an empty collection bound to the parent query the first time it is
					// read.
					return _expressions ?? (_expressions = new EntitySchemaQueryExpressionCollection(ParentQuery));
				}
				private set {
					_expressions = value;
				}
			}

			public bool HasExpressions {
				get {
					// Reads the field directly, so the check never creates the collection.
					return (_expressions != null) && (_expressions.Count > 0);
				}
			}

			#endregion

			#region Methods: Protected

			protected override void ApplyMetaDataValue(DataReader reader) {
				base.ApplyMetaDataValue(reader);
				// Reads the nested object into the collection returned by Expressions, creating it
				// if needed; ReadOut then returns to the function's level.
				if(reader.CurrentName == ExpressionsPropertyName) {
					reader.ReadInto();
					Expressions.ReadMetaData(reader);
					reader.ReadOut();
				}
			}

			#endregion

			#region Methods: Internal

			internal override void AddUsingJoinedExpressions(
					System.Collections.ObjectModel.Collection<EntitySchemaQueryExpression> expressions) {
				if (HasExpressions) {
					Expressions.AddUsingJoinedExpressions(expressions);
				}
			}

			#endregion

			#region Methods: Public

			public override void WriteMetaData(DataWriter writer) {
				base.WriteMetaData(writer);
				if (HasExpressions) {
					writer.WriteStartObject(ExpressionsPropertyName);
					Expressions.WriteMetaData(writer);
					writer.WriteFinishObject();
				}
			}

			public override DB.QueryColumnExpression
						CreateQueryColumnExpression(DB.DBSecurityEngine dbSecurityEngine) {
				if (dbSecurityEngine == null) {
					throw new ArgumentEmptyException("dbSecurityEngine");
				}
				// At least one argument is required, otherwise the function cannot be built.
				if (!HasExpressions) {
					throw new InvalidObjectStateException(
							new LocalizableString("DorraVex.Core",
							"Common.Exception.FunctionArgumentsAreUndefined"), "Expressions");
				}
				var queryColumnExpressions = new DB.QueryColumnExpressionCollection();
				// Arguments are converted in collection order, which is the order they are joined
				// in.
				foreach (EntitySchemaQueryExpression expression in Expressions) {
					DB.QueryColumnExpression queryColumnExpression = expression.CreateQueryColumnExpression(
							dbSecurityEngine);
					queryColumnExpressions.Add(queryColumnExpression);
				}
				var concatQueryFunction = new DB.ConcatQueryFunction(queryColumnExpressions);
				return new DB.QueryColumnExpression(concatQueryFunction);
			}

			public override EntitySchemaQueryExpressionCollection GetArguments() {
				// Starts from a new collection rather than the base result, and reading
				// Expressions creates the internal collection if it was absent.
				var result = new EntitySchemaQueryExpressionCollection(ParentQuery);
				result.AddRange(Expressions);
				return result;
			}

			public override DataValueType GetResultDataValueType(DataValueTypeManager dataValueTypeManager) {
				return dataValueTypeManager.GetInstanceByName("Text");
			}

			/// <summary>
			/// Only text arguments are accepted, matching the check made in the array constructor.
			/// </summary>
			public override bool GetIsSupportedDataValueType(DataValueType dataValueType) {
				return (dataValueType is TextDataValueType);
			}

			public override string GetCaption() {
				return new LocalizableString("DorraVex.Core",
						"EntitySchemaQueryConcatFunction.Caption");
			}

			public override object Clone() {
				return new EntitySchemaConcatQueryFunction(this);
			}

			#endregion

		}

	#endregion

}
