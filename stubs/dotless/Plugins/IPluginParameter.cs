// Stand-in of dotless (not served by the package source here): only the members DorraVex.Core calls.
namespace dotless.Core.Plugins
{

	/// <summary>
	/// Parameter of a plugin.
	/// </summary>
	public interface IPluginParameter
	{

		/// <summary>
		/// Name of the parameter.
		/// </summary>
		string Name { get; }

	}
}
