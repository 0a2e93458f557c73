/*
 * Translates the predicate of a LINQ Where call into filters on the provider's EntitySchemaQuery.
 * BuildBlock visits the source first so that the query exists, then records its root schema.
 * CreateFilter then walks the predicate recursively: comparisons become single filters, && and ||
 * become nested filter collections, ! becomes a negated collection, and method calls become
 * string-match filters or, for Any, a back-reference rewrite that is filtered again.
 * CreateExpression turns each operand into a query expression: a column path, a parameter, a date
 * or string function over a column, or an arithmetic combination. A top-level non-negated And is
 * spread into the root filter set, and anything else is added as one item.
 */
namespace DorraVex.Core.Entities
{
	using System;
	using System.Linq.Expressions;
	using System.Text.RegularExpressions;

	using DorraVex.Common;

	internal class EntityQueryWhereBlockBuilder : EntityQueryBaseBlockBuilder
	{

		#region Fields: Private

		/// <summary>
		/// Produces column paths from member chains; CreateExpression treats a null result as a
		/// value to evaluate.
		/// </summary>
		private readonly ColumnPathBuilder _columnPathBuilder = new ColumnPathBuilder();
		/// <summary>
		/// Rewrites an Any call into an expression that CreateFilter can handle; built per block
		/// instance with the provider's connection.
		/// </summary>
		private readonly BackReferencePropertyAccessorBuilder _backReferencePropertyAccessorBuilder;
		/// <summary>
		/// Root schema used to resolve column paths; set in BuildBlock before the predicate is
		/// translated.
		/// </summary>
		private EntitySchema _currentRootSchema;

		#endregion

		#region Classes: Private

		/// <summary>
		/// Member and method names that the switch statements below compare against.
		/// </summary>
		private class Functions
		{

			#region Fields: Public

			public const string Trim = "Trim";

			public const string ToUpper = "ToUpper";

			public const string ToLower = "ToLower";

			public const string Length = "Length";

			public const string Contains = "Contains";

			public const string StartsWith = "StartsWith";

			public const string EndsWith = "EndsWith";

			public const string Month = "Month";

			public const string Year = "Year";

			public const string Day = "Day";

			public const string Any = "Any";

			public const string All = "All";

			#endregion

		}

		/// <summary>
		/// Shortens lookup paths that end in the referenced schema's primary column. The match
		/// groups live in thread-static fields, so MatchColumn must run before GetRefColumnPath on
		/// the same thread, and concurrent threads do not overwrite each other's groups.
		/// </summary>
		private static class PathUtils
		{
			private const string RefColumnPathFormat = "[{0}:{1}:{2}].{3}";
			[ThreadStatic]
			private static string _tableName;
			[ThreadStatic]
			private static string _columnName;
			[ThreadStatic]
			private static string _primaryColumnName;
			[ThreadStatic]
			private static string _refColumnName;
			[ThreadStatic]
			private static string _refPrimaryColumnName;

			/// <summary>
			/// Matches a path ending in "[Table:Column:Primary].Ref.RefPrimary", where the primary
			/// part inside the brackets may be empty; each part allows word characters and hyphens.
			/// </summary>
			private static readonly Regex _regexColumnNameParser = new Regex(@"\[(?<TableName>[\w\-]+):(?<ColumnName>[\w\-]+):?(?<PrimaryColumnName>[\w\-]*)\]\.(?<RefColumnName>[\w\-]+)\.(?<RefPrimaryColumnName>[\w\-]+)$");

			private static bool MatchColumn(string path)
			{
				var match = _regexColumnNameParser.Match(path);
				if (match.Success)
				{
					_tableName = match.Groups["TableName"].Value;
					_columnName = match.Groups["ColumnName"].Value;
					_primaryColumnName = match.Groups["PrimaryColumnName"].Value;
					_refColumnName = match.Groups["RefColumnName"].Value;
					_refPrimaryColumnName = match.Groups["RefPrimaryColumnName"].Value;
				}
				return match.Success;
			}

