/*
 * 32-bit integer value type, marked as a base DB type. Its default is 0, it loads values through
 * DBValueToInt and it checks optional bounds in Validate. It formats values for display with or
 * without group separators, and its column data and SQL text come from the DBEngine.
 */
using System;
using System.Globalization;
using System.Text;
using DorraVex.Common;
using DorraVex.Core.DB;
using DorraVex.Core.Entities;

namespace DorraVex.Core
{
	[DesignModeClass(ResourceManager = "DorraVex.Core", UsageType = DesignModeUsageType.General)]
	[IsBaseDBType]
	public class IntegerDataValueType : NumericDataValueType {

		#region Constructors : Public

		public IntegerDataValueType(DataValueTypeManager dataValueTypeManager) : base(dataValueTypeManager) {
			// Differs in letter case from IntegerDataValueTypeUId, but Guid parsing ignores case,
			// so both give the same value.
			UId = new Guid("{6B6B74E2-820D-490e-A017-2B73D4CCF2B0}");
			Name = DataValueType.IntegerTypeName;
			Caption.SetResourceInfo("DorraVex.Core", "IntegerDataValueType.Caption", true);
			ValueType = typeof(int);
		}

		#endregion

		#region Properties : Public

		public override string ClientDataValueType => "DorraVex.DataValueType.INTEGER";

		public override object DefValue => 0;

		/// <summary>
		/// The defaults span the full int range, so Validate rejects nothing until these are
		/// narrowed, even with UseValueBounds on.
		/// </summary>
		public virtual int MinValue { get; set; } = int.MinValue;

		public virtual int MaxValue { get; set; } = int.MaxValue;

		#endregion

		#region Methods : Protected

		protected override DataValueTypeEditor CreateDataValueTypeEditor() {
			return new DataValueTypeEditor("IntegerEdit", "integeredit");
		}

		protected override void InitializeDBData(DBEngine dbEngine)
		{
			dbEngine.InitializeDataValueDbData(this);
		}

		public override void BuildSqlText(StringBuilder sb, DBEngine dbEngine) {
			dbEngine.BuildIntegerDataValueTypeSqlText(sb, this);
		}

		#endregion

		#region Methods : Public

		public override bool Validate(EntityColumnValue columnValue, EntityValidationMessageCollection validationMessages)
		{
			if (!UseValueBounds) {
				return true;
			}
			// Unboxing needs a boxed int; a long or decimal value throws InvalidCastException.
			var value = (int) columnValue.Value;
			if (value < MinValue) {
				string message = string.Format(new LocalizableString("DorraVex.Core",
					"Common.Exception.DataValueTypeValueMustBeGreater"), columnValue.Column.Name, MinValue);
				validationMessages.Add(new EntityValidationMessage {Column = columnValue.Column, Text = message});
				return false;
			}
			if (value > MaxValue) {
				string message = string.Format(new LocalizableString("DorraVex.Core",
					"Common.Exception.DataValueTypeValueMustBeLess"), columnValue.Column.Name, MaxValue);
				validationMessages.Add(new EntityValidationMessage {Column = columnValue.Column, Text = message});
				return false;
			}
			return true;
		}

		public override object GetValueForLoad(UserConnection userConnection, object value)
		{
			// A DBNull column loads as 0 rather than null.
			return System.DBNull.Value.Equals(value) ? DefValue 
				: userConnection.DBTypeConverter.DBValueToInt(value);
		}

		public override string GetColumnDisplayValue(EntitySchemaColumn column, object value) {
			if (value == null) {
				return string.Empty;
			}
			// UseThousandSeparator comes from NumericDataValueType and defaults to true. Example:
			// 1234567 shows as "1234567" when it is false and as 1,234,567 under an en-US current
			// culture when it is true.
			if (!UseThousandSeparator) {
				return ((int)value).ToString(CultureInfo.InvariantCulture);
			}
			return ((int)value).ToString("#,0", CultureInfo.CurrentCulture);
		}

		#endregion

	}
}
