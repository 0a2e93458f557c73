namespace DorraVex.Core.Packages
{

	#region Class: PackageInstallOptions

	/// <summary>
	/// How packages are installed and saved into the database.
	/// </summary>
	public class PackageInstallOptions
	{

		#region Constructors: Public

		/// <summary>
		/// Creates options with the defaults.
		/// </summary>
		public PackageInstallOptions() {
		}

		/// <summary>
		/// Creates options that regenerate schema sources when <paramref name="regenerateSchemaSources"/> is set.
		/// </summary>
		public PackageInstallOptions(bool regenerateSchemaSources) {
			RegenerateSchemaSources = regenerateSchemaSources;
		}

		/// <summary>
		/// Creates options that regenerate schema sources as the application's AutoRegenerateSchemaSources
		/// setting says.
		/// </summary>
		public PackageInstallOptions(AppConnection appConnection) : this(appConnection.AutoRegenerateSchemaSources) {
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Go on with the other items when an item fails.
		/// </summary>
		public bool ContinueIfError { get; set; } = true;

		/// <summary>
		/// Regenerate the sources of the saved schemas.
		/// </summary>
		public bool RegenerateSchemaSources { get; set; } = true;

		/// <summary>
		/// Save the schema resources.
		/// </summary>
		public bool SaveSchemaResources { get; set; } = true;

		/// <summary>
		/// Update all columns of the installed data, not only the changed ones.
		/// </summary>
		public bool IsForceUpdateAllColumns { get; set; }

		/// <summary>
		/// The data is installed while the application itself is installed.
		/// </summary>
		public bool IsAppInstalling { get; set; }

		#endregion

	}

	#endregion

}
