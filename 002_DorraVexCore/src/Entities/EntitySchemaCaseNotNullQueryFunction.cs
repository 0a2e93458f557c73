/*
 * Builds a SQL CASE expression whose branches fire when a tested expression is not null, and
 * carries it through metadata reading, writing and cloning. Each when item pairs a WhenExpression,
 * tested with IS NOT NULL, with the ThenExpression it returns. An optional ElseExpression covers
 * the remaining rows. The item collection is created lazily, and HasWhenItems guards the paths
 * that must not see an empty set: writing metadata, collecting joins, building SQL and reporting
 * the result type. The alias defaults to CASENOTNULL, can be replaced through SpecifyQueryAlias,
 * and is carried over to clones.
 */
namespace DorraVex.Core.Entities
{
	#region Using Directives

	using System;
	using System.Collections.ObjectModel;
	using DorraVex.Common;
	using DorraVex.Core.DB;

	#endregion

	/// <summary>
	/// Represents query to EntitySchema function, which generates SQL-query 'CASE WHEN [NOT] NULL' construction.
	/// </summary>
	[DCT]
	public class EntitySchemaCaseNotNullQueryFunction : EntitySchemaQueryFunction
	{
		#region Constants: Private

		/// <summary>
		/// Metadata keys for the item collection and the else expression. WriteMetaData writes
		/// these keys and ApplyMetaDataValue matches them, so both must change together.
		/// </summary>
		private const string WhenItemsPropertyName = "FQ1";
		private const string ElseExpressionPropertyName = "FQ2";

		#endregion

		public EntitySchemaCaseNotNullQueryFunction(EntitySchemaQuery parentQuery)
			: base(parentQuery) {
		}

		/// <summary>
		/// Deep-copies the items and the else expression so a clone can be edited without touching
		/// the source. An empty source collection is not copied, and the clone's lazy getter
		/// creates one on demand.
		/// </summary>
		public EntitySchemaCaseNotNullQueryFunction(EntitySchemaCaseNotNullQueryFunction source)
			: base(source) {
			_queryAlias = source._queryAlias;
			if (source.HasWhenItems) {
				_whenItems = new EntitySchemaCaseNotNullQueryFunctionWhenItems(source.WhenItems);
			}
			if (source.ElseExpression != null) {
				ElseExpression = new EntitySchemaQueryExpression(source.ElseExpression);
			}
		}

		#region Fields: Private

		private EntitySchemaCaseNotNullQueryFunctionWhenItems _whenItems;
		private string _queryAlias = "CASENOTNULL";

		#endregion

		#region Properties: Public

		public override string QueryAlias {
			get { return _queryAlias; }
		}

		public EntitySchemaCaseNotNullQueryFunctionWhenItems WhenItems
		{
			// The first read creates an empty collection, so callers can add items without a null
			// check. HasWhenItems stays false until an item is added.
			get { return _whenItems ?? (_whenItems = new EntitySchemaCaseNotNullQueryFunctionWhenItems()); }
		}

		public bool HasWhenItems {
			get {
				return (_whenItems != null) && (_whenItems.Count > 0);
			}
		}

		public EntitySchemaQueryExpression ElseExpression {
			get;
			set;
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// The base class applies its shared properties first. Each key below then steps into its
		/// nested object, fills it and steps back out, so the reader resumes at the parent level.
		/// </summary>
		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			#region Switch: reader.CurrentName
			switch (reader.CurrentName) {
				#region Case: WhenItemsPropertyName
				case WhenItemsPropertyName:
					reader.ReadInto();
					WhenItems.ReadMetaData(reader);
					reader.ReadOut();
					break;
				#endregion
				#region Case: ElseExpressionPropertyName
				case ElseExpressionPropertyName:
					reader.ReadInto();
					ElseExpression = new EntitySchemaQueryExpression();
					ElseExpression.ReadMetaData(reader);
					reader.ReadOut();
					break;
				#endregion
			}
			#endregion
		}

		#endregion

		#region Methods: Internal

