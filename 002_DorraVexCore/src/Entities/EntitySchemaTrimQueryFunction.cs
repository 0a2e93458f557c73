/*
 * Trims a text expression inside an entity schema query. The single argument is written to
 * metadata as a nested object under a private key, read back by ApplyMetaDataValue and copied into
 * a new object on clone. It must be set before the query is built, where it becomes its database
 * form wrapped in a database trim function. The result type is taken straight from the argument,
 * so a trimmed text column keeps that column's type.
 */
namespace DorraVex.Core.Entities
{
	#region Using Directives

	using DorraVex.Common;

	#endregion

	#region Class: EntitySchemaTrimQueryFunction

		public class EntitySchemaTrimQueryFunction : EntitySchemaQueryFunction
		{
			/// <summary>
			/// Metadata key under which the argument expression is written as a nested object.
			/// </summary>
			private const string ExpressionPropertyName = "HV1";

			public EntitySchemaTrimQueryFunction(EntitySchemaQuery parentQuery)
					: base(parentQuery) { }

			public EntitySchemaTrimQueryFunction(EntitySchemaQuery parentQuery, EntitySchemaQueryExpression expression)
					: base(parentQuery) {
				Expression = expression;
			}

			/// <summary>
			/// The argument is copied into a new expression object, so the clone does not share it
			/// with the source.
			/// </summary>
			public EntitySchemaTrimQueryFunction(EntitySchemaTrimQueryFunction source)
					: base(source) {
				if (source.Expression != null) {
					Expression = new EntitySchemaQueryExpression(source.Expression);
				}
			}

			#region Properties: Public

			public override string QueryAlias {
				get {
					return "Trim";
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
				// A missing argument stops the build with a localized state error.
				if (Expression == null) {
					throw new InvalidObjectStateException(
							new LocalizableString("DorraVex.Core",
							"Common.Exception.FunctionArgumentIsUndefined"), "CheckExpression");
				}
				var trimQueryFunction = new DB.TrimQueryFunction(
						Expression.CreateQueryColumnExpression(dbSecurityEngine));
				return new DB.QueryColumnExpression(trimQueryFunction);
			}

			public override DataValueType GetResultDataValueType(DataValueTypeManager dataValueTypeManager) {
				// Passes the argument's type through unchanged, since trimming does not change it.
				return Expression.GetResultDataValueType(dataValueTypeManager);
			}

			public override bool GetIsSupportedDataValueType(DataValueType dataValueType) {
				// Only text arguments are accepted.
				return (dataValueType is TextDataValueType);
			}

			/// <summary>
			/// Produces the localized caption followed by the argument's caption in parentheses,
			/// for example "Trim(Name)".
			/// </summary>
			public override string GetCaption() {
				return new LocalizableString("DorraVex.Core",
						"EntitySchemaQueryTrimFunction.Caption") + "(" + Expression.GetCaption() + ")";
			}

			public override EntitySchemaQueryExpressionCollection GetArguments() {
				EntitySchemaQueryExpressionCollection result = base.GetArguments();
				result.Add(Expression);
				return result;
			}

			public override object Clone() {
				return new EntitySchemaTrimQueryFunction(this);
			}
			#endregion
		}

	#endregion

}
