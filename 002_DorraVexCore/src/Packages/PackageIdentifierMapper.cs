namespace DorraVex.Core.Packages
{
	using System;
	using System.Data;
	using DorraVex.Common;
	using DorraVex.Core.DB;

	#region Class: PackageIdentifierMapper

	/// <summary>
	/// Maps package unique identifiers to package identifiers of a workspace.
	/// </summary>
	internal class PackageIdentifierMapper : IPackageIdentifierMapper
	{

		#region Fields: Private

		private readonly IQueryExecutor _queryExecutor;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Creates the mapper that reads packages through <paramref name="queryExecutor"/>.
		/// </summary>
		public PackageIdentifierMapper(IQueryExecutor queryExecutor) {
			ValidateUtilities.CheckArgumentNull(queryExecutor, nameof(queryExecutor));
			_queryExecutor = queryExecutor;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns the identifier of the package <paramref name="uid"/> in the workspace <paramref name="workspaceId"/>,
		/// or <see cref="Guid.Empty"/> when there is none.
		/// </summary>
		public Guid GetIdByUId(Guid uid, Guid workspaceId) {
			var select = (Select)new Select()
				.Column("Id")
				.From("SysPackage")
				.Where("UId").IsEqual(Column.Parameter(uid))
				.And("SysWorkspaceId").IsEqual(Column.Parameter(workspaceId));
			Guid id = Guid.Empty;
			_queryExecutor.ExecuteReader(select, (IDataReader reader) => {
				if (reader.Read()) {
					id = reader.GetColumnValue<Guid>("Id");
				}
			});
			return id;
		}

		#endregion

	}

	#endregion

}
