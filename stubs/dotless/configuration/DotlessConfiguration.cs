// Stand-in of dotless (not served by the package source here): only the members DorraVex.Core calls.
namespace dotless.Core.configuration
{
	using System.Collections.Generic;
	using dotless.Core.Plugins;

	/// <summary>
	/// Settings of a LESS compilation.
	/// </summary>
	public class DotlessConfiguration
	{

		#region Properties: Public

		/// <summary>
		/// Configurators of the plugins that rework the compiled CSS, in their order.
		/// </summary>
		public IList<IPluginConfigurator> Plugins { get; } = new List<IPluginConfigurator>();

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns new default settings, with no plugins.
		/// </summary>
		public static DotlessConfiguration GetDefault() {
			return new DotlessConfiguration();
		}

		#endregion

	}
}
