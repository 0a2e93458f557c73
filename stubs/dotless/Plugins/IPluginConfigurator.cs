// Stand-in of dotless (not served by the package source here): only the members DorraVex.Core calls.
namespace dotless.Core.Plugins
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Describes a plugin and creates it with its parameter values.
	/// </summary>
	public interface IPluginConfigurator
	{

		/// <summary>
		/// Name of the plugin.
		/// </summary>
		string Name { get; }

		/// <summary>
		/// Description of the plugin.
		/// </summary>
		string Description { get; }

		/// <summary>
		/// Type of the plugin.
		/// </summary>
		Type Configurates { get; }

		/// <summary>
		/// Creates the plugin.
		/// </summary>
		IPlugin CreatePlugin();

		/// <summary>
		/// Returns the parameters of the plugin.
		/// </summary>
		IEnumerable<IPluginParameter> GetParameters();

		/// <summary>
		/// Sets the values of the parameters of the plugin.
		/// </summary>
		void SetParameterValues(IEnumerable<IPluginParameter> parameters);

	}
}