		internal override void AddUsingJoinedExpressions(Collection<EntitySchemaQueryExpression> expressions) {
			if (HasWhenItems) {
				WhenItems.AddUsingJoinedExpressions(expressions);
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// A section is written only when it has content, so an empty function writes just the base
		/// properties. Reading that data back leaves the collection unset and ElseExpression null.
		/// </summary>
		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			if (HasWhenItems) {
				writer.WriteStartObject(WhenItemsPropertyName);
				WhenItems.WriteMetaData(writer);
				writer.WriteFinishObject();
			}
			if (ElseExpression != null) {
				writer.WriteStartObject(ElseExpressionPropertyName);
				ElseExpression.WriteMetaData(writer);
				writer.WriteFinishObject();
			}
		}

		/// <summary>
		/// Throws when the engine is null or there are no items. For items (A, X) and (B, Y) with
		/// else Z, the result is CASE WHEN A IS NOT NULL THEN X WHEN B IS NOT NULL THEN Y ELSE Z
		/// END, with branches in collection order. Without an else expression no ELSE branch is
		/// set.
		/// </summary>
		public override QueryColumnExpression CreateQueryColumnExpression(DBSecurityEngine dbSecurityEngine) {
			if (dbSecurityEngine == null) {
				throw new ArgumentNullOrEmptyException("dbSecurityEngine");
			}
			if (!HasWhenItems) {
				throw new InvalidObjectStateException(new LocalizableString("DorraVex.Core", "Common.Exception.FunctionArgumentsAreUndefined"), "Expressions");
			}
			QueryCase queryCase = new QueryCase();
			foreach (EntitySchemaCaseNotNullQueryFunctionWhenItem whenItem in WhenItems) {
				QueryCondition condition = new QueryCondition(QueryConditionType.IsNull) {
					IsNot = true,
					LeftExpression = whenItem.WhenExpression.CreateQueryColumnExpression(dbSecurityEngine)
				};
				queryCase.AddWhenItem(condition, whenItem.ThenExpression.CreateQueryColumnExpression(dbSecurityEngine));
			}
			if (ElseExpression != null) {
				queryCase.SetElseExpression(ElseExpression.CreateQueryColumnExpression(dbSecurityEngine));
			}
			return new QueryColumnExpression(queryCase);
		}

		/// <summary>
		/// Abstract method. Returns the arguments of function.
		/// </summary>
		/// <returns>Instance of <see cref="EntitySchemaQueryExpressionCollection"/> class or its inheritors.</returns>
		public override EntitySchemaQueryExpressionCollection GetArguments() {
			// Collects each non-null when and then expression in item order. Any expression whose
			// UId is empty gets a new Guid first, so this call changes the expressions it returns,
			// and through the WhenItems getter it also creates the collection if it is absent.
			var expressions = new EntitySchemaQueryExpressionCollection(ParentQuery);
			foreach (EntitySchemaCaseNotNullQueryFunctionWhenItem whenItem in WhenItems) {
				if (whenItem.WhenExpression != null) {
					if (whenItem.WhenExpression.UId.IsEmpty()) {
						whenItem.WhenExpression.UId = Guid.NewGuid();
					}
					expressions.Add(whenItem.WhenExpression);
				}
				if (whenItem.ThenExpression != null) {
					if (whenItem.ThenExpression.UId.IsEmpty()) {
						whenItem.ThenExpression.UId = Guid.NewGuid();
					}
					expressions.Add(whenItem.ThenExpression);
				}
			}
			return expressions;
		}

		public override DataValueType GetResultDataValueType(DataValueTypeManager dataValueTypeManager) {
			if (!HasWhenItems) {
				throw new InvalidObjectStateException(new LocalizableString("DorraVex.Core", "Common.Exception.FunctionArgumentsAreUndefined"), "Expressions");
			}
			// The type comes from the first item's then expression alone; the other branches are
			// not checked.
			return WhenItems[0].ThenExpression.GetResultDataValueType(dataValueTypeManager);
		}

		public override bool GetIsSupportedDataValueType(DataValueType dataValueType) {
			return true;
		}

		public override string GetCaption() {
			return new LocalizableString("DorraVex.Core", "EntitySchemaCaseQueryFunction.Caption");
		}

		public override object Clone() {
			return new EntitySchemaCaseNotNullQueryFunction(this);
		}

		#endregion

		/// <summary>
		/// Replaces the value QueryAlias returns. The value is stored as given, and clones made
		/// afterwards inherit it.
		/// </summary>
		public void SpecifyQueryAlias(string queryAlias) 
		{
			_queryAlias = queryAlias;
		}
	}
}
