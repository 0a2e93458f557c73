namespace DorraVex.Core.Packages
{
	using DorraVex.Common;

	public partial class PackageElementUtilities
	{
		#region Constructors: Internal

		/// <summary>
		/// Creates the utilities over the given workspace utilities and schema data provider. Schemas,
		/// reference assemblies, SQL scripts and schema data may be deleted.
		/// </summary>
		internal PackageElementUtilities(UserConnection userConnection, WorkspaceUtilities workspaceUtilities,
				ISchemaDataProvider schemaDataProvider) {
			ValidateUtilities.CheckArgumentNull(userConnection, nameof(userConnection));
			_userConnection = userConnection;
			_workspaceUtilities = workspaceUtilities;
			_schemaDataProvider = schemaDataProvider;
			_deleteSupportedElementTypes = new[] {
				PackageStorageObjectType.Schema,
				PackageStorageObjectType.Assembly,
				PackageStorageObjectType.SqlScript,
				PackageStorageObjectType.SchemaData
			};
		}

		#endregion
	}
}
