/*
 * Wraps one argument expression in a database cast to a chosen data value type, so an entity
 * schema query can convert a column or expression to another type. The argument is written to
 * metadata as a nested object and the target type by its UId; ApplyMetaDataValue reads them back
 * one key at a time. On read, the UId is resolved again through the parent query's type manager.
 * When the query is built, the argument becomes its database form and is wrapped in a cast
 * function. The reported result type is the cast type itself, whatever the argument's type.
 */
namespace DorraVex.Core.Entities
{
	#region Using Directives

	using System;
	using DorraVex.Common;

	#endregion

	#region Class: EntitySchemaCastQueryFunction

		public class EntitySchemaCastQueryFunction : EntitySchemaQueryFunction
		{
			/// <summary>
			/// Metadata key under which the argument expression is written as a nested object.
			/// </summary>
			private const string ExpressionPropertyName = "HB1";
			/// <summary>
			/// Key for the UId of the cast type.
			/// </summary>
			private const string CastTypePropertyName = "HB2";

			/// <summary>
			/// Leaves Expression null, so it must be set, or read from metadata, before
			/// CreateQueryColumnExpression is called.
			/// </summary>
			public EntitySchemaCastQueryFunction(EntitySchemaQuery parentQuery, DBDataValueType castType)
					: base(parentQuery) {
				CastType = castType;
			}

			public EntitySchemaCastQueryFunction(EntitySchemaQuery parentQuery, EntitySchemaQueryExpression expression,
					DBDataValueType castType) : base(parentQuery) {
				Expression = expression;
				CastType = castType;
			}

			/// <summary>
			/// The argument is copied into a new expression object, so changing the clone's
			/// argument does not touch the source; the cast type reference is shared.
			/// </summary>
			public EntitySchemaCastQueryFunction(EntitySchemaCastQueryFunction source)
					: base(source) {
				if (source.Expression != null) {
					Expression = new EntitySchemaQueryExpression(source.Expression);
				}
				CastType = source.CastType;
			}

			#region Properties: Public

			public override string QueryAlias {
				get {
					return "Cast";
				}
			}

			public EntitySchemaQueryExpression Expression { get; set; }

			public DBDataValueType CastType { get; set; }

			#endregion

			#region Methods: Protected

			/// <summary>
			/// Called once per metadata key: the base class handles its own keys first, then only
			/// the two keys this class writes are matched and any other key is ignored here.
			/// </summary>
			protected override void ApplyMetaDataValue(DataReader reader) {
				base.ApplyMetaDataValue(reader);
				if(reader.CurrentName == ExpressionPropertyName) {
					Expression = new EntitySchemaQueryExpression();
					// Steps into the nested object so the expression reads only its own keys, and
					// ReadOut returns to the function's level for the keys that follow.
					reader.ReadInto();
					Expression.ReadMetaData(reader);
					reader.ReadOut();
				} else if (reader.CurrentName == CastTypePropertyName) {
					// The stored UId is looked up in the parent query's type manager; the explicit
					// cast throws if the instance found is not a DBDataValueType.
					CastType = (DBDataValueType)ParentQuery.DataValueTypeManager.GetInstanceByUId(reader.GetGuidValue());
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
				if (CastType != null) {
					writer.WriteValue(CastTypePropertyName, CastType.UId, Guid.Empty);
				}
			}

			public override DB.QueryColumnExpression
						CreateQueryColumnExpression(DB.DBSecurityEngine dbSecurityEngine) {
				// Only the argument is checked; a null CastType is passed on to the database
				// function as it is.
				if (Expression == null) {
					throw new InvalidObjectStateException(
							new LocalizableString("DorraVex.Core",
							"Common.Exception.FunctionArgumentIsUndefined"), "CheckExpression");
				}
				var castQueryFunction = new DB.CastQueryFunction(
						Expression.CreateQueryColumnExpression(dbSecurityEngine), CastType);
				return new DB.QueryColumnExpression(castQueryFunction);
			}

			public override DataValueType GetResultDataValueType(DataValueTypeManager dataValueTypeManager) {
				return CastType;
			}

			/// <summary>
			/// Any argument type except binary is accepted.
			/// </summary>
			public override bool GetIsSupportedDataValueType(DataValueType dataValueType) {
				return !(dataValueType is BinaryDataValueType);
			}

			/// <summary>
			/// Produces the localized caption followed by the argument's caption in parentheses,
			/// for example a caption "Cast" and argument "Amount" give "Cast(Amount)".
			/// </summary>
			public override string GetCaption() {
				return new LocalizableString("DorraVex.Core",
						"EntitySchemaQueryCastFunction.Caption") + "(" + Expression.GetCaption() + ")";
			}

			public override EntitySchemaQueryExpressionCollection GetArguments() {
				EntitySchemaQueryExpressionCollection result = base.GetArguments();
				result.Add(Expression);
				return result;
			}

			public override object Clone() {
				return new EntitySchemaCastQueryFunction(this);
			}
			#endregion
		}

	#endregion

}
