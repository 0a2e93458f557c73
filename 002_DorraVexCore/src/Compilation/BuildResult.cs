namespace DorraVex.Core.Compilation
{
	using System.CodeDom.Compiler;
	using System.Collections.Generic;

	#region Class: BuildResult

	/// <summary>
	/// Result of a project build.
	/// </summary>
	public class BuildResult
	{

		#region Properties: Public

		/// <summary>
		/// Whether the build failed.
		/// </summary>
		public bool HasErrors { get; set; }

		/// <summary>
		/// Errors and warnings of the build.
		/// </summary>
		public List<CompilerError> Errors { get; set; } = new List<CompilerError>();

		/// <summary>
		/// Output lines of the build that are not errors or warnings.
		/// </summary>
		public List<string> Messages { get; set; } = new List<string>();

		#endregion

	}

	#endregion

}
