/*
 * Defines query functions (aggregation, IsNull and Coalesce) that wrap EntitySchemaQueryExpression
 * arguments, together with the when/then expression pair and its list. Each function turns its
 * arguments into a database-level QueryColumnExpression in CreateQueryColumnExpression, which is
 * where missing arguments are rejected. Serialization goes through MetaItem: each override first
 * lets the base handle its values, then writes or reads its arguments as named nested objects.
 * Copy constructors deep-copy argument expressions, and AddUsingJoinedExpressions forwards to each
 * argument that is set.
 */
namespace DorraVex.Core.Entities
{
	#region Using Directives

	using System.Collections.ObjectModel;
	using DorraVex.Common;
	using DorraVex.Core.DB;

	#endregion

	#region Class: EntitySchemaQueryFunction

	/// <summary>
	/// Holds the parent query; subclasses supply the alias, caption, result type, type check and
	/// database translation.
	/// </summary>
	public abstract class EntitySchemaQueryFunction : MetaItem
	{

		#region Fields Private

		private EntitySchemaQuery _parentQuery;

		#endregion

		#region Constructors: Protected

		protected EntitySchemaQueryFunction(EntitySchemaQuery parentQuery) {
			_parentQuery = parentQuery;
		}

		/// <summary>
		/// The parent query reference is shared with the source, not cloned.
		/// </summary>
		protected EntitySchemaQueryFunction(EntitySchemaQueryFunction source)
				: base(source) {
			_parentQuery = source.ParentQuery;
		}

		#endregion

		#region Properties: Public

		public abstract string QueryAlias { get; }

		public EntitySchemaQuery ParentQuery {
			get { return _parentQuery; }
			set { _parentQuery = value; }
		}

		#endregion

		#region Methods: Internal

		internal abstract void AddUsingJoinedExpressions(
				Collection<EntitySchemaQueryExpression> expressions);

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns an empty collection bound to ParentQuery; subclasses that have arguments
		/// override it to list them.
		/// </summary>
		public virtual EntitySchemaQueryExpressionCollection GetArguments() {
			return new EntitySchemaQueryExpressionCollection(ParentQuery);
		}

		public abstract QueryColumnExpression CreateQueryColumnExpression(
			DBSecurityEngine dbSecurityEngine);

		public abstract DataValueType GetResultDataValueType(DataValueTypeManager dataValueTypeManager);

		/// <summary>
		/// The exception carries the CLR type of the DataValueType object passed in, not a type
		/// name.
		/// </summary>
		public void CheckIsSupportedDataValueType(DataValueType dataValueType) {
			if (!GetIsSupportedDataValueType(dataValueType)) {
				throw new DorraVex.Common.UnsupportedTypeException(dataValueType.GetType());
			}
		}

		public abstract bool GetIsSupportedDataValueType(DataValueType dataValueType);

		public abstract string GetCaption();

		#endregion

	}

	#endregion

	#region Class: EntitySchemaAggregationQueryFunction

	public class EntitySchemaAggregationQueryFunction : EntitySchemaQueryFunction
	{

		#region Constants: Private

		/// <summary>
		/// Keys shared by WriteMetaData and ApplyMetaDataValue for this function's values.
		/// </summary>
		private const string AggregationTypePropertyName = "Q1";
		private const string AggregationEvalTypePropertyName = "Q2";
		private const string ExpressionPropertyName = "Q3";

		#endregion

		#region Constructors: Public

		public EntitySchemaAggregationQueryFunction(EntitySchemaQuery parentQuery)
				: base(parentQuery) {
		}

		public EntitySchemaAggregationQueryFunction(AggregationTypeStrict aggregationType,
				EntitySchemaQuery parentQuery)
				: base(parentQuery) {
			AggregationType = aggregationType;
		}

		public EntitySchemaAggregationQueryFunction(AggregationTypeStrict aggregationType,
				EntitySchemaQueryExpression expression, EntitySchemaQuery parentQuery)
				: base(parentQuery) {
			AggregationType = aggregationType;
			Expression = expression;
		}

