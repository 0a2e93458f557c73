namespace DorraVex.Core.Packages
{

	public partial class PackageValidator
	{

		#region Class: ValidateMessage

		/// <summary>
		/// Names of the validation messages; with the class names they make the resource keys
		/// "PackageValidator.ValidateMessage.Group.Name".
		/// </summary>
		internal static class ValidateMessage
		{

			/// <summary>
			/// Messages about packages.
			/// </summary>
			internal enum Package
			{
				CustomPackage,
				PackagesHaveLoop
			}

			/// <summary>
			/// Messages about schemas.
			/// </summary>
			internal enum Schema
			{
				ColumnLookupDependency,
				DeletedSchemaHasDerived,
				PackageNotFound,
				ParentIsNotAccessible,
				ReferenceSchemaNotSet,
				SchemaHasDoublesInStorage,
				SchemaHaveNoParentInStorage,
				SchemaIsDeleted,
				SchemaParentDependency,
				SubstitutionOfModulesIsNotAllowed
			}

			/// <summary>
			/// Messages about schemaDatas.
			/// </summary>
			internal enum SchemaData
			{
				BoundEntityNotAccessible,
				ColumnDoesNotExist,
				DataDuplicateByKeyFound,
				DuplicateByNameExistsInPackage,
				EmptyItemIdentifier,
				IdColumnIsSchemaDataKey,
				KeyNotExist,
				KeyPrimaryColumnNotUnique,
				RecordAlreadyLoaded,
				ReferenceSchemaDataValueNotLoaded,
				SchemaColumnLookupDependency,
				SchemaDataColumnForceUpdateSet,
				SchemaDataNameAlreadyExist,
				SchemaDoesNotExist,
				SchemaParentDependency
			}

			/// <summary>
			/// Messages about SQL scripts.
			/// </summary>
			internal enum SqlScript
			{
				DependenciesNotAvailable,
				DuplicateByNameExistsInPackage,
				EmptyScript,
				HaveNoDependentSqlScript,
				HaveNoScriptForAnotherDatabase,
				InvalidSqlScriptName,
				SqlScriptDependency,
				SqlScriptInvalidDBEngineTypeDependencies,
				SqlScriptInvalidInstallTypeDependencies,
				SqlScriptNameAlreadyExist
			}

		}

		#endregion

	}

}
