/*
 * Rewrites an Any(...) call over a back-reference collection so the inner lambda's parameter
 * becomes a marker call to GetBackRefProperty carrying schema names as constants. The marker only
 * throws; ColumnPathBuilder recognizes it by name and turns it into a bracketed path segment.
 * ParameterSwapper performs the substitution. Build visits the call and returns the last body set
 * on this instance, which is null when no OData V4 Any was seen.
 */
namespace DorraVex.Core.Entities
{
	using System;
	using System.Linq;
	using System.Linq.Expressions;
	using System.Reflection;

	#region Class: BackReferencePropertyAccessorBuilder

	internal class BackReferencePropertyAccessorBuilder : ExpressionVisitor
	{

		#region Constructors: Static

		static BackReferencePropertyAccessorBuilder() {
			// Looks up the marker method once; the nameof binding keeps the reflection lookup in
			// step with a rename.
			_backRefMethodInfo = typeof(BackReferencePropertyAccessorBuilder)
				.GetMethod(nameof(GetBackRefProperty), BindingFlags.Public | BindingFlags.Static);
		}

		#endregion

		#region Constructors: Internal

		internal BackReferencePropertyAccessorBuilder(UserConnection userConnection) {
			_userConnection = userConnection;
		}

		#endregion

		#region Fields: Private

		private static readonly MethodInfo _backRefMethodInfo;
		private Expression _newBody;
		private LambdaExpression _rightExpression;
		private readonly UserConnection _userConnection;

		#endregion

		#region Methods: Private

		private string GetPrimaryColumnName(string entitySchemaName, UserConnection userConnection) {
			EntitySchema scheme = userConnection.EntitySchemaManager.GetInstanceByName(entitySchemaName);
			return scheme.GetPrimaryColumnName();
		}

		private Expression CreateBackRefExpression(
			string destinationTypeName,
			string resourceTypeName,
			string primaryColumnName,
			ParameterExpression rootTypeEntity,
			LambdaExpression rightExpression) {
			// The three strings travel as constants so ColumnPathBuilder can read them back from
			// the call's arguments.
			Expression methodExpression = Expression.Call(_backRefMethodInfo,
				Expression.Constant(destinationTypeName),
				Expression.Constant(resourceTypeName),
				Expression.Constant(primaryColumnName),
				rootTypeEntity);
			ParameterExpression backReferencePropertiesParameter = rightExpression.Parameters[0];
			Expression body = rightExpression.Body;
			// The lambda parameter is replaced by the marker call cast to the parameter's type, so
			// c => c.Name becomes a body reading Name off ((Dest)GetBackRefProperty(...)).
			return new ParameterSwapper().Swap(body, backReferencePropertiesParameter, Expression.Convert(methodExpression, backReferencePropertiesParameter.Type));
		}

		private bool IsODataV4BackRefProperties(MethodCallExpression node) {
			return GlobalAppSettings.FeatureUseODataV4BackRefProperties
				&& !(node.Arguments[0] is UnaryExpression);
		}

		#endregion

		#region Methods: Protected

		protected override Expression VisitMethodCall(MethodCallExpression node) {
			switch (node.Method.Name) {
				case "Any":
					if (IsODataV4BackRefProperties(node)) {
						var rightExpression = (LambdaExpression)node.Arguments[1];
						var memberExpression = (MemberExpression)node.Arguments[0];
						MemberInfo member = memberExpression.Member;
						string resourceTypeName = member.DeclaringType.Name;
						PropertyInfo property = (PropertyInfo)member;
						// Takes the collection's element type, so a collection of Contact gives
						// "Contact".
						string destinationTypeName = property.PropertyType.GenericTypeArguments[0].Name;
						// Primary column of the declaring schema, which the back-reference points
						// to.
						string primaryColumnName = GetPrimaryColumnName(resourceTypeName, _userConnection);
						string suffix = destinationTypeName + "CollectionBy";
						// For a property "ContactCollectionByAccount" with destination "Contact",
						// the suffix "ContactCollectionBy" is removed and "Account" remains.
						string foreignKeyInDestinationType = property.Name.Replace(suffix, string.Empty);
						// Requires the collection to be read directly off the lambda parameter;
						// any other source fails this cast.
						var rootTypeEntity = (ParameterExpression)memberExpression.Expression;
						_newBody = CreateBackRefExpression(
							destinationTypeName,
							foreignKeyInDestinationType,
							primaryColumnName,
							rootTypeEntity,
							rightExpression);
						// Returns the original node; the rewritten body is exposed only through
						// Build.
						return node;
					}
					_rightExpression = (LambdaExpression)node.Arguments[1];
					Visit(node.Arguments[0]);
					return node;
				default:
					return base.VisitMethodCall(node);
			}
		}

		#endregion

		#region Methods: Public

		public static object GetBackRefProperty(string destinationType,
				string foreignKeyInDestinationType, string referenceProperty, object rootTypeEntity) {
			// Never meant to run: it only appears inside expression trees that are translated, not
			// compiled.
			throw new NotSupportedException();
		}

		public Expression Build(MethodCallExpression expression) {
			Visit(expression);
			return _newBody;
		}

		#endregion

	}

	#endregion

	#region Class: ParameterSwapper

	/// <summary>
	/// Replaces one parameter by reference identity with another expression; all other parameters
	/// are kept. Swap stores its inputs in fields, so one instance must not serve concurrent calls.
	/// </summary>
	internal class ParameterSwapper : ExpressionVisitor
	{

		#region Fields: Private

		private ParameterExpression _from;
		private Expression _to;

		#endregion

		#region Methods: Protected

		protected override Expression VisitParameter(ParameterExpression node) {
			return node != _from ? node : _to;
		}

		#endregion

		#region Methods: Public

		public Expression Swap(Expression expression, ParameterExpression from, Expression to) {
			_from = from;
			_to = to;
			return Visit(expression);
		}

		#endregion

	}

	#endregion

}
