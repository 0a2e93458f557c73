/*
 * Reads a binary value from one column of one entity row and sets ResourceType from that row. The
 * row is found by schema (a name or UId string), column and record id. Fetch resolves the schema,
 * then GetResourceArray picks the column and runs a select. The type comes from the MimeType
 * column for SysImage, from the Name column's extension or the content for schemas with a Name
 * column, or is "image/unknown" otherwise. As a UserLevelResource it reports itself as not
 * cacheable.
 */
namespace DorraVex.Core
{

	#region Using directives

	using DorraVex.Common;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities;
	using System;
	using System.IO;
	using System.Data;

	#endregion

	public class EntityResource : UserLevelResource
	{

		#region Constants: Private

		private const string MimeTypeColumnName = "MimeType";
		private const string NameColumnName = "Name";

		#endregion

		#region Fields: Private

		private readonly string _resourceSchemaIdentity;
		private readonly Guid _resourceColumnUId;
		private readonly Guid _resourceId;

		#endregion

		#region Constructors: Public

		public EntityResource(UserConnection userConnection, string resourceSchemaIdentity, Guid resourceColumnUId, Guid resourceId)
			: base(userConnection) {
			_resourceSchemaIdentity = resourceSchemaIdentity;
			_resourceColumnUId = resourceColumnUId;
			_resourceId = resourceId;
		}

		/// <summary>
		/// The schema is looked up here by name. An unknown column name leaves the UId empty, so
		/// GetResourceArray falls back to the primary image column.
		/// </summary>
		public EntityResource(UserConnection userConnection, string resourceSchemaName, string resourceColumnName, Guid resourceId)
			: base(userConnection) {
			_resourceSchemaIdentity = resourceSchemaName;
			EntitySchemaColumn column = userConnection.EntitySchemaManager.GetInstanceByName(resourceSchemaName).Columns.FindByName(resourceColumnName);
			_resourceColumnUId = column != null ? column.UId : Guid.Empty;
			_resourceId = resourceId;
		}

		#endregion

		private byte[] GetResourceArray(EntitySchema entitySchema) {
			string resourceColumnName;
			byte[] result = null;
			// An empty column UId means the primary image column is used; a schema without one
			// returns null without running a query.
			if (!Guid.Empty.Equals(_resourceColumnUId)) {
				resourceColumnName = entitySchema.Columns.GetByUId(_resourceColumnUId).Name;
			} else {
				if (entitySchema.PrimaryImageColumn == null) {
					return null;
				}
				resourceColumnName = entitySchema.PrimaryImageColumn.Name;
			}
			if (!string.IsNullOrEmpty(resourceColumnName)) {
				// SysImage is recognized by comparing the schema name with the SysImage type name.
				bool isSysImageSchema = entitySchema.Name == typeof(SysImage).Name;
				bool hasNameColumn = entitySchema.FindSchemaColumnByPath(NameColumnName) != null;
				Select select = (Select)new Select(UserConnection)
					.Column(resourceColumnName)
					.From(entitySchema.Name)
					.Where(entitySchema.PrimaryColumn.Name).IsEqual(Column.Parameter(_resourceId));
				// One extra column is fetched for the type: MimeType for SysImage, otherwise Name
				// when the schema has it.
				if (isSysImageSchema) {
					select.Columns.Add(MimeTypeColumnName);
				} else if (hasNameColumn) {
					select.Columns.Add(NameColumnName);
				}
				select.ExecuteReader(delegate (IDataReader dataReader) {
					result = dataReader.GetColumnValue<byte[]>(resourceColumnName);
					if (isSysImageSchema) {
						ResourceType = dataReader.GetColumnValue<string>(MimeTypeColumnName);
					} else if (hasNameColumn) {
						string resourceFileName = dataReader.GetColumnValue<string>(NameColumnName);
						string extension = Path.GetExtension(resourceFileName);
						// Example: Name "report.pdf" gives ".pdf" and the type is detected from
						// that extension. Name "report" has no extension, so the type is detected
						// from the bytes if any were read; otherwise ResourceType stays unchanged.
						if (Path.HasExtension(resourceFileName)) {
							MimeTypeResult mimeResult = MimeTypeDetector.GetMimeType(extension);
							TrySetResourceType(mimeResult);
						} else if (result != null) {
							MimeTypeResult mimeResult = MimeTypeDetector.GetMimeType(result);
							TrySetResourceType(mimeResult);
						}
					} else {
						ResourceType = "image/unknown";
					}
				});
			}
			return result;
		}

		/// <summary>
		/// ResourceType is assigned before the error is thrown, so a failed detection still leaves
		/// the detector's Type in place.
		/// </summary>
		private void TrySetResourceType(MimeTypeResult mimeResult) {
			ResourceType = mimeResult.Type;
			if (mimeResult.HasError) {
				throw mimeResult.Error;
			}
		}

		#region Methods: Public

		public override byte[] Fetch() {
			// An empty record id returns null before any schema lookup.
			if (GuidUtilities.IsEmpty(_resourceId)) {
				return null;
			}
			EntitySchemaManager entitySchemaManger = UserConnection.EntitySchemaManager;
			// An identity that is a valid Guid string is treated as the schema UId; anything else
			// is treated as a schema name.
			EntitySchema entitySchema = StringUtilities.IsValidGuid(_resourceSchemaIdentity)
					? entitySchemaManger.GetInstanceByUId(new Guid(_resourceSchemaIdentity))
					: entitySchemaManger.GetInstanceByName(_resourceSchemaIdentity);
			return GetResourceArray(entitySchema);
		}

		public override string GetResourceUniqueIdentity() {
			// The three parts are joined without separators.
			return _resourceSchemaIdentity + _resourceColumnUId + _resourceId;
		}

		#endregion

	}

}
