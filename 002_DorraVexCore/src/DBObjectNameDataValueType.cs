/*
 * Defines the DBObjectName value type: string values edited with the text editor, whose column
 * data and SQL text come from the DBEngine's DBObjectName methods.
 */
using System;
using System.Text;
using DorraVex.Common;
using DorraVex.Core.DB;

namespace DorraVex.Core
{
	/// <summary>
	/// Carries no IsBaseDBType attribute and derives directly from DBDataValueType, so
	/// GetBaseDBType throws for this type.
	/// </summary>
	[DesignModeClass(ResourceManager = "DorraVex.Core", UsageType = DesignModeUsageType.None)]
	public class DBObjectNameDataValueType: DBDataValueType {
		#region Constructors : Public

		public DBObjectNameDataValueType(DataValueTypeManager dataValueTypeManager) : base(dataValueTypeManager) {
			// Same value as DataValueType.DbObjectNameDataValueTypeUId.
			UId = new Guid("{0EAAA70F-2A5A-444e-BDF1-98B37895C820}");
			Name = "DBObjectName";
			Caption.SetResourceInfo("DorraVex.Core", "DBObjectNameDataValueType.Caption", true);
			ValueType = typeof(string);
		}

		#endregion

		#region Properties : Public

		/// <summary>
		/// A fixed 30 with no setter, so it cannot be changed per instance.
		/// </summary>
		public int Size => 30;

		#endregion

		protected override DataValueTypeEditor CreateDataValueTypeEditor() {
			return new DataValueTypeEditor("TextEdit", "textedit");
		}

		#region Methods : Protected

		protected override void InitializeDBData(DBEngine dbEngine)
		{
			dbEngine.InitializeDataValueDbData(this);
		}

		#endregion

		#region Methods : Public

		public override void BuildSqlText(StringBuilder sb, DBEngine dbEngine)
		{
			dbEngine.BuildDBObjectNameDataValueTypeSqlText(sb, this);
		}

		#endregion
	}
}
