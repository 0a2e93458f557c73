/*
 * Plain record for one row of data read from a database: audit columns, a position, an admin unit
 * id, a root process schema UId and a CanExecute flag. The parameterless constructor leaves every
 * property at its default for filling by hand, while the IDataReader constructor copies the
 * current row's columns by name through DBUtilities.GetColumnValue.
 */
namespace DorraVex.Core.Process {
	using System;
	using System.Data;
	
	using DorraVex.Common;

	internal class ProcessSchemaOperationRight {
		#region Constructors: Internal

		internal ProcessSchemaOperationRight() {}
		
		internal ProcessSchemaOperationRight(IDataReader dataReader) {
			Id = DBUtilities.GetColumnValue<Guid>(dataReader, "Id");
			CreatedOn = DBUtilities.GetColumnValue<DateTime>(dataReader, "CreatedOn");
			CreatedById = DBUtilities.GetColumnValue<Guid>(dataReader, "CreatedById");
			ModifiedOn = DBUtilities.GetColumnValue<DateTime>(dataReader, "ModifiedOn");
			ModifiedById = DBUtilities.GetColumnValue<Guid>(dataReader, "ModifiedById");
			Position = DBUtilities.GetColumnValue<int>(dataReader, "Position");
			SysAdminUnitId = DBUtilities.GetColumnValue<Guid>(dataReader, "SysAdminUnitId");
			// The column is named RootProcessSchemaUId while the property is RootSchemaUId, so a
			// search for the column name will not find the property.
			RootSchemaUId = DBUtilities.GetColumnValue<Guid>(dataReader, "RootProcessSchemaUId");
			CanExecute = DBUtilities.GetColumnValue<bool>(dataReader, "CanExecute");
		}

		#endregion

		#region Properties: Public

		public Guid Id { get; set; }

		public Guid CreatedById { get; set; }

		public DateTime CreatedOn { get; set; }

		public Guid ModifiedById { get; set; }

		public DateTime ModifiedOn { get; set; }

		public int Position { get; set; }

		public Guid SysAdminUnitId { get; set; }

		public Guid RootSchemaUId { get; set; }

		public bool CanExecute { get; set; }

		#endregion
	}
}
