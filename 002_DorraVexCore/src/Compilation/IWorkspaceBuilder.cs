namespace DorraVex.Core.Compilation
{
	using System.CodeDom.Compiler;

	#region Interface: IWorkspaceBuilder

	/// <summary>
	/// Builds the assemblies of the workspace.
	/// </summary>
	public interface IWorkspaceBuilder
	{

		/// <summary>
		/// Builds the assembly of the OData entities.
		/// </summary>
		/// <returns>Errors of the build.</returns>
		CompilerErrorCollection BuildOData();

	}

	#endregion

}
