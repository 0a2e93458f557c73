namespace DorraVex.CodeAnalyzer
{
	using System.Collections.Generic;
	using Microsoft.CodeAnalysis;
	using Microsoft.CodeAnalysis.CSharp;
	using Microsoft.CodeAnalysis.CSharp.Syntax;

	#region Class: PropertyAccessMethodWalker

	/// <summary>
	/// Collects the property paths that the code reads and writes through the Get and Set methods, as in
	/// Get&lt;int&gt;("Element.Parameter") or Set("Parameter", value).
	/// </summary>
	public class PropertyAccessMethodWalker : CSharpSyntaxWalker
	{

		#region Fields: Private

		private static readonly HashSet<string> _propertyAccessMethodNames = new HashSet<string> { "Get", "Set" };

		#endregion

		#region Properties: Public

		/// <summary>
		/// Property paths passed as string literals to the property access methods, in the order of the code.
		/// </summary>
		public ICollection<string> Matches { get; } = new List<string>();

		#endregion

		#region Methods: Private

		private static string GetMethodName(ExpressionSyntax expression) {
			switch (expression) {
				case MemberAccessExpressionSyntax memberAccess:
					return memberAccess.Name.Identifier.ValueText;
				case SimpleNameSyntax name:
					return name.Identifier.ValueText;
				default:
					return null;
			}
		}

		#endregion

		#region Methods: Public

		public override void VisitInvocationExpression(InvocationExpressionSyntax node) {
			string methodName = GetMethodName(node.Expression);
			if (methodName != null && _propertyAccessMethodNames.Contains(methodName) &&
					node.ArgumentList.Arguments.Count > 0 &&
					node.ArgumentList.Arguments[0].Expression is LiteralExpressionSyntax literal &&
					literal.IsKind(SyntaxKind.StringLiteralExpression)) {
				Matches.Add(literal.Token.ValueText);
			}
			base.VisitInvocationExpression(node);
		}

		#endregion

	}

	#endregion

}
