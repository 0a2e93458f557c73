namespace DorraVex.Core.Packages
{

	#region Class: PackageLoadOptions

	/// <summary>
	/// What a package storage loads.
	/// </summary>
	public class PackageLoadOptions
	{

		#region Properties: Public

		/// <summary>
		/// Load the dependencies of the packages.
		/// </summary>
		public bool LoadPackagesDependencies { get; set; } = true;

		/// <summary>
		/// Load the schemas.
		/// </summary>
		public bool LoadSchemas { get; set; } = true;

		/// <summary>
		/// Load the resources.
		/// </summary>
		public bool LoadResources { get; set; } = true;

		/// <summary>
		/// Load the reference assemblies.
		/// </summary>
		public bool LoadReferenceAssemblies { get; set; } = true;

		/// <summary>
		/// Load the SQL scripts.
		/// </summary>
		public bool LoadSqlScripts { get; set; } = true;

		/// <summary>
		/// Load the package schema data.
		/// </summary>
		public bool LoadPackageData { get; set; } = true;

		/// <summary>
		/// Load the file content of the packages.
		/// </summary>
		public bool LoadFileContent { get; set; }

		/// <summary>
		/// Load packages that have no descriptor.
		/// </summary>
		public bool LoadPackagesWithoutDescriptors { get; set; }

		/// <summary>
		/// Load the properties of the schemas.
		/// </summary>
		public bool LoadSchemaProperties { get; set; }

		#endregion

		#region Methods: Private

		private void SetAll(bool value) {
			LoadPackagesDependencies = value;
			LoadSchemas = value;
			LoadResources = value;
			LoadReferenceAssemblies = value;
			LoadSqlScripts = value;
			LoadPackageData = value;
			LoadFileContent = value;
			LoadSchemaProperties = value;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Sets the options to load only the packages and their dependencies.
		/// </summary>
		public void SetLoadOnlyPackagesOptions() {
			SetAll(false);
			LoadPackagesDependencies = true;
		}

		/// <summary>
		/// Sets the options to load only the packages, their dependencies and reference assemblies.
		/// </summary>
		public void SetLoadOnlyReferenceAssemblies() {
			SetLoadOnlyPackagesOptions();
			LoadReferenceAssemblies = true;
		}

		#endregion

	}

	#endregion

}
