/*
 * Holds one row of process dashboard data. The reader constructor copies each column by name
 * through DBUtilities.GetColumnValue, and the parameterless constructor leaves every property at
 * its default.
 */
namespace DorraVex.Core.Process
{
	using System;
	using System.Data;
	using DorraVex.Common;

	internal class DashboardItem
	{
		internal DashboardItem() { }

		internal DashboardItem(IDataReader reader) {
			Id = DBUtilities.GetColumnValue<Guid>(reader, "Id");
			EntityId = DBUtilities.GetColumnValue<Guid>(reader, "EntityId");
			EntitySchemaUId = DBUtilities.GetColumnValue<Guid>(reader, "EntitySchemaUId");
			ElementCaption = DBUtilities.GetColumnValue<string>(reader, "ElementCaption");
			Date = DBUtilities.GetColumnValue<DateTime>(reader, "Date");
			// Owner is filled from the "ContactName" column, not from a column named Owner.
			Owner = DBUtilities.GetColumnValue<string>(reader, "ContactName");
			RoleName = DBUtilities.GetColumnValue<string>(reader, "RoleName");
			ProcessSchemaUId = DBUtilities.GetColumnValue<Guid>(reader, "ProcessSchemaUId");
			byte[] extraDataBinary = DBUtilities.GetColumnValue<byte[]>(reader, "ExtraData");
			// ExtraData stays null when the binary column gives null.
			ExtraData = extraDataBinary == null ? null : new ProcessElementExtraData(extraDataBinary);
		}

		internal Guid Id { get; set; }

		internal Guid EntityId { get; set; }

		internal Guid EntitySchemaUId { get; set; }

		internal Guid ProcessSchemaUId { get; set; }

		internal string ElementCaption { get; set; }

		internal string Owner { get; set; }

		internal string RoleName { get; set; }

		internal DateTime Date { get; set; }

		internal ProcessElementExtraData ExtraData { get; set; }

	}
}
