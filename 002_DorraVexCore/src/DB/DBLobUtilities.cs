namespace DorraVex.Core.DB {
#region Usings

using System;
using System.IO;
using DorraVex.Common;
using DorraVex.Core;
using DorraVex.Core.Entities;
using DorraVex.Core.Entities.Events;
using DorraVex.Core.Factories;
#endregion

/// <summary>
/// Static class for work with database objects.
/// </summary>
public static class DBLobUtilities {

	/// <summary>
	/// Appends to data for BLOB field.
	/// </summary>
	/// <param name="userConnection">User connection.</param>
	/// <param name="entitySchemaName">BLOB field schema in schema model.</param>
	/// <param name="columnName">BLOB field column name in database.</param>
	/// <param name="id">Entity identifier.</param>
	/// <param name="data">Data for append.</param>
	public static void AppendBlob(UserConnection userConnection,
			string entitySchemaName, string columnName, Guid id, Stream data) {
		ValidateUtilities.CheckArgumentNull(userConnection, "userConnection");
		ValidateUtilities.CheckArgumentNull(entitySchemaName, "entitySchemaName");
		ValidateUtilities.CheckArgumentNull(columnName, "columnName");
		ValidateUtilities.CheckArgumentNull(data, "data");
		// The SQL text comes from the database engine, so the append syntax follows whichever
		// engine the connection uses; the names are passed into that text.
		string sql = userConnection.DBEngine.GetAppendBlobSqlText(entitySchemaName, columnName);
		// The query expects parameters named "id" and "data"; the identifier is typed as Guid so
		// it binds as a key, and the stream is passed as is.
		var query = new CustomQuery(userConnection, sql) {
			Parameters = {
				new QueryParameter("id", id, "Guid"),
				new QueryParameter("data", data),
			}
		};
		// Runs at once; nothing is returned, so a missing row is not reported here.
		query.InternalExecute();
	}
}
}
