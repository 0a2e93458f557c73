namespace DorraVex.CodeAnalyzer
{
	using Microsoft.CodeAnalysis;
	using Microsoft.CodeAnalysis.CSharp;

	#region Class: CSharpCodeAnalyzer

	/// <summary>
	/// Parses a piece of C# code, such as the body of a script, and passes its syntax tree to walkers.
	/// </summary>
	public class CSharpCodeAnalyzer
	{

		#region Fields: Private

		private readonly SyntaxTree _syntaxTree;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Parses the code as script, so statements need no enclosing method.
		/// </summary>
		/// <param name="code">C# code.</param>
		public CSharpCodeAnalyzer(string code) {
			_syntaxTree = CSharpSyntaxTree.ParseText(code ?? string.Empty,
				new CSharpParseOptions(kind: SourceCodeKind.Script));
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Walks the syntax tree of the code with the walker.
		/// </summary>
		/// <param name="walker">Syntax walker.</param>
		public void Analyze(CSharpSyntaxWalker walker) {
			walker.Visit(_syntaxTree.GetRoot());
		}

		#endregion

	}

	#endregion

}
