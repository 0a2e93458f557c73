using DorraVex.Core;
using DorraVex.Core.Entities;
using DorraVex.Core.ServiceModelContract;
using DorraVex.Nui.ServiceModel.DataContract;
using DorraVex.Nui.ServiceModel.Extensions;
using DorraVex.Web.FileSecurity;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DorraVex.Nui.ServiceModel
{

	#region Class: BaseCrudDataService

	/// <summary>
	/// Reads, adds, changes and deletes entity schema records under the rights of the connection's user.
	/// Uploaded files, the values of binary columns, are checked by the <see cref="IFileSecurityValidator"/>
	/// before they are saved.
	/// </summary>
	public class BaseCrudDataService
	{

		#region Fields: Private

		private readonly IFileSecurityValidator _fileSecurityValidator;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="BaseCrudDataService"/> class.
		/// </summary>
		/// <param name="userConnection">User connection.</param>
		/// <param name="fileSecurityValidator">Validator of uploaded files.</param>
		public BaseCrudDataService(UserConnection userConnection, IFileSecurityValidator fileSecurityValidator) {
			UserConnection = userConnection;
			_fileSecurityValidator = fileSecurityValidator;
		}

		#endregion

		#region Properties: Protected

		/// <summary>
		/// User connection.
		/// </summary>
		protected UserConnection UserConnection { get; }

		#endregion

		#region Methods: Private

		private Entity CreateEntity(string schemaName) {
			EntitySchema schema = UserConnection.EntitySchemaManager.GetInstanceByName(schemaName);
			return schema.CreateEntity(UserConnection);
		}

		/// <summary>
		/// Sets the values; those of binary columns are uploaded files and are checked, under the file
		/// name held in the primary display column, once all values are set.
		/// </summary>
		private void SetColumnValues(Entity entity, Dictionary<string, object> columnValues) {
			if (columnValues == null) {
				return;
			}
			var uploadedFiles = new List<byte[]>();
			foreach (KeyValuePair<string, object> columnValue in columnValues) {
				EntitySchemaColumn column = entity.Schema.Columns.GetByName(columnValue.Key);
				if (column.DataValueType.IsBinary) {
					byte[] data = columnValue.Value is string text
						? Convert.FromBase64String(text)
						: (byte[])columnValue.Value;
					if (data != null) {
						uploadedFiles.Add(data);
					}
					entity.SetBytesValue(column.ColumnValueName, data);
				} else {
					entity.SetColumnValue(column, columnValue.Value);
				}
			}
			EntitySchemaColumn fileNameColumn = entity.Schema.PrimaryDisplayColumn;
			string fileName = fileNameColumn == null ? null : entity.GetColumnValue(fileNameColumn) as string;
			foreach (byte[] data in uploadedFiles) {
				_fileSecurityValidator.Validate(fileName, data);
			}
		}

		#endregion

		#region Methods: Protected Internal

		/// <summary>
		/// Reads the records of the select query.
		/// </summary>
		protected internal virtual SelectQueryResponse InternalPost(SelectQuery query) {
			return query.ExecuteSelectQuery(UserConnection);
		}

		/// <summary>
		/// Reads the records of the select query asynchronously.
		/// </summary>
		protected internal virtual async Task<SelectQueryResponse> InternalPostAsync(SelectQuery query) {
			return await query.ExecuteSelectQueryAsync(UserConnection);
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Reads records.
		/// </summary>
		public SelectQueryResponse Post(SelectQuery query) {
			return InternalPost(query);
		}

		/// <summary>
		/// Reads records asynchronously.
		/// </summary>
		public Task<SelectQueryResponse> PostAsync(SelectQuery query) {
			return InternalPostAsync(query);
		}

		/// <summary>
		/// Adds a record.
		/// </summary>
		public InsertQueryResponse Post(InsertQuery query) {
			Entity entity = CreateEntity(query.RootSchemaName);
			entity.SetDefColumnValues();
			SetColumnValues(entity, query.ColumnValues);
			bool isSaved = entity.Save();
			return new InsertQueryResponse {
				Success = isSaved,
				Id = entity.PrimaryColumnValue
			};
		}

		/// <summary>
		/// Changes a record; fails when the record is not found.
		/// </summary>
		public BaseResponse Post(UpdateQuery query) {
			Entity entity = CreateEntity(query.RootSchemaName);
			if (!entity.FetchFromDB(query.Id)) {
				return new BaseResponse {
					Success = false
				};
			}
			SetColumnValues(entity, query.ColumnValues);
			return new BaseResponse {
				Success = entity.Save()
			};
		}

		/// <summary>
		/// Deletes a record; fails when the record is not found.
		/// </summary>
		public BaseResponse Post(DeleteQuery query) {
			Entity entity = CreateEntity(query.RootSchemaName);
			return new BaseResponse {
				Success = entity.FetchFromDB(query.Id) && entity.Delete()
			};
		}

		#endregion

	}

	#endregion

}
