namespace DorraVex.Core.Factories
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reflection;
	using global::Common.Logging;

	#region Class: AssemblyTypeLoader

	/// <summary>
	/// Loads the types of assemblies; a type that fails to load is logged and skipped.
	/// </summary>
	internal class AssemblyTypeLoader
	{

		#region Fields: Private

		private static readonly ILog _log = LogManager.GetLogger(typeof(AssemblyTypeLoader));

		#endregion

		#region Methods: Private

		private static IEnumerable<Type> GetAssemblyTypes(Assembly assembly) {
			try {
				return assembly.GetTypes();
			} catch (ReflectionTypeLoadException e) {
				foreach (Exception loaderException in e.LoaderExceptions ?? new Exception[0]) {
					_log.Error($"Error while loading types of assembly {assembly.FullName}", loaderException);
				}
				return e.Types.Where(type => type != null);
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns the types of the assemblies.
		/// </summary>
		/// <param name="assemblies">Assemblies.</param>
		public IEnumerable<Type> GetTypes(IEnumerable<Assembly> assemblies) {
			return assemblies.Where(assembly => assembly != null).SelectMany(GetAssemblyTypes).ToList();
		}

		#endregion

	}

	#endregion

}
