namespace DorraVex.Core.Packages
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.IO;
	using DorraVex.Common;
	using DorraVex.Core.DB;
	using DorraVex.Core.DesignMode;

	/// <summary>
	/// Represents package content database provider.
	/// </summary>
	internal class PackageClientUnitContentDBProvider: PackageContentDBProvider
	{

		#region Constructors: Public

		public PackageClientUnitContentDBProvider(UserConnection userConnection, Guid workspaceId) : base(
			userConnection, workspaceId) { }

		#endregion

		#region Methods: Private

		/// <summary>
		/// Reads only JS and LESS content for schemas of the given package UId within this
		/// provider's workspace.
		/// </summary>
		private Select CreateSchemasContentSelect(Package package) {
			return (Select)new Select(UserConnection)
				.Column("SysSchemaContent", "Content").As("SchemaContent")
				.Column("SysSchemaContent", "ContentType").As("SchemaContentType")
				.Column("SysSchema", "Name").As("SchemaName")
				.From("SysSchemaContent")
				.InnerJoin("SysSchema").On("SysSchemaContent", "SysSchemaId").IsEqual("SysSchema", "Id")
				.InnerJoin("SysPackage").On("SysSchema", "SysPackageId").IsEqual("SysPackage", "Id")
					.And("SysPackage", "UId").IsEqual(Column.Parameter(package.UId))
					.And("SysPackage", "SysWorkspaceId").IsEqual(Column.Parameter(WorkspaceId)
				).Where("SysSchemaContent", "ContentType")
				.In(
					Column.Parameter(SchemaContentType.Js),
					Column.Parameter(SchemaContentType.Less));
		}

		/// <summary>
		/// The file name is the schema name plus an extension for its content type; for example
		/// "Page" with JS gives "Page.js". Any other content type throws.
		/// </summary>
		private KeyValuePair<string, string> CreateSchemaSourcePair(string schemaName, SchemaContentType contentType, Stream data) {
			var content = StreamUtilities.GetContent(data);
			var schemaExtension = string.Empty;
			switch (contentType) {
				case SchemaContentType.Js: schemaExtension = ".js"; break;
				case SchemaContentType.Less: schemaExtension = ".less"; break;
				default: throw new UnsupportedTypeException();
			}
			return new KeyValuePair<string, string>(schemaName + schemaExtension, content);
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public override IEnumerable<KeyValuePair<string, string>> GetSchemasSources(Package package) {
			// This is an iterator, so the query runs only when enumeration starts, and the
			// connection and reader stay open until enumeration ends or is disposed.
			var select = CreateSchemasContentSelect(package);
			using (var dbExecutor = UserConnection.EnsureDBConnection()) {
				using (IDataReader reader = select.ExecuteReader(dbExecutor)) {
					while (reader.Read()) {
						var schemaName = reader.GetColumnValue<string>("SchemaName");
						var contentType = (SchemaContentType)reader.GetColumnValue<int>("SchemaContentType");
						// Each content stream is disposed once its pair has been produced; the
						// stream is read into a string before the yield, so the pair stays valid
						// after disposal.
						using (var data = reader.GetStreamValue("SchemaContent")) {
							yield return CreateSchemaSourcePair(schemaName, contentType, data);
						}
					}
				}
			}
		}

		#endregion

	}

}
