namespace DorraVex.Common
{
	using System;
	using System.IO;
	using System.Reflection;
	using System.Runtime.CompilerServices;

	#region Class: AssemblyUtilities

	/// <summary>
	/// Methods that work with assemblies.
	/// </summary>
	public static class AssemblyUtilities
	{

		#region Methods: Public

		/// <summary>
		/// Returns the version of the assembly that calls the method.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Version GetExecutingAssemblyVersion() {
			return Assembly.GetCallingAssembly().GetName().Version;
		}

		/// <summary>
		/// Returns the version of the assembly that calls the method as a string, such as "7.18.0.1234".
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string GetExecutionAssemblyVersionBuildString() {
			Version version = Assembly.GetCallingAssembly().GetName().Version;
			return version == null ? string.Empty : version.ToString();
		}

		/// <summary>
		/// Returns the path of the file of the assembly with the given name in the directory of the assemblies
		/// of the library.
		/// </summary>
		public static string GetCurrentAssemblyPath(string assemblyName) {
			ValidateUtilities.CheckArgumentNullOrEmpty(assemblyName, "assemblyName");
			string directoryPath = Path.GetDirectoryName(typeof(AssemblyUtilities).Assembly.Location);
			if (string.IsNullOrEmpty(directoryPath)) {
				directoryPath = AppContext.BaseDirectory;
			}
			return Path.Combine(directoryPath, assemblyName + ".dll");
		}

		#endregion

	}

	#endregion

}