		/// <summary>
		/// The expression is copied through its copy constructor; a null source expression stays
		/// null.
		/// </summary>
		public EntitySchemaAggregationQueryFunction(EntitySchemaAggregationQueryFunction source)
				: base(source) {
			AggregationType = source.AggregationType;
			AggregationEvalType = source.AggregationEvalType;
			if (source.Expression != null) {
				Expression = new EntitySchemaQueryExpression(source.Expression);
			}
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// The alias is the enum member name, e.g. AggregationTypeStrict.Sum gives "Sum".
		/// </summary>
		public override string QueryAlias {
			get {
				return AggregationType.ToString();
			}
		}

		public AggregationTypeStrict AggregationType { get; set; }

		public AggregationEvalType AggregationEvalType { get; set; }

		public EntitySchemaQueryExpression Expression { get; set; }

		#endregion

		#region Methods: Private

		/// <summary>
		/// Expects Expression to be set; GetCaption calls this for every aggregation type.
		/// </summary>
		private string GetFullCaption(string functionCaption) {
			return functionCaption + "(" + Expression.GetCaption() + ")";
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// The base applies its own keys first; each name then matches at most one case here, and
		/// other names are ignored.
		/// </summary>
		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			switch (reader.CurrentName) {
				case AggregationTypePropertyName:
					AggregationType = reader.GetEnumValue<AggregationTypeStrict>();
					break;
				case AggregationEvalTypePropertyName:
					AggregationEvalType = reader.GetEnumValue<AggregationEvalType>();
					break;
				case ExpressionPropertyName:
					// A new expression replaces any existing one, and ReadInto/ReadOut confine its
					// read to the nested object.
					Expression = new EntitySchemaQueryExpression();
					reader.ReadInto();
					Expression.ReadMetaData(reader);
					reader.ReadOut();
					break;
			}
		}

		internal override void AddUsingJoinedExpressions(
				Collection<EntitySchemaQueryExpression> expressions) {
			if (Expression != null) {
				Expression.AddUsingJoinedExpressions(expressions);
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Count and None are passed as defaults; the expression object is emitted only when set,
		/// so reading data without it leaves Expression null.
		/// </summary>
		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			writer.WriteValue(AggregationTypePropertyName, AggregationType, AggregationTypeStrict.Count);
			writer.WriteValue(AggregationEvalTypePropertyName, AggregationEvalType, AggregationEvalType.None);
			if (Expression != null) {
				writer.WriteStartObject(ExpressionPropertyName);
				Expression.WriteMetaData(writer);
				writer.WriteFinishObject();
			}
		}

		/// <summary>
		/// Requires Expression. A constant null argument is swapped for parameter 0, so for example
		/// Count over a null constant becomes Count over a parameter whose value is 0; any other
		/// argument is used as converted.
		/// </summary>
		public override QueryColumnExpression CreateQueryColumnExpression(
			DBSecurityEngine dbSecurityEngine) {
			if (Expression == null) {
				throw new InvalidObjectStateException(
					new LocalizableString("DorraVex.Core",
						"Common.Exception.FunctionArgumentIsUndefined"), "Expression");
			}
			QueryColumnExpression queryColumnExpression = Expression.CreateQueryColumnExpression(dbSecurityEngine);
			if (queryColumnExpression.ExpressionType == QueryColumnExpressionType.Const
				&& queryColumnExpression.ConstValue == null) {
				queryColumnExpression = Column.Parameter(0);
			}
			// The evaluation type (None, All or Distinct) is carried onto the database function.
			return new QueryColumnExpression(new DB.AggregationQueryFunction(AggregationType,
					queryColumnExpression) { AggregationEvalType = AggregationEvalType });
		}

		public override EntitySchemaQueryExpressionCollection GetArguments() {
			return new EntitySchemaQueryExpressionCollection(ParentQuery) { Expression };
		}

		/// <summary>
		/// Count always reports Integer; any other aggregation takes the argument's type, e.g. Max
		/// over a date-time column reports the date-time type.
		/// </summary>
		public override DataValueType GetResultDataValueType(DataValueTypeManager dataValueTypeManager) {
			if (AggregationType == AggregationTypeStrict.Count) {
				return dataValueTypeManager.GetInstanceByName("Integer");
			}
			return Expression.GetResultDataValueType(dataValueTypeManager);
		}

		/// <summary>
		/// Binary types are rejected before the switch, even for Count. Traced: Count on text gives
		/// true, Sum on text gives false, Max on a date-time type gives true, Avg on a numeric type
		/// gives true; an unlisted aggregation throws.
		/// </summary>
		public override bool GetIsSupportedDataValueType(DataValueType dataValueType) {
			if (dataValueType is BinaryDataValueType) {
				return false;
			}
			bool isNumeric = (dataValueType is NumericDataValueType);
			switch (AggregationType) {
				case AggregationTypeStrict.Count:
					return true;
				case AggregationTypeStrict.Max:
				case AggregationTypeStrict.Min:
					return (isNumeric || (dataValueType is DateTimeDataValueType));
				case AggregationTypeStrict.Avg:
				case AggregationTypeStrict.Sum:
					return isNumeric;
				default:
					throw new DorraVex.Common.UnsupportedTypeException(AggregationType.ToString());
			}
		}

		/// <summary>
		/// Builds the localized function name followed by the argument caption in parentheses, e.g.
		/// the Sum caption then "(Amount)" when the expression's caption is Amount.
		/// </summary>
		public override string GetCaption() {
			switch (AggregationType) {
				case AggregationTypeStrict.Count:
					return GetFullCaption(
						new LocalizableString("DorraVex.Core",
						"AggregationType.Count"));
				case AggregationTypeStrict.Min:
					return GetFullCaption(
						new LocalizableString("DorraVex.Core",
						"AggregationType.Min"));
				case AggregationTypeStrict.Max:
					return GetFullCaption(
						new LocalizableString("DorraVex.Core",
						"AggregationType.Max"));
				case AggregationTypeStrict.Sum:
					return GetFullCaption(
						new LocalizableString("DorraVex.Core",
						"AggregationType.Sum"));
				case AggregationTypeStrict.Avg:
					return GetFullCaption(
						new LocalizableString("DorraVex.Core",
						"AggregationType.Avg"));
				default:
					throw new DorraVex.Common.UnsupportedTypeException(AggregationType.ToString());
			}
		}

		public override object Clone() {
			return new EntitySchemaAggregationQueryFunction(this);
		}

		/// <summary>
		/// Fluent setters for AggregationEvalType that return this, so they can be chained after
		/// construction.
		/// </summary>
		public EntitySchemaAggregationQueryFunction All() {
			AggregationEvalType = AggregationEvalType.All;
			return this;
		}

		public EntitySchemaAggregationQueryFunction Distinct() {
			AggregationEvalType = AggregationEvalType.Distinct;
			return this;
		}

		#endregion
	}

	#endregion

	#region Class: EntitySchemaIsNullQueryFunction

	public class EntitySchemaIsNullQueryFunction : EntitySchemaQueryFunction
	{

		#region Constants: Private

		/// <summary>
		/// Keys for the two nested argument objects.
		/// </summary>
		private const string CheckExpressionPropertyName = "R1";
		private const string ReplacementExpressionPropertyName = "R2";

		#endregion

		#region Constructors: Public

		public EntitySchemaIsNullQueryFunction(EntitySchemaQuery parentQuery)
				: base(parentQuery) { }

		public EntitySchemaIsNullQueryFunction(EntitySchemaQuery parentQuery,
				EntitySchemaQueryExpression checkExpression, EntitySchemaQueryExpression replacementExpression)
				: base(parentQuery) {
			CheckExpression = checkExpression;
			ReplacementExpression = replacementExpression;
		}

		/// <summary>
		/// Each argument is deep-copied only when set in the source.
		/// </summary>
		public EntitySchemaIsNullQueryFunction(EntitySchemaIsNullQueryFunction source)
				: base(source) {
			if (source.CheckExpression != null) {
				CheckExpression = new EntitySchemaQueryExpression(source.CheckExpression);
			}
			if (source.ReplacementExpression != null) {
				ReplacementExpression = new EntitySchemaQueryExpression(source.ReplacementExpression);
			}
		}

		#endregion

		#region Properties: Public

		public override string QueryAlias {
			get {
				return "IsNull";
			}
		}

		public EntitySchemaQueryExpression CheckExpression { get; set; }

		public EntitySchemaQueryExpression ReplacementExpression { get; set; }

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Each key reads its nested object between ReadInto and ReadOut and replaces the existing
		/// argument.
		/// </summary>
		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			switch (reader.CurrentName) {
				case CheckExpressionPropertyName:
					CheckExpression = new EntitySchemaQueryExpression();
					reader.ReadInto();
					CheckExpression.ReadMetaData(reader);
					reader.ReadOut();
					break;
				case ReplacementExpressionPropertyName:
					ReplacementExpression = new EntitySchemaQueryExpression();
					reader.ReadInto();
					ReplacementExpression.ReadMetaData(reader);
					reader.ReadOut();
					break;
			}
		}

		internal override void AddUsingJoinedExpressions(Collection<EntitySchemaQueryExpression> expressions) {
			if (CheckExpression != null) {
				CheckExpression.AddUsingJoinedExpressions(expressions);
			}
			if (ReplacementExpression != null) {
				ReplacementExpression.AddUsingJoinedExpressions(expressions);
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Each argument is emitted as a nested object only when set, so a missing one reads back
		/// as null.
		/// </summary>
		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			if (CheckExpression != null) {
				writer.WriteStartObject(CheckExpressionPropertyName);
				CheckExpression.WriteMetaData(writer);
				writer.WriteFinishObject();
			}
			if (ReplacementExpression != null) {
				writer.WriteStartObject(ReplacementExpressionPropertyName);
				ReplacementExpression.WriteMetaData(writer);
				writer.WriteFinishObject();
			}
		}

		/// <summary>
		/// Both arguments must be set; the check expression is converted first and passed as the
		/// first argument of the database IsNull function, the replacement second.
		/// </summary>
		public override QueryColumnExpression CreateQueryColumnExpression(
			DBSecurityEngine dbSecurityEngine) {
			if (CheckExpression == null) {
				throw new InvalidObjectStateException(
					new LocalizableString("DorraVex.Core",
						"Common.Exception.FunctionArgumentIsUndefined"), "CheckExpression");
			}
			if (ReplacementExpression == null) {
				throw new InvalidObjectStateException(
					new LocalizableString("DorraVex.Core",
						"Common.Exception.FunctionArgumentIsUndefined"), "ReplacementExpression");
			}
			return new QueryColumnExpression(new DB.IsNullQueryFunction(
					CheckExpression.CreateQueryColumnExpression(dbSecurityEngine),
					ReplacementExpression.CreateQueryColumnExpression(dbSecurityEngine)));
		}

		/// <summary>
		/// Gives any argument with an empty UId a new Guid, mutating the stored expressions, then
		/// returns them in order check, replacement.
		/// </summary>
		public override EntitySchemaQueryExpressionCollection GetArguments() {
			EntitySchemaQueryExpressionCollection expressions = base.GetArguments();
			if (CheckExpression.UId.IsEmpty()) {
				CheckExpression.UId = System.Guid.NewGuid();
			}
			expressions.Add(CheckExpression);
			if (ReplacementExpression.UId.IsEmpty()) {
				ReplacementExpression.UId = System.Guid.NewGuid();
			}
			expressions.Add(ReplacementExpression);
			return expressions;
		}

		/// <summary>
		/// The result type is taken from the replacement expression alone.
		/// </summary>
		public override DataValueType GetResultDataValueType(DataValueTypeManager dataValueTypeManager) {
			return ReplacementExpression.GetResultDataValueType(dataValueTypeManager);
		}

		/// <summary>
		/// Accepts every data value type.
		/// </summary>
		public override bool GetIsSupportedDataValueType(DataValueType dataValueType) {
			return true;
		}

		/// <summary>
		/// Produces the localized name followed by "(check, replacement)" using each argument's
		/// caption.
		/// </summary>
		public override string GetCaption() {
			System.Text.StringBuilder result = new System.Text.StringBuilder();
			result.Append(new LocalizableString("DorraVex.Core",
					"IsNullQueryFunction.IsNullFunctionCaption"));
			result.Append("(");
			result.Append(CheckExpression.GetCaption());
			result.Append(", ");
			result.Append(ReplacementExpression.GetCaption());
			result.Append(")");
			return result.ToString();
		}

		public override object Clone() {
			return new EntitySchemaIsNullQueryFunction(this);
		}

		#endregion

	}

	#endregion

	#region Class: EntitySchemaCoalesceQueryFunction

	public class EntitySchemaCoalesceQueryFunction : EntitySchemaQueryFunction
	{

		#region Constants: Private

		private const string ExpressionsPropertyName = "FG1";

		#endregion

		#region Fields: Private

		/// <summary>
		/// Created lazily by the Expressions getter; null means no argument list has been touched.
		/// </summary>
		private EntitySchemaQueryExpressionCollection _expressions;
		/// <summary>
		/// Defaults to "COALESCE"; SpecifyQueryAlias can change it, and the copy constructor
		/// carries it over.
		/// </summary>
		private string _queryAlias = "COALESCE";

		#endregion

		#region Constructors: Public

		public EntitySchemaCoalesceQueryFunction(EntitySchemaQuery parentQuery)
				: base(parentQuery) {
		}

		public EntitySchemaCoalesceQueryFunction(EntitySchemaCoalesceQueryFunction source)
				: base(source) {
			// An empty or missing source list leaves the field null, to be created on first
			// access.
			if (source.HasExpressions) {
				_expressions = new EntitySchemaQueryExpressionCollection(source.Expressions);
			}
			_queryAlias = source.QueryAlias;
		}

		#endregion

		#region Properties: Public

		public override string QueryAlias {
			get {
				return _queryAlias;
			}
		}

		/// <summary>
		/// Reading this property creates an empty collection on first access, so test
		/// HasExpressions when the list should not be created.
		/// </summary>
		public EntitySchemaQueryExpressionCollection Expressions {
			get { return _expressions ?? (_expressions = new EntitySchemaQueryExpressionCollection(ParentQuery)); }
			private set { _expressions = value; }
		}

		/// <summary>
		/// False both when the list was never created and when it is empty.
		/// </summary>
		public bool HasExpressions {
			get { return _expressions != null && _expressions.Count > 0; }
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// A parameter expression with no parameter or a null value, and a constant with a null
		/// value, count as null; columns, functions and other kinds never do.
		/// </summary>
		private bool IsExpressionNull(QueryColumnExpression expr) {
			if (expr.ExpressionType == QueryColumnExpressionType.Parameter) {
				if (expr.Parameter == null || expr.Parameter.Value == null) {
					return true;
				}
			}
			if (expr.ExpressionType == QueryColumnExpressionType.Const && null == expr.ConstValue) {
				return true;
			}
			return false;
		}

		#endregion

		#region Methods: Protected

		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			if (reader.CurrentName == ExpressionsPropertyName) {
				reader.ReadInto();
				Expressions.ReadMetaData(reader);
				reader.ReadOut();
			}
		}

		internal override void AddUsingJoinedExpressions(Collection<EntitySchemaQueryExpression> expressions) {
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

		/// <summary>
		/// Requires a security engine and at least one argument. Traced: a null constant and a
		/// null-valued parameter give a null constant result; a column plus a null constant give a
		/// COALESCE over both.
		/// </summary>
		public override QueryColumnExpression CreateQueryColumnExpression(
			DBSecurityEngine dbSecurityEngine) {
			if (dbSecurityEngine == null) {
				throw new ArgumentEmptyException("dbSecurityEngine");
			}
			if (!HasExpressions) {
				throw new InvalidObjectStateException(
					new LocalizableString("DorraVex.Core",
						"Common.Exception.FunctionArgumentsAreUndefined"), "Expressions");
			}
			CoalesceQueryFunction function = new CoalesceQueryFunction();
			bool allExpressionsIsNull = true;
			// Every converted argument is added, null ones included; the flag only decides whether
			// the built function is returned or replaced by a null constant.
			foreach (EntitySchemaQueryExpression argumentExpression in Expressions) {
				QueryColumnExpression expr = argumentExpression.CreateQueryColumnExpression(dbSecurityEngine);
				function.Expressions.Add(expr);
				if (!IsExpressionNull(expr)) {
					allExpressionsIsNull = false;
				}
			}
			if (allExpressionsIsNull) {
				return new QueryColumnExpression(Column.Const(null));
			}
			return new QueryColumnExpression(function);
		}

		/// <summary>
		/// Returns a fresh collection filled from Expressions, so adding to or removing from it
		/// does not change this function's list.
		/// </summary>
		public override EntitySchemaQueryExpressionCollection GetArguments() {
			EntitySchemaQueryExpressionCollection expressions =
				new EntitySchemaQueryExpressionCollection(ParentQuery);
			expressions.AddRange(Expressions);
			return expressions;
		}

		/// <summary>
		/// Requires at least one argument and reports the first argument's type, regardless of the
		/// rest.
		/// </summary>
		public override DataValueType GetResultDataValueType(DataValueTypeManager dataValueTypeManager) {
			if (!HasExpressions) {
				throw new InvalidObjectStateException(
					new LocalizableString("DorraVex.Core",
						"Common.Exception.FunctionArgumentsAreUndefined"), "Expressions");
			}
			return Expressions[0].GetResultDataValueType(dataValueTypeManager);
		}

		public override bool GetIsSupportedDataValueType(DataValueType dataValueType) {
			return true;
		}

		/// <summary>
		/// Joins argument captions with ", " inside parentheses after the localized name, e.g.
		/// name(A, B, C); with no arguments it gives name().
		/// </summary>
		public override string GetCaption() {
			System.Text.StringBuilder result = new System.Text.StringBuilder();
			result.Append(new LocalizableString("DorraVex.Core",
					"CoalesceQueryFunction.CoalesceFunctionCaption"));
			result.Append("(");
			bool isFirstExpression = true;
			foreach (EntitySchemaQueryExpression expression in Expressions) {
				if (!isFirstExpression) {
					result.Append(", ");
				}
				result.Append(expression.GetCaption());
				isFirstExpression = false;
			}
			result.Append(")");
			return result.ToString();
		}

		public override object Clone() {
			return new EntitySchemaCoalesceQueryFunction(this);
		}

		/// <summary>
		/// The alias is kept in the field only; WriteMetaData does not write it.
		/// </summary>
		public void SpecifyQueryAlias(string queryAlias) {
			_queryAlias = queryAlias;
		}

		#endregion

	}

	#endregion

	#region Class: EntitySchemaCaseNotNullQueryFunctionWhenItem

	/// <summary>
	/// A when/then expression pair, each side optional, serialized as nested objects under its own
	/// keys.
	/// </summary>
	public class EntitySchemaCaseNotNullQueryFunctionWhenItem : MetaItem
	{

		#region Constants: Private

		private const string WhenExpressionPropertyName = "FR1";
		private const string ThenExpressionPropertyName = "FR2";

		#endregion

		#region Constructors: Public

		public EntitySchemaCaseNotNullQueryFunctionWhenItem() { }

		public EntitySchemaCaseNotNullQueryFunctionWhenItem(EntitySchemaQueryExpression whenExpression,
				EntitySchemaQueryExpression thenExpression) {
			WhenExpression = whenExpression;
			ThenExpression = thenExpression;
		}

		/// <summary>
		/// Each side is deep-copied only when set in the source.
		/// </summary>
		public EntitySchemaCaseNotNullQueryFunctionWhenItem(EntitySchemaCaseNotNullQueryFunctionWhenItem source)
				: base(source) {
			if (source.WhenExpression != null) {
				WhenExpression = new EntitySchemaQueryExpression(source.WhenExpression);
			}
			if (source.ThenExpression != null) {
				ThenExpression = new EntitySchemaQueryExpression(source.ThenExpression);
			}
		}

		#endregion

		#region Properties: Public

		public EntitySchemaQueryExpression WhenExpression { get; set; }

		public EntitySchemaQueryExpression ThenExpression { get; set; }

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Each key reads a fresh expression inside ReadInto/ReadOut and replaces the current one;
		/// other names are ignored.
		/// </summary>
		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			switch (reader.CurrentName) {
				case WhenExpressionPropertyName:
					WhenExpression = new EntitySchemaQueryExpression();
					reader.ReadInto();
					WhenExpression.ReadMetaData(reader);
					reader.ReadOut();
					break;
				case ThenExpressionPropertyName:
					reader.ReadInto();
					ThenExpression = new EntitySchemaQueryExpression();
					ThenExpression.ReadMetaData(reader);
					reader.ReadOut();
					break;
			}
		}

		/// <summary>
		/// Forwards the when side before the then side, skipping whichever is null.
		/// </summary>
		internal void AddUsingJoinedExpressions(Collection<EntitySchemaQueryExpression> expressions) {
			if (WhenExpression != null) {
				WhenExpression.AddUsingJoinedExpressions(expressions);
			}
			if (ThenExpression != null) {
				ThenExpression.AddUsingJoinedExpressions(expressions);
			}
		}

		#endregion

		#region Methods: Public

		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			if (WhenExpression != null) {
				writer.WriteStartObject(WhenExpressionPropertyName);
				WhenExpression.WriteMetaData(writer);
				writer.WriteFinishObject();
			}
			if (ThenExpression != null) {
				writer.WriteStartObject(ThenExpressionPropertyName);
				ThenExpression.WriteMetaData(writer);
				writer.WriteFinishObject();
			}
		}

		public override object Clone() {
			return new EntitySchemaCaseNotNullQueryFunctionWhenItem(this);
		}

		#endregion

	}

