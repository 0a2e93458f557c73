/*
 * Translates a Select projection into two results on the root visitor. First, every entity member
 * path the selector reads is collected into RootVisitor.ColumnProjections. Second, a compiled
 * delegate from Entity to the selector's result is stored as RootVisitor.Projector. Members are
 * pushed while descending and resolved root-first at the parameter, walking or creating lookup
 * nodes; the last non-entity member becomes a column. For back-reference decorator parameter
 * types, the entity is wrapped by the decorator's constructor before the selector runs; otherwise
 * it is cast to the parameter type.
 */
namespace DorraVex.Core.Entities
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq.Expressions;

	#region Class: EntityQuerySelectBlockBuilder

	internal class EntityQuerySelectBlockBuilder : EntityQueryBaseBlockBuilder
	{

		#region Constructors: Public

		public EntityQuerySelectBlockBuilder(EntityQueryProvider rootVisitor)
				: base(rootVisitor) {
		}

		#endregion

		#region Fields: Private

		private readonly Stack<MemberExpression> _columnParts = new Stack<MemberExpression>();

		#endregion

		#region Methods: Private

		private static bool IsTypedConstantExpression(MemberExpression node) {
			// A TypedProperty read off a constant is not pushed, so it never becomes part of a
			// column path.
			return node.Member.Name == "TypedProperty"
					&& node.Expression is ConstantExpression;
		}

		#endregion

		#region Methods: Protected

		protected override Expression VisitMember(MemberExpression node) {
			if (!IsTypedConstantExpression(node)) {
				_columnParts.Push(node);
			}
			Visit(node.Expression);
			return node;
		}

		protected override Expression VisitParameter(ParameterExpression node) {
			if (_columnParts.Count > 0) {
				ColumnProjection currentColumnProjection = RootVisitor.ColumnProjections;
				MemberExpression memberExpression = null;
				while (_columnParts.Count > 0) {
					memberExpression = _columnParts.Pop();
					// For x.Contact.Account.Name: Contact and Account find or create lookup nodes.
					// For Name, FindLookupColumn returns null, so the node stays at Account and
					// Name is added there.
					currentColumnProjection = currentColumnProjection.FindLookupColumn(memberExpression)
							?? currentColumnProjection;
				}
				// A path ending on an entity member adds no column; that lookup node, left empty,
				// later expands to all queryable columns of its schema.
				if (!memberExpression.Type.IsEntityType()) {
					string columnName = memberExpression.Member.Name;
					EntitySchema rootSchema = RootVisitor.EntitySchemaQuery.RootSchema;
					EntitySchemaColumnCollection columns = rootSchema.Columns;
					// Names are checked against the root schema's columns even for lookup paths.
					// When no column has the name, a column found by its value column name
					// supplies its name instead.
					if (columns.FindByName(columnName) == null) {
						EntitySchemaColumn byColumnValueName = columns.FindByColumnValueName(columnName);
						if (byColumnValueName != null) {
							columnName = byColumnValueName.Name;
						}
					}
					if (GlobalAppSettings.FeatureUseODataV4
							&& rootSchema.PrimaryColumn.Name == columnName) {
						currentColumnProjection.AddKeyColumn(columnName);
					} else {
						currentColumnProjection.AddColumn(columnName);
					}
				}
			}
			return node;
		}

		#endregion

		#region Methods: Public

		public override Expression BuildBlock(MethodCallExpression node) {
			RootVisitor.Visit(node.Arguments[0]);
			var lambdaExpression = (LambdaExpression)SkipQuotes(node.Arguments[1]);
			Type parameterType = lambdaExpression.Parameters[0].Type;
			if (EntityQueryUtilities.IsBackReferencePropertiesDecorator(parameterType)) {
				var baseType = parameterType.BaseType;
				var parameterEntity = Expression.Parameter(typeof(Entity), "entity");
				var convert = Expression.Convert(parameterEntity, baseType);
				var newExpression = Expression.New(parameterType.GetConstructor(new[] { baseType }), convert);
				// Visiting the body only collects columns; the visitor returns members and
				// parameters as they are, so the selector itself is unchanged.
				lambdaExpression = Expression.Lambda(Visit(lambdaExpression.Body), lambdaExpression.Parameters);
				// Builds entity => selector(new Decorator((Base)entity)), so the selector sees the
				// decorator built from the entity.
				var backReferenceLambda = Expression.Lambda(Expression.Invoke(lambdaExpression, newExpression), parameterEntity);
				RootVisitor.Projector = backReferenceLambda.Compile();
				return node;
			}

			lambdaExpression = Expression.Lambda(Visit(lambdaExpression.Body), lambdaExpression.Parameters);
			ParameterExpression parameterExpression = Expression.Parameter(typeof(Entity), "entity");
			UnaryExpression convertExpression = Expression.Convert(parameterExpression, parameterType);
			// Builds entity => selector((ParameterType)entity); an entity of another type fails
			// the cast when the projector runs.
			lambdaExpression = Expression.Lambda(
					Expression.Invoke(lambdaExpression, convertExpression), parameterExpression);
			RootVisitor.Projector = lambdaExpression.Compile();
			return node;
		}

		#endregion

	}

	#endregion

}
