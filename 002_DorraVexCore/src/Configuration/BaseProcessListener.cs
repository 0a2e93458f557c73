/*
 * Describes one listener record that is read from a data reader. Load fills every property and
 * converts the database values through the supplied converter.
 */
using DorraVex.Core.DB;
using DorraVex.Core.Entities;
using System;
using System.Data;
using DorraVex.Common;

namespace DorraVex.Core.Configuration
{
	[Serializable]
	public abstract class BaseProcessListener
	{

		#region Properties: Public

		public Guid Id { 
			get; 
			set; }

		public EntityChangeType RecordChangetype { 
			get; 
			set; }

		public string ConditionData { 
			get; 
			set; }

		public string ChangedColumns { 
			get; 
			set; }

		public string ManagerName { 
			get; 
			set; }

		#endregion

		#region Methods: Internal

		internal virtual void Load(IDataReader reader, DBTypeConverter dbTypeConverter, string defManagerName) {
			Id = dbTypeConverter.DBValueToGuid(reader["Id"]);
			// The stored integer is cast to the enum without a range check.
			RecordChangetype = (EntityChangeType)dbTypeConverter.DBValueToInt(reader["RecordChangeType"]);
			// A null column value becomes an empty string, so these two properties are not null
			// after Load.
			ConditionData = DBUtilities.GetColumnValue<string>(reader, "ConditionData") ?? string.Empty;
			ChangedColumns = DBUtilities.GetColumnValue<string>(reader, "ChangedColumns") ?? string.Empty;
			string managerName = DBUtilities.GetColumnValue<string>(reader, "ManagerName");
			// An empty or missing manager name falls back to defManagerName. For example, a null
			// value yields defManagerName.
			ManagerName = managerName.IsNotNullOrEmpty() ? managerName : defManagerName;
		}

		#endregion

	}
}
