namespace DorraVex.Core.DB
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Linq;
	using DorraVex.Common;
	using DorraVex.Core.Entities;

	/// <summary>
	/// Class represents DataTable utilities.
	/// </summary>
	public static class DataTableUtilities
	{


		#region Methods: Private

		/// <summary>
		/// True when the column takes part in a parent or child relation. DataTable refuses to
		/// remove such a column, so the caller keeps it and copies values into it instead.
		/// </summary>
		private static bool TestRelationColumn(DataTable table, string columnName) {
			foreach (DataRelation relation0 in table.ParentRelations) {
				foreach (DataColumn column0 in relation0.ChildColumns) {
					if (column0.ColumnName == columnName) {
						return true;
					}
				}
			}
			foreach (DataRelation relation1 in table.ChildRelations) {
				foreach (DataColumn column1 in relation1.ParentColumns) {
					if (column1.ColumnName == columnName) {
						return true;
					}
				}
			}
			return false;
		}

		private static void FillErrorHandler(object sender, FillErrorEventArgs e) {
			// Костыль, связанный с тем, что у столбцов со строковыми типами данных C# возвращает
			// 0 или 1 вместо false и true соответственно, и наличие только одного из этих значений
			// влечет усечение строки до одного символа.
			// В данный момент он работает только в MsSql, так как такие ошибки могут возникнуть, в столбцах при 
			// обработке значения бита, которые в MsSql отличаются от остальных баз.
			if (!(e.Errors is ArgumentException)) {
				// Only ArgumentException is handled. Other errors leave Continue false, so Load
				// throws.
				return;
			}
			bool dataOk = false;
			DataRow row = e.DataTable.NewRow();
			foreach (DataColumn column in e.DataTable.Columns) {
				object value = e.Values[column.Ordinal];
				object newValue = value;
				if (column.DataType == typeof(bool) && value is string) {
					// Only the string "1" becomes true. Any other string, including "true",
					// becomes false.
					newValue = value.Equals("1");
					dataOk = true;
				}
				row[column.ColumnName] = newValue;
			}
			// The row is added and loading continues only if a bool column was converted.
			// Otherwise the original error still propagates.
			if (dataOk) {
				e.DataTable.Rows.Add(row);
				e.Continue = true;
			}
		}

		#endregion
		/// <summary>
		/// Loads data from DB into data table using its structure.
		/// </summary>
		/// <remarks>
		/// Use this method instead of <c>DataTable.Load</c>, because when query result contains alias the column name becames 
		/// equals that alias, but we need return column name we passed to query. This method works just like
		/// <c>DataTable.Load</c> and after loading it repair all column names if they was changed and fills columns with null.
		/// </remarks>
		/// <param name="source">Data table.</param>
		/// <param name="userConnection">УserConnection.</param>
		/// <param name="query">Query from which data was gotten.</param>
		/// <param name="isSummarySelect">Вызывать ли метод GetSummarySelectQuery класса EntitySchemaQuery</param>
		public static void Load(this DataTable source, UserConnection userConnection, EntitySchemaQuery query, bool isSummarySelect = false) {
			using (DBExecutor dbExecutor = userConnection.EnsureDBConnection()) {
				using (var reader = (isSummarySelect ? query.GetSummarySelectQuery(userConnection) : query.GetSelectQuery(userConnection)).ExecuteReader(dbExecutor)) {
					/// <remarks>
					/// <para>
					/// Method <see cref="DataTable.Load(IDataReader, LoadOption, FillErrorEventHandler)"/> with PreserveChanges (for MS SQL) is used
					/// because when used PreserveCurrentValues (for Postgre) new rows are added with OriginalRows state instead AddedRows state.
					/// This leads to problems in authorization.
					/// </para>					
					/// <para>
					/// Alternative: added workaround to validate new rows after new rows loading.
					/// </para>
					/// </remarks>
					if (userConnection.DBEngine.DBEngineType == DBEngineType.MSSql) {
						// The fill error handler, and with it the bool repair, is attached only on
						// MS SQL.
						source.Load(reader, LoadOption.PreserveChanges, FillErrorHandler);
					} else {
						source.Load(reader);
					}
				}

				var aliasToName = new Dictionary<string, string>();
				foreach (EntitySchemaQueryColumn queryColumn in query.Columns) {
					bool isRelationColumn = false;
					if (!String.IsNullOrEmpty(queryColumn.ValueExpression.QueryColumnAlias)
						&& !String.IsNullOrEmpty(queryColumn.ValueExpression.Path)
						&& queryColumn.ValueExpression.QueryColumnAlias != queryColumn.ValueExpression.Path) {
						// When a column named by the path exists, it is kept if it is in a
						// relation and filled from the alias after loading. Otherwise it is
						// dropped so the alias column can take its name.
						if (source.Columns.Contains(queryColumn.ValueExpression.Path)) {
							isRelationColumn = TestRelationColumn(source, queryColumn.ValueExpression.Path);
							if (isRelationColumn) {
								aliasToName.Add(queryColumn.ValueExpression.Path, queryColumn.ValueExpression.QueryColumnAlias);
							} else {
								source.Columns.Remove(source.Columns[queryColumn.ValueExpression.Path]);
							}
						}
						// Renames the alias column to the path, so for example a column "Alias1"
						// with path "Owner" becomes "Owner".
						if (!isRelationColumn && source.Columns.Contains(queryColumn.ValueExpression.QueryColumnAlias)) {
							source.Columns[queryColumn.ValueExpression.QueryColumnAlias].ColumnName = queryColumn.ValueExpression.Path;
						}
					}
					// The primary column is left as loaded. Every other column is converted row by
					// row.
					if (queryColumn.Name != query.RootSchema.GetPrimaryColumnName()) {
						foreach (DataRow row in source.Rows) {
							// The path is preferred. The alias is used only for columns without a
							// path, matching the rename above.
							var columnName = queryColumn.ValueExpression.Path ?? queryColumn.ValueExpression.QueryColumnAlias;
							if (source.Columns[columnName].ReadOnly) {
								// Loaded columns can be read-only, and writing a converted value
								// would throw.
								source.Columns[columnName].ReadOnly = false;
							}
							DataValueType dataValueType = queryColumn.ValueExpression
								.GetResultDataValueType(userConnection.DataValueTypeManager);
							Object value = row[columnName];
							if (dataValueType is GuidDataValueType && value is string) {
								// String Guids are parsed first. A malformed string throws
								// FormatException and stops the load.
								value = new Guid(value.ToString());
							}
							// A null from GetValueForLoad is stored as DBNull, because a DataRow
							// cannot hold null.
							row[columnName] = (dataValueType.GetValueForLoad(userConnection, value) ?? DBNull.Value);
						}
					}
				}

				// Runs after conversion, so relation columns receive the already converted alias
				// values.
				foreach (KeyValuePair<string, string> pair in aliasToName) {
					foreach (DataRow dataRow in source.Rows) {
						dataRow[pair.Key] = dataRow[pair.Value];
					}
				}
			}
		}

	}
}