			private static string GetRefColumnPath()
			{
				return string.Format(RefColumnPathFormat, _tableName, _columnName, _primaryColumnName, _refColumnName);
			}

			/// <summary>
			/// Example: for "[T:C:].Owner.Id", if Owner is a lookup whose referenced schema's
			/// primary column is Id, the result is "[T:C:].Owner", which compares the lookup column
			/// directly instead of joining to read the same key. A non-matching path, a non-lookup
			/// column or a different last segment returns the path unchanged.
			/// </summary>
			public static string RemoveExcessiveJoin(string path, EntitySchema rootSchema)
			{
				if (!MatchColumn(path))
				{
					return path;
				}
				var refColumn = rootSchema.GetSchemaColumnByPath(GetRefColumnPath());
				if (!refColumn.IsLookupType)
				{
					return path;
				}
				if (_refPrimaryColumnName != refColumn.ReferenceSchema.GetPrimaryColumnName())
				{
					return path;
				}
				return GetRefColumnPath();
			}
		}

		#endregion

		#region Constructors: Public

		public EntityQueryWhereBlockBuilder(EntityQueryProvider rootVisitor)
			: base(rootVisitor) {
			UserConnection userConnection = rootVisitor.UserConnection;
			_backReferencePropertyAccessorBuilder = new BackReferencePropertyAccessorBuilder(userConnection);
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// SkipRudimentExpression from the base class is applied at every level before the node
		/// type is classified. Example: a.X == 1 &amp;&amp; (a.Y &gt; 2 || !a.Z.StartsWith("q"))
		/// yields an And collection. It holds a simple filter and an Or collection, which in turn
		/// holds a simple filter and a negated collection around a StartWith filter.
		/// </summary>
		private IEntitySchemaQueryFilterItem CreateFilter(Expression node) {
			node = SkipRudimentExpression(node);
			var filterType = GetFilterType(node);
			switch (filterType) {
				case FilterType.SimpleFilter:
					return CreateSimpleFilter((BinaryExpression)node);
				case FilterType.FilterSet:
					var itemCollection = new EntitySchemaQueryFilterCollection(RootVisitor.EntitySchemaQuery);
					var binaryExpression = (BinaryExpression)node;
					itemCollection.LogicalOperation = GetLogicalOperationStrict(binaryExpression);
					itemCollection.Add(CreateFilter(binaryExpression.Left));
					itemCollection.Add(CreateFilter(binaryExpression.Right));
					return itemCollection;
				case FilterType.NotFilter:
					var notCollection = new EntitySchemaQueryFilterCollection(RootVisitor.EntitySchemaQuery);
					notCollection.IsNot = true;
					notCollection.Add(CreateFilter(((UnaryExpression)node).Operand));
					return notCollection;
				case FilterType.Function:
					return CreateFunctionFilter((MethodCallExpression)node);
				default:
					throw new NotSupportedException(node.NodeType.ToString());
			}
		}

		/// <summary>
		/// A null constant translates to a null expression, so comparing with null becomes a unary
		/// filter: == gives IsNull and != gives IsNotNull on the other side. Other comparisons with
		/// null, or null on both sides, throw ArgumentException.
		/// </summary>
		private EntitySchemaQueryFilter CreateSimpleFilter(BinaryExpression binary) {
			var comparisonType = GetComparisonType(binary);
			var leftExpression = CreateExpression(binary.Left);
			var rightExpression = CreateExpression(binary.Right);
			if (leftExpression == null && rightExpression == null) {
				throw new ArgumentException("leftExpression == null && rightExpressions == null");
			}
			if (leftExpression != null && rightExpression != null) {
				var filterBinary = new EntitySchemaQueryFilter(comparisonType) {
					LeftExpression = leftExpression,
					RightExpressions = {
						rightExpression
					}
				};
				return filterBinary;

			}
			switch (comparisonType) {
				case FilterComparisonType.Equal:
					comparisonType = FilterComparisonType.IsNull;
					break;
				case FilterComparisonType.NotEqual:
					comparisonType = FilterComparisonType.IsNotNull;
					break;
				default:
					throw new ArgumentException(comparisonType.ToString());
			}
			var filterUnary = new EntitySchemaQueryFilter(comparisonType) {
				LeftExpression = leftExpression ?? rightExpression
			};
			return filterUnary;
		}

		/// <summary>
		/// For Contains, StartsWith and EndsWith, the instance the method is called on is the left
		/// side and the first argument is the right side, so x.Name.Contains("ab") filters Name
		/// containing "ab". Any is rewritten and translated again through CreateFilter, and any
		/// other method throws.
		/// </summary>
		private IEntitySchemaQueryFilterItem CreateFunctionFilter(MethodCallExpression method) {
			var function = method.Method.Name;
			FilterComparisonType comparisonType;
			switch (function) {
				case EntityQueryWhereBlockBuilder.Functions.Contains:
					comparisonType = FilterComparisonType.Contain;
					break;
				case EntityQueryWhereBlockBuilder.Functions.StartsWith:
					comparisonType = FilterComparisonType.StartWith;
					break;
				case EntityQueryWhereBlockBuilder.Functions.EndsWith:
					comparisonType = FilterComparisonType.EndWith;
					break;
				case EntityQueryWhereBlockBuilder.Functions.Any:
					var exp = BuildBackRefPropertyAccesor(method);
					return CreateFilter(exp);
				default:
					throw new NotSupportedException(function);
			}
			var filterFunction = new EntitySchemaQueryFilter(comparisonType) {
				LeftExpression = CreateExpression(method.Object),
				RightExpressions = {
					CreateExpression(method.Arguments[0])
				}
			};
			return filterFunction;
		}

		/// <summary>
		/// Convert nodes are unwrapped, so casts in the predicate do not reach the query, and a
		/// lambda contributes only its body.
		/// </summary>
		private EntitySchemaQueryExpression CreateExpression(Expression node) {
			switch (node.NodeType) {
				case ExpressionType.Constant:
					var constant = (ConstantExpression)node;
					return CreateConstantExpression(constant);
				case ExpressionType.MemberAccess:
					var memberAccess = (node as MemberExpression);
					//#BP-109312 "object.class.DateTime" - previous expression parsed to datetime but should parsed to column path expression
					if (memberAccess.Expression.Type.FullName == "System.DateTime" ||
							memberAccess.Expression.Type.FullName == "System.String" && memberAccess.Member.Name == "Length") {
						return CreateMemberAccessExpression(node as MemberExpression);
					}
					// TypedProperty is skipped, and the expression it is read from is translated
					// instead.
					if (memberAccess.Member.Name == "TypedProperty") {
						return CreateExpression(memberAccess.Expression);
					}
					var path = _columnPathBuilder.Build(node);
					// A member chain that does not start at the query's parameter, such as a captured
					// local, is a value.
					if (path == null) {
						return CreateConstantExpression(Expression.Constant(Expression.Lambda(node).Compile().DynamicInvoke(), node.Type));
					}
					// The lookup shortening is applied to every column path before it is resolved
					// against the root schema.
					path = PathUtils.RemoveExcessiveJoin(path, _currentRootSchema);
					return EntitySchemaQuery.CreateSchemaColumnExpression(RootVisitor.EntitySchemaQuery, _currentRootSchema, path);
				case ExpressionType.Call:
					var call = (MethodCallExpression)node;
					return CreateFunctionColumnExpression(call);
				case ExpressionType.Convert:
					var conver = (UnaryExpression)node;
					return CreateExpression(conver.Operand);
				case ExpressionType.Add:
				case ExpressionType.Divide:
				case ExpressionType.Multiply:
				case ExpressionType.Subtract:
					return CreateArithmeticOperationExpression((BinaryExpression)node);
				case ExpressionType.Lambda:
					var lamda = (LambdaExpression)node;
					return CreateExpression(lamda.Body);
				default:
					throw new NotSupportedException(node.NodeType.ToString());
			}
		}

		private Expression BuildBackRefPropertyAccesor(MethodCallExpression method) {
			return _backReferencePropertyAccessorBuilder.Build(method);
		}

		/// <summary>
		/// Example: x.CreatedOn.Month builds the CreatedOn path and wraps it in a month function.
		/// The same pattern covers Year, Day and string Length, and any other member throws.
		/// </summary>
		private EntitySchemaQueryExpression CreateMemberAccessExpression(MemberExpression memberNode) {
			switch (memberNode.Member.Name) {
				case Functions.Month:
					var monthPath = _columnPathBuilder.Build(memberNode.Expression);
					var schemaQueryMonth = RootVisitor.EntitySchemaQuery.CreateMonthFunction(monthPath);
					return new EntitySchemaQueryExpression(schemaQueryMonth);
				case Functions.Year:
					var yearPath = _columnPathBuilder.Build(memberNode.Expression);
					var schemaQueryYear = RootVisitor.EntitySchemaQuery.CreateYearFunction(yearPath);
					return new EntitySchemaQueryExpression(schemaQueryYear);
				case Functions.Day:
					var dayPath = _columnPathBuilder.Build(memberNode.Expression);
					var schemaQueryDay = RootVisitor.EntitySchemaQuery.CreateDayFunction(dayPath);
					return new EntitySchemaQueryExpression(schemaQueryDay);
				case Functions.Length:
					var lengthPath = _columnPathBuilder.Build(memberNode.Expression);
					var schemaQueryLength = RootVisitor.EntitySchemaQuery.CreateLengthFunction(lengthPath);
					return new EntitySchemaQueryExpression(schemaQueryLength);
				default:
					throw new NotSupportedException(memberNode.Member.Name);
			}
		}

		/// <summary>
		/// Both sides are translated first and combined with the operators of
		/// EntitySchemaQueryExpression, so a.Amount + 1 yields a column plus a parameter.
		/// </summary>
		private EntitySchemaQueryExpression CreateArithmeticOperationExpression(BinaryExpression node) {
			var leftExpression = CreateExpression(node.Left);
			var rightExpression = CreateExpression(node.Right);
			switch (node.NodeType) {
				case ExpressionType.Add:
					return leftExpression + rightExpression;
				case ExpressionType.Subtract:
					return leftExpression - rightExpression;
				case ExpressionType.Divide:
					return leftExpression / rightExpression;
				case ExpressionType.Multiply:
					return leftExpression * rightExpression;
				default:
					throw new NotSupportedException();
			}
		}

		/// <summary>
		/// A null value returns null, which CreateSimpleFilter turns into an IsNull or IsNotNull
		/// test. Objects exposing a TypedProperty property contribute that property's value;
		/// otherwise only types that EntityQueryUtilities treats as primitive become parameters,
		/// and the rest throw.
		/// </summary>
		private EntitySchemaQueryExpression CreateConstantExpression(ConstantExpression node) {
			if (node.Value == null) {
				return null;
			}
			object typedProperty;
			if (ReflectionUtilities.TryGetPropertyValue(node.Value, "TypedProperty", out typedProperty)) {
				return EntitySchemaQuery.CreateParameterExpression(typedProperty);
			}
			if (EntityQueryUtilities.IsPrimitiveType(node.Type)) {
				return EntitySchemaQuery.CreateParameterExpression(node.Value);
			}
			throw new NotSupportedException(node.Type.ToString());
		}

		/// <summary>
		/// Handles ToUpper, Trim and Length calls on a column; each builds the path of the
		/// called-on instance and wraps it in the matching function. Any other call throws.
		/// </summary>
		private EntitySchemaQueryExpression CreateFunctionColumnExpression(MethodCallExpression node) {
			var function = node.Method.Name;
			if (function == "ToUpper") {
				var pathColumnFunc = _columnPathBuilder.Build(node.Object);
				return new EntitySchemaQueryExpression(RootVisitor.EntitySchemaQuery.CreateUpperFunction(pathColumnFunc));
			}
			if (function == "Trim") {
				var path = _columnPathBuilder.Build(node.Object);
				return new EntitySchemaQueryExpression(RootVisitor.EntitySchemaQuery.CreateTrimFunction(path));
			}
			if (function == "Length") {
				var path = _columnPathBuilder.Build(node.Object);
				return new EntitySchemaQueryExpression(RootVisitor.EntitySchemaQuery.CreateLengthFunction(path));
			}
			throw new NotSupportedException(function);
		}

		private LogicalOperationStrict GetLogicalOperationStrict(BinaryExpression node) {
			switch (node.NodeType) {
				case ExpressionType.AndAlso:
					return LogicalOperationStrict.And;
				case ExpressionType.OrElse:
					return LogicalOperationStrict.Or;
				default:
					throw new NotSupportedException(node.NodeType.ToString());
			}
		}

		private FilterComparisonType GetComparisonType(BinaryExpression node) {
			switch (node.NodeType) {
				case ExpressionType.Equal:
					return FilterComparisonType.Equal;
				case ExpressionType.NotEqual:
					return FilterComparisonType.NotEqual;
				case ExpressionType.GreaterThan:
					return FilterComparisonType.Greater;
				case ExpressionType.GreaterThanOrEqual:
					return FilterComparisonType.GreaterOrEqual;
				case ExpressionType.LessThan:
					return FilterComparisonType.Less;
				case ExpressionType.LessThanOrEqual:
					return FilterComparisonType.LessOrEqual;
				default:
					throw new NotSupportedException(node.NodeType.ToString());
			}
		}

		private FilterType GetFilterType(Expression expression) {
			switch (expression.NodeType) {
				case ExpressionType.Equal:
				case ExpressionType.GreaterThan:
				case ExpressionType.GreaterThanOrEqual:
				case ExpressionType.LessThan:
				case ExpressionType.LessThanOrEqual:
				case ExpressionType.NotEqual:
					return FilterType.SimpleFilter;
				case ExpressionType.AndAlso:
				case ExpressionType.OrElse:
					return FilterType.FilterSet;
				case ExpressionType.Not:
					return FilterType.NotFilter;
				case ExpressionType.Call:
					return FilterType.Function;
				default:
					throw new NotSupportedException(expression.NodeType.ToString());
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Arguments[0] is visited first so that the query exists and filters from earlier
		/// operators are already in place; Arguments[1] is the predicate.
		/// </summary>
		public override Expression BuildBlock(MethodCallExpression node) {
			RootVisitor.Visit(node.Arguments[0]);
			var conditionNode = node.Arguments[1];
			_currentRootSchema = RootVisitor.EntitySchemaQuery.RootSchema;
			var filter = CreateFilter(conditionNode);
			// When the top level is a non-negated And collection, its logical operation and negation
			// are copied onto the root filter set and its items are moved in. The predicate therefore
			// occupies the root set itself instead of one nested group.
			if (filter is EntitySchemaQueryFilterCollection &&
					((EntitySchemaQueryFilterCollection)filter).LogicalOperation == LogicalOperationStrict.And &&
					!((EntitySchemaQueryFilterCollection)filter).IsNot) {
				var itemsCollection = (EntitySchemaQueryFilterCollection)filter;
				RootVisitor.EntitySchemaQuery.Filters.LogicalOperation = itemsCollection.LogicalOperation;
				RootVisitor.EntitySchemaQuery.Filters.IsNot = itemsCollection.IsNot;
				foreach (var entityBaseQueryFilterItem in itemsCollection) {
					RootVisitor.EntitySchemaQuery.Filters.Add(entityBaseQueryFilterItem);
				}
			} else {
				// Or sets, negated sets, single filters and function filters are added as one item
				// of the root set.
				RootVisitor.EntitySchemaQuery.Filters.Add(filter);
			}
			return node;
		}

		#endregion

	}
}
