// Stand-in of dotless (not served by the package source here): only the members DorraVex.Core calls.
namespace dotless.Core.Plugins
{

	/// <summary>
	/// Plugin that reworks the compiled CSS.
	/// </summary>
	public interface IPlugin
	{

		/// <summary>
		/// Returns the CSS reworked by the plugin.
		/// </summary>
		string Apply(string css);

	}
}
