namespace DorraVex.Core.Packages
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using DorraVex.Core.Entities;

	/// <summary>
	/// Interface for validator of packages.
	/// </summary>
	internal interface IPackageValidator
	{
		#region Events: Public

		/// <summary>
		/// Raised when a hierarchy check fails.
		/// </summary>
		event EventHandler<HierarchyValidationFailEventArgs> HierarchyValidationFail;

		/// <summary>
		/// Occurs when item validation check fail.
		/// </summary>
		event EventHandler<ItemValidationCheckFailEventArgs> ItemValidationCheckFail;

		#endregion Events: Public

		#region Methods: Public

		/// <summary>
		/// Check that is package valid with validator without doing full validation.
		/// </summary>
		/// <param name="packageName">Package name in workspace.</param>
		/// <returns>true if package is valid.</returns>
		bool GetIsPackageValid(string packageName);

		/// <summary>
		/// Check that is possible that package depend on other package, without new dependency.
		/// </summary>
		/// <param name="storage">Package storage.</param>
		/// <param name="packageUId">Package uid which determine package which on which add dependency.</param>
		/// <param name="dependOnPackageUId">Package uid which determine package which become dependency to first package.</param>
		/// <param name="result">Validation result.</param>
		/// <returns>true if possible that, package depend on other package.</returns>
		bool GetCanAddPackageDependency(PackageStorage storage, Guid packageUId, Guid dependOnPackageUId, Collection<ItemValidationMessage> result);

		/// <summary>
		/// Checks dependencies among the given packages and adds a message for each problem.
		/// </summary>
		bool ValidatePackagesDependencies(IEnumerable<Package> packages, ICollection<ItemValidationMessage> validationMessages);

		/// <summary>
		/// Compares the source with the target under the options and returns false if any check
		/// fails.
		/// </summary>
		bool Validate(PackageStorage sourceStorage, PackageStorage targetStorage, PackageValidationOptions options);

		/// <summary>
		/// Validate source storage and loads target package from provided workspace and content provider.
		/// </summary>
		/// <param name="sourceStorage">Storage to validate.</param>
		/// <param name="options">Package validation options.</param>
		/// <param name="contentProviders">Package content providers.</param>
		/// <returns><c>true</c> of source storage is valid with provided options, otherwise <c>false</c>.</returns>
		bool Validate(PackageStorage sourceStorage, PackageValidationOptions options,
			params IPackageContentProvider[] contentProviders);

		/// <summary>
		/// Checks the rows about to be loaded against the schema data descriptor.
		/// </summary>
		bool ValidateSchemaData(PackageSchemaDataDescriptor schemaData, ICollection<Entity> loadingEntities,
			Collection<ItemValidationMessage> validationMessages);

		#endregion Methods: Public
	}
}