	#endregion

	#region Class: EntitySchemaCaseNotNullQueryFunctionWhenItems

	/// <summary>
	/// Ordered list of when/then pairs; the copy constructor deep-copies every pair and Clone uses
	/// it.
	/// </summary>
	public class EntitySchemaCaseNotNullQueryFunctionWhenItems
		: FactoryMetaItemCollection<EntitySchemaCaseNotNullQueryFunctionWhenItem>, System.ICloneable
	{

		#region Constructor: Public

		public EntitySchemaCaseNotNullQueryFunctionWhenItems() {
		}

		public EntitySchemaCaseNotNullQueryFunctionWhenItems(EntitySchemaCaseNotNullQueryFunctionWhenItems source) {
			foreach (EntitySchemaCaseNotNullQueryFunctionWhenItem item in source) {
				Add(new EntitySchemaCaseNotNullQueryFunctionWhenItem(item));
			}
		}

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Collects expressions from every pair in list order.
		/// </summary>
		internal void AddUsingJoinedExpressions(Collection<EntitySchemaQueryExpression> expressions) {
			foreach (EntitySchemaCaseNotNullQueryFunctionWhenItem item in this) {
				item.AddUsingJoinedExpressions(expressions);
			}
		}

		#endregion

		#region Methods: Public

		public object Clone() {
			return new EntitySchemaCaseNotNullQueryFunctionWhenItems(this);
		}

		#endregion

	}

	#endregion

}
