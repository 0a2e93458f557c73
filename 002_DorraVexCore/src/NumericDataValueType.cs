/*
 * Abstract base for numeric value types. It marks them as numeric and DB-level required, holds the
 * display and bounds switches, and substitutes the default value on save.
 */
using DorraVex.Common;
using DorraVex.Core.DB;

namespace DorraVex.Core
{
	[DesignModeClass(ResourceManager = "DorraVex.Core", UsageType = DesignModeUsageType.None)]
	public abstract class NumericDataValueType : DBDataValueType {

		#region Constructors : Protected

		protected NumericDataValueType(DataValueTypeManager dataValueTypeManager) : base(dataValueTypeManager) {
		}

		#endregion

		#region Properties : Public

		public override bool IsDBLevelRequired => true;

		public virtual bool UseThousandSeparator { get; set; } = true;

		public override bool IsNumeric => true;

		public bool UseValueBounds { get; set; }

		#endregion

		#region Methods : Public
		
		public override object GetValueForSave(UserConnection userConnection, object value)
		{
			// && binds tighter than ||, so null always takes DefValue while an empty string does
			// so only on Oracle. Example: "" saves as 0 for integers on Oracle but reaches the
			// converter unchanged on other engines.
			if (value == null ||
				userConnection.DBEngine.DBEngineType == DBEngineType.Oracle && value.ToString().IsEmpty()) {
				// Default value for current data type
				value = DefValue;
			}
			return userConnection.DBTypeConverter.ValueToDBValue(value);
		}

		#endregion

	}
}
