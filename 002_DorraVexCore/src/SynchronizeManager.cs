/*
 * Finds schemas locked in the current workspace and rewrites their stored source from content
 * supplied by an ISchemaContentReader. GetLockedSchemas queries SysSchema joined to SysPackage. It
 * keeps rows of the connection's workspace whose IsLocked is true and whose manager name is in the
 * given list, and turns each row into a SchemaDescriptor. SaveSchemaToDB takes such descriptors
 * and, by manager name, opens each schema in design mode through the client unit or source code
 * schema manager, replaces its content with the reader's streams, and saves it. Both schema
 * managers are taken lazily from the application's system user connection and kept for the
 * object's lifetime.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DorraVex.Common;
using DorraVex.Core.Configuration;
using DorraVex.Core.DB;
using DorraVex.Core.DesignMode;
using DorraVex.Core.Packages;

namespace DorraVex.Core
{
	public class SynchronizeManager
	{
		#region Constants

		/// <summary>
		/// These are SysSchema column names, reused as result aliases so the reader below looks
		/// values up by the same strings.
		/// </summary>
		private const string SchemaUIdColumnAlias = "UId";
		private const string SchemaNameColumnAlias = "Name";
		private const string ManagerNameColumnAlias = "ManagerName";
		private const string ModifiedOnColumnAlias = "ModifiedOn";
		private const string DescriptionColumnAlias = "Description";
		private const string CaptionColumnAlias = "Caption";
		private const string ExtendParentColumnAlias = "ExtendParent";
		private const string DenyExtendingColumnAlias = "DenyExtending";
		/// <summary>
		/// This is the alias of the correlated subquery column, not a SysSchema column.
		/// </summary>
		private const string SourceCodeModifiedOnColumnAlias = "SourceCodeModifiedOn";
		private const string IsLockedColumnAlias = "IsLocked";
		private const string IsChangedColumnAlias = "IsChanged";

		#endregion

		#region Constructors: Public

		[System.Obsolete("7.10.1 | Class is not in use and will be removed in upcoming releases")]
		public SynchronizeManager(AppConnection appConnection, ISchemaContentReader schemaContentReader) {
			_appConnection = appConnection;
			_schemaContentReader = schemaContentReader;
		}

		#endregion

		#region Fields: Private

		private readonly AppConnection _appConnection;

		private readonly ISchemaContentReader _schemaContentReader;

		/// <summary>
		/// Filled on first use by the properties below and then reused for every later call.
		/// </summary>
		private ClientUnitSchemaManager _clientUnitSchemaManager;
		private SourceCodeSchemaManager _sourceCodeSchemaManager;

		#endregion

		#region Properties: Private

		private UserConnection SystemUserConnection => _appConnection.SystemUserConnection;

		private ClientUnitSchemaManager ClientUnitSchemaManager
			=> _clientUnitSchemaManager ?? (_clientUnitSchemaManager =
				SystemUserConnection.ClientUnitSchemaManager);

		private SourceCodeSchemaManager SourceCodeSchemaManager
			=> _sourceCodeSchemaManager ?? (_sourceCodeSchemaManager =
				SystemUserConnection.SourceCodeSchemaManager);

		#endregion

		#region Methods: Private

		private void SaveClientUnitSchema(Guid schemaUId) {
			// DesignItem yields the schema in design mode; the cast throws InvalidCastException if
			// its Instance is not a ClientUnitSchema.
			ISchemaManagerItem designItem = ClientUnitSchemaManager.DesignItem(SystemUserConnection, schemaUId);
			var schema = (ClientUnitSchema)designItem.Instance;
			// Both loads run before the test, so the Less content is applied even when no JS
			// stream exists, and the reverse.
			bool locJsSchema = LoadJsContent(schema);
			bool locLessSchema = LoadLessContent(schema);
			if (locJsSchema || locLessSchema) {
				// Saving happens only if at least one stream was found; the edited item is put in
				// session data first, and SaveSchema then receives just its UId.
				ClientUnitSchemaManager.SaveDesignedItemInSessionData(designItem);
				ClientUnitSchemaManager.SaveSchema(designItem.UId, true, SystemUserConnection, true);
			}
		}

		private bool LoadJsContent(ClientUnitSchema schema) {
			var itemDescriptor = ItemDescriptor.GetFromSchema(schema, SystemUserConnection);
			// A null stream means the reader has nothing for this schema, so the method returns
			// false and leaves Body untouched; the using block disposes any stream it does get.
			using (Stream stream = _schemaContentReader.ReadJs(itemDescriptor)) {
				if (stream == null) {
					return false;
				}
				string locContent = StreamUtilities.GetContent(stream);
				// The stream's whole text replaces the body rather than being merged into it.
				schema.Body = locContent;
				return true;
			}
		}

		private bool LoadLessContent(ClientUnitSchema schema) {
			var itemDescriptor = ItemDescriptor.GetFromSchema(schema, SystemUserConnection);
			using (Stream stream = _schemaContentReader.ReadLess(itemDescriptor)) {
				if (stream == null) {
					return false;
				}
				string locContent = StreamUtilities.GetContent(stream);
				schema.Less = locContent;
				return true;
			}
		}

		private bool LoadCsContent(SourceCodeSchema schema) {
			var itemDescriptor = ItemDescriptor.GetFromSchema(schema, SystemUserConnection);
			using (Stream stream = _schemaContentReader.ReadCs(itemDescriptor)) {
				if (stream == null) {
					return false;
				}
				string locContent = StreamUtilities.GetContent(stream);
				schema.Body = locContent;
				return true;
			}
		}

		private void SaveSourceCodeSchema(Guid schemaUId) {
			ISchemaManagerItem designItem = SourceCodeSchemaManager.DesignItem(SystemUserConnection, schemaUId);
			var schema = (SourceCodeSchema)designItem.Instance;
			// Unlike client units, only the C# stream is read; when there is no stream, nothing is
			// saved.
			bool locResult = LoadCsContent(schema);
			if (locResult) {
				SourceCodeSchemaManager.SaveDesignedItemInSessionData(designItem);
				SourceCodeSchemaManager.SaveSchema(designItem.UId, true, SystemUserConnection, true);
			}
		}

		#endregion

		#region Methods: Public
		public IEnumerable<SchemaDescriptor> GetLockedSchemas(IEnumerable<string> schemaManagers) {
			ValidateUtilities.CheckArgumentNull(schemaManagers, "schemaManagers");
			var schemaDescriptors = new List<SchemaDescriptor>();
			// This is a correlated subquery that returns the latest ModifiedOn among the
			// SysSchemaSource rows of the current SysSchema row, later read as
			// SourceCodeModifiedOn.
			Query query = new Select(SystemUserConnection)
				.Column(Func.Max(ModifiedOnColumnAlias))
				.From("SysSchemaSource")
				.Where("SysSchemaSource", "SysSchemaId").IsEqual("SysSchema", "Id");
			(new Select(SystemUserConnection)
				.Column("SysSchema", SchemaUIdColumnAlias).As(SchemaUIdColumnAlias)
				.Column("SysSchema", SchemaNameColumnAlias).As(SchemaNameColumnAlias)
				.Column("SysSchema", ManagerNameColumnAlias).As(ManagerNameColumnAlias)
				.Column("SysSchema", ModifiedOnColumnAlias).As(ModifiedOnColumnAlias)
				.Column("SysSchema", CaptionColumnAlias).As(CaptionColumnAlias)
				.Column("SysSchema", DescriptionColumnAlias).As(DescriptionColumnAlias)
				.Column("SysSchema", ExtendParentColumnAlias).As(ExtendParentColumnAlias)
				.Column("SysSchema", DenyExtendingColumnAlias).As(DenyExtendingColumnAlias)
				.Column("SysSchema", IsLockedColumnAlias).As(IsLockedColumnAlias)
				.Column("SysSchema", IsChangedColumnAlias).As(IsChangedColumnAlias)
				.Column(query).As(SourceCodeModifiedOnColumnAlias)
				.From("SysSchema")
				.InnerJoin("SysPackage").On("SysPackage", "Id").IsEqual("SysSchema", "SysPackageId")
				.LeftOuterJoin("SysSchema").As("ParentSchema").On("ParentSchema", "Id").IsEqual("SysSchema", "ParentId")
				.Where("SysPackage", "SysWorkspaceId").IsEqual(Column.Parameter(_appConnection.Workspace.Id))
				.And("SysSchema", IsLockedColumnAlias).IsEqual(Column.Const(true))
				.And("SysSchema", ManagerNameColumnAlias).In(Column.Parameters(schemaManagers)) as Select)
				.ExecuteReader(dataReader => {
					// DateTime.SpecifyKind labels the read times as UTC without shifting them; the
					// IsChanged column is exposed as IsModifiedByUser.
					var schemaDescriptor = new SchemaDescriptor {
						UId = dataReader.GetColumnValue<Guid>(SchemaUIdColumnAlias),
						Name = dataReader.GetColumnValue<string>(SchemaNameColumnAlias),
						ManagerName = dataReader.GetColumnValue<string>(ManagerNameColumnAlias),
						Caption = dataReader.GetColumnValue<string>(CaptionColumnAlias),
						Description = dataReader.GetColumnValue<string>(DescriptionColumnAlias),
						ExtendParent = dataReader.GetColumnValue<bool>(ExtendParentColumnAlias),
						DenyExtending = dataReader.GetColumnValue<bool>(DenyExtendingColumnAlias),
						ModifiedOnUtc = DateTime.SpecifyKind(dataReader.GetColumnValue<DateTime>(ModifiedOnColumnAlias),
							DateTimeKind.Utc),
						SourceCodeModifiedOnUtc = DateTime.SpecifyKind(
							dataReader.GetColumnValue<DateTime>(SourceCodeModifiedOnColumnAlias), DateTimeKind.Utc),
						IsLocked = dataReader.GetColumnValue<bool>(IsLockedColumnAlias),
						IsModifiedByUser = dataReader.GetColumnValue<bool>(IsChangedColumnAlias)
					};
					schemaDescriptors.Add(schemaDescriptor);
				});
			// Rows are gathered into a list inside ExecuteReader, so the query has already run
			// when the result is returned.
			return schemaDescriptors;
		}

		public void SaveSchemaToDB(IEnumerable<SchemaDescriptor> schemaDescriptors) {
			ValidateUtilities.CheckArgumentNull(schemaDescriptors, "schemaDescriptors");
			foreach (SchemaDescriptor schemaDescriptor in schemaDescriptors) {
				Guid uid = schemaDescriptor.UId;
				// Manager names other than the two below are skipped without error; each schema is
				// loaded and saved separately, in the order given.
				switch (schemaDescriptor.ManagerName) {
					case "ClientUnitSchemaManager":
						SaveClientUnitSchema(uid);
						break;
					case "SourceCodeSchemaManager":
						SaveSourceCodeSchema(uid);
						break;
				}
			}
		}

		#endregion
	}
}
