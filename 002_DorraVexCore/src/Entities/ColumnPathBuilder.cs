/*
 * Turns a member-access expression into a dot-separated column path, such as
 * "Contact.Account.Name" for x => x.Contact.Account.Name. Each member is pushed onto a stack while
 * the visitor descends toward the root. Reaching the lambda parameter pops the stack, so names
 * come out root-first. A GetBackRefProperty call adds a bracketed segment built from its three
 * constant arguments in call order; members read off its result follow after a dot, as in
 * "[a:b:c].Name". Build resets the shared state first, so an instance can be reused one call at a
 * time.
 */
namespace DorraVex.Core.Entities
{
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq.Expressions;

	#region Class: ColumnPathBuilder

	internal class ColumnPathBuilder : ExpressionVisitor
	{

		#region Fields: Private

		/// <summary>
		/// Holds the outermost member at the bottom and the member nearest the parameter on top.
		/// </summary>
		private readonly Stack<MemberExpression> _columnParts = new Stack<MemberExpression>();
		/// <summary>
		/// Stays null when the expression contains no member reached from a parameter; Build then
		/// returns null.
		/// </summary>
		private string _currentColumnName;

		#endregion

		#region Methods: Private

		private void Reset() {
			_currentColumnName = null;
			_columnParts.Clear();
		}

		#endregion

		#region Methods: Protected

		protected override Expression VisitMember(MemberExpression node) {
			_columnParts.Push(node);
			Visit(node.Expression);
			return node;
		}

		protected override Expression VisitParameter(ParameterExpression node) {
			while(_columnParts.Count > 0) {
				MemberExpression memberExpression = _columnParts.Pop();
				_currentColumnName += (string.IsNullOrEmpty(_currentColumnName)
						? string.Empty
						: ".") + memberExpression.Member.Name;
			}
			return node;
		}

		protected override Expression VisitMethodCall(MethodCallExpression node) {
			if (node.Method.Name == "GetBackRefProperty") {
				string foreignKeyInDestinationType = ((ConstantExpression)node.Arguments[0]).Value.ToString();
				string destinationType = ((ConstantExpression)node.Arguments[1]).Value.ToString();
				string referenceProperty = ((ConstantExpression)node.Arguments[2]).Value.ToString();
				_currentColumnName += string.Format("[{0}:{1}:{2}]", foreignKeyInDestinationType, destinationType, referenceProperty);
			}
			return base.VisitMethodCall(node);
		}

		#endregion

		#region Methods: Public

		public string Build(Expression expression) {
			Reset();
			Visit(expression);
			return _currentColumnName;
		}

		#endregion

	}

	#endregion

}
