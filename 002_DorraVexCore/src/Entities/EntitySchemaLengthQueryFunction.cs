/*
 * Measures the length of a text or binary expression inside an entity schema query and reports it
 * as an integer. The single argument is written to metadata as a nested object under a private key
 * and read back by ApplyMetaDataValue. It is copied into a new object when the function is cloned.
 * When the query is built, the argument's result type is resolved through the parent query's type
 * manager. A binary argument then selects the database data-length function, and any other type
 * selects the plain length function.
 */
namespace DorraVex.Core.Entities
{
	#region Using Directives

	using DorraVex.Common;

	#endregion

	#region Class: EntitySchemaLengthQueryFunction

		public class EntitySchemaLengthQueryFunction : EntitySchemaQueryFunction
		{
			/// <summary>
			/// Metadata key under which the argument expression is written as a nested object.
			/// </summary>
			private const string ExpressionPropertyName = "HV2";

			public EntitySchemaLengthQueryFunction(EntitySchemaQuery parentQuery)
					: base(parentQuery) { }

			public EntitySchemaLengthQueryFunction(EntitySchemaQuery parentQuery, EntitySchemaQueryExpression expression)
					: base(parentQuery) {
				Expression = expression;
			}

			/// <summary>
			/// The argument is copied into a new expression object, so the clone does not share it
			/// with the source.
			/// </summary>
			public EntitySchemaLengthQueryFunction(EntitySchemaLengthQueryFunction source)
					: base(source) {
				if (source.Expression != null) {
					Expression = new EntitySchemaQueryExpression(source.Expression);
				}
			}

			#region Properties: Public

			public override string QueryAlias {
				get {
					return "Length";
				}
			}

			public EntitySchemaQueryExpression Expression { get; set; }

			#endregion

			#region Methods: Protected

			protected override void ApplyMetaDataValue(DataReader reader) {
				base.ApplyMetaDataValue(reader);
				// Steps into the nested object for the expression's own keys, and ReadOut returns
				// to the function's level.
				if(reader.CurrentName == ExpressionPropertyName) {
					Expression = new EntitySchemaQueryExpression();
					reader.ReadInto();
					Expression.ReadMetaData(reader);
					reader.ReadOut();
				}
			}

			#endregion

			#region Methods: Internal

			internal override void AddUsingJoinedExpressions(
					System.Collections.ObjectModel.Collection<EntitySchemaQueryExpression> expressions) {
				if (Expression != null) {
					Expression.AddUsingJoinedExpressions(expressions);
				}
			}

			#endregion

			#region Methods: Public

			public override void WriteMetaData(DataWriter writer) {
				base.WriteMetaData(writer);
				if (Expression != null) {
					writer.WriteStartObject(ExpressionPropertyName);
					Expression.WriteMetaData(writer);
					writer.WriteFinishObject();
				}
			}

			public override DB.QueryColumnExpression
						CreateQueryColumnExpression(DB.DBSecurityEngine dbSecurityEngine) {
				if (Expression == null) {
					throw new InvalidObjectStateException(
							new LocalizableString("DorraVex.Core",
							"Common.Exception.FunctionArgumentIsUndefined"), "CheckExpression");
				}
				DB.QueryFunction queryFunction;
				// Resolves the argument type through the parent query's type manager rather than
				// the security engine's connection.
				DataValueType resultDataValueType = Expression.GetResultDataValueType(ParentQuery.DataValueTypeManager);
				// A binary column gives DataLengthQueryFunction; a text column, or any other
				// non-binary type, gives LengthQueryFunction.
				if (resultDataValueType is BinaryDataValueType) {
					queryFunction = new DB.DataLengthQueryFunction(
							Expression.CreateQueryColumnExpression(dbSecurityEngine));
				} else {
					queryFunction = new DB.LengthQueryFunction(
							Expression.CreateQueryColumnExpression(dbSecurityEngine));
				}
				return new DB.QueryColumnExpression(queryFunction);
			}

			public override DataValueType GetResultDataValueType(DataValueTypeManager dataValueTypeManager) {
				return dataValueTypeManager.GetInstanceByName("Integer");
			}

			/// <summary>
			/// Accepts exactly the two kinds of argument that the build step distinguishes.
			/// </summary>
			public override bool GetIsSupportedDataValueType(DataValueType dataValueType) {
				return (dataValueType is BinaryDataValueType) || (dataValueType is TextDataValueType);
			}

			/// <summary>
			/// Produces the localized caption followed by the argument's caption in parentheses,
			/// for example "Length(Name)" for an argument captioned "Name".
			/// </summary>
			public override string GetCaption() {
				return new LocalizableString("DorraVex.Core",
						"EntitySchemaQueryLengthFunction.Caption") + "(" + Expression.GetCaption() + ")";
			}

			public override EntitySchemaQueryExpressionCollection GetArguments() {
				EntitySchemaQueryExpressionCollection result = base.GetArguments();
				result.Add(Expression);
				return result;
			}

			public override object Clone() {
				return new EntitySchemaLengthQueryFunction(this);
			}
			#endregion
		}

	#endregion

}
