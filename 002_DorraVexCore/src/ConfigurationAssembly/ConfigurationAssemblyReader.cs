/*
 * Locates and loads the configuration assembly and its modules from the current version folder.
 * Each public call asks the directory provider for that folder again, so a version change recorded
 * in the meta info is picked up by the next call. The assembly file name is taken from the
 * design-mode assembly path. A module file name is the module name plus ".netmodule". Missing
 * files give null instead of an exception.
 */
namespace DorraVex.Core.ConfigurationAssembly
{
	using System.IO;
	using DorraVex.Common;
	using DorraVex.Core.DesignMode;
	using DorraVex.IO;

	#region Class: ConfigurationAssemblyReader

	/// <summary>
	/// Reads the configuration assembly from the folder of the current configuration assembly version.
	/// </summary>
	internal class ConfigurationAssemblyReader : IConfigurationAssemblyReader, IConfigurationAssemblyModuleReader
	{

		#region Constants: Private

		private const string ModuleFileExtension = ".netmodule";

		#endregion

		#region Fields: Private

		private readonly IConfigurationAssemblyCurrentDirectoryProvider _currentDirectoryProvider;
		private readonly IFile _fileWrapper;

		#endregion

		#region Constructors: Public

		public ConfigurationAssemblyReader(IConfigurationAssemblyCurrentDirectoryProvider currentDirectoryProvider,
				IFile fileWrapper) {
			ValidateUtilities.CheckArgumentNull(currentDirectoryProvider, nameof(currentDirectoryProvider));
			ValidateUtilities.CheckArgumentNull(fileWrapper, nameof(fileWrapper));
			_currentDirectoryProvider = currentDirectoryProvider;
			_fileWrapper = fileWrapper;
		}

		#endregion

		#region Methods: Private

		private byte[] ReadFile(string filePath) {
			// Existence is checked first so that an absent file yields null, as the ReadAssembly
			// contract states.
			return _fileWrapper.Exists(filePath) ? _fileWrapper.ReadAllBytes(filePath) : null;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns the path of the configuration assembly, which keeps the file name of the built assembly.
		/// </summary>
		public string GetConfigurationAssemblyPath() {
			// Only the file name of the design-mode path is kept. For example, a path ending in
			// "Name.dll" becomes "<current version folder>/Name.dll".
			return Path.Combine(_currentDirectoryProvider.GetConfigurationAssemblyCurrentDirectory(),
				Path.GetFileName(FileDesignModePathBuilder.GetAssemblyPath()));
		}

		/// <inheritdoc />
		public byte[] ReadAssembly() {
			return ReadFile(GetConfigurationAssemblyPath());
		}

		/// <inheritdoc />
		public bool AssemblyExists() {
			return _fileWrapper.Exists(GetConfigurationAssemblyPath());
		}

		/// <inheritdoc />
		public byte[] ReadModule(string moduleName) {
			// The module name must come without an extension: "Core" reads "<current version
			// folder>/Core.netmodule".
			return ReadFile(Path.Combine(_currentDirectoryProvider.GetConfigurationAssemblyCurrentDirectory(),
				moduleName + ModuleFileExtension));
		}

		#endregion

	}

	#endregion

}
