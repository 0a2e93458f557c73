namespace DorraVex.Core.Packages
{

	#region Enum: Public

	/// <summary>
	/// Kind of an object of a package storage.
	/// </summary>
	public enum PackageStorageObjectType
	{

		/// <summary>
		/// No kind.
		/// </summary>
		Empty = 0,

		/// <summary>
		/// Package.
		/// </summary>
		Package = 1,

		/// <summary>
		/// Schema.
		/// </summary>
		Schema = 2,

		/// <summary>
		/// Schema.
		/// </summary>
		BusinessModel = Schema,

		/// <summary>
		/// Assembly (sources) of a package.
		/// </summary>
		Assembly = 3,

		/// <summary>
		/// Assembly (sources) of a package.
		/// </summary>
		Sources = Assembly,

		/// <summary>
		/// SQL script.
		/// </summary>
		SqlScript = 4,

		/// <summary>
		/// SQL script.
		/// </summary>
		Script = SqlScript,

		/// <summary>
		/// SQL script.
		/// </summary>
		SqlScripts = SqlScript,

		/// <summary>
		/// Package schema data.
		/// </summary>
		SchemaData = 5,

		/// <summary>
		/// Package schema data.
		/// </summary>
		Data = SchemaData,

		/// <summary>
		/// Package schema data.
		/// </summary>
		PackageData = SchemaData,

		/// <summary>
		/// Reference assembly.
		/// </summary>
		ReferenceAssembly = 6,

		/// <summary>
		/// Reference assembly.
		/// </summary>
		ReferenceToAssembly = ReferenceAssembly,

		/// <summary>
		/// Schema resource.
		/// </summary>
		SchemaResource = 7,

		/// <summary>
		/// Schema resource.
		/// </summary>
		ResourceSchema = SchemaResource,

		/// <summary>
		/// Core resource.
		/// </summary>
		CoreResource = 8,

		/// <summary>
		/// Core resource.
		/// </summary>
		ResourceCore = CoreResource,

		/// <summary>
		/// Localizable string of a core resource.
		/// </summary>
		CoreLocalizableString = 9,

		/// <summary>
		/// Localizable string of a schema resource.
		/// </summary>
		SchemaLocalizableString = 10,

		/// <summary>
		/// File content of a package.
		/// </summary>
		PackageConfigurationFiles = 11,

		/// <summary>
		/// File content of a package.
		/// </summary>
		PackageFileContent = PackageConfigurationFiles

	}

	#endregion

}
