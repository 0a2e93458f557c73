namespace DorraVex.Core.Packages
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// This is an interface for dynamically recompilable configuration assemblies. 
	/// </summary>
	/// <seealso cref="System.String" />
	[Obsolete("7.18.4 | Interface is not in use and will be removed in upcoming releases")]
	public interface IConfigurationAssembly
	{
		#region Properties: Public

		/// <summary>
		/// Gets the configuration assembly path.
		/// </summary>
		string AssemblyPath { get; }

		/// <summary>
		/// Gets the all configuration assembly modules paths. 
		/// </summary>
		IEnumerable<string> Modules { get; }

		#endregion

		#region Methods: Public

		/// <summary>
		/// To add the module to the assembly. Method <see cref="IConfigurationAssembly.Rebuild"/> must be called once whenever a new module is
		/// added.
		/// </summary>
		/// <param name="modulePath">Module file path.</param>
		void AddModule(string modulePath);

		/// <summary>
		/// To recompile & replace the recompilable configuration assembly. 
		/// </summary>		
		void Rebuild();

		#endregion
	}
}
