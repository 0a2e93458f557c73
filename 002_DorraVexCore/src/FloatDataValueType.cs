/*
 * Decimal value type with a configurable size and precision, marked as a base DB type. Precision
 * drives loading, where it is passed to DbValueToDecimal. It also drives display, where it sets
 * how many zeros follow the decimal point in a cached format mask. Optional bounds checks run in
 * Validate, and column data and SQL text come from the DBEngine.
 */
using System;
using System.Globalization;
using System.Text;
using DorraVex.Common;
using DorraVex.Core.DB;
using DorraVex.Core.Entities;

namespace DorraVex.Core
{
	[DesignModeClass(ResourceManager = "DorraVex.Core", UsageType = DesignModeUsageType.None)]
	[IsBaseDBType]
	public class FloatDataValueType : NumericDataValueType {

		#region Fields : Private

		/// <summary>
		/// Cleared whenever Precision or UseThousandSeparator changes, so the next display call
		/// rebuilds the mask from the new settings.
		/// </summary>
		private bool _isValueMaskInitialized;

		private string _valueMask;

		private int _precision;

		private bool _useThousandSeparator = true;

		#endregion

		#region Constructors : Public

		public FloatDataValueType(DataValueTypeManager dataValueTypeManager) : base(dataValueTypeManager) {
			UId = new Guid("{57EE4C31-5EC4-45FA-B95D-3A2868AA89A8}");
			Name = "Float";
			Caption.SetResourceInfo("DorraVex.Core", "FloatDataValueType.Caption", true);
			Size = 18;
			Precision = 2;
			ValueType = typeof(decimal);
		}

		#endregion

		#region Properties : Public

		public override string ClientDataValueType => "DorraVex.DataValueType.FLOAT";

		public override object DefValue => decimal.Zero;

		/// <summary>
		/// The defaults span decimal's full range, so the bounds checks reject nothing until these
		/// are narrowed.
		/// </summary>
		public virtual decimal MinValue { get; set; } = -79228162514264337593543950335M;

		public virtual decimal MaxValue { get; set; } = 79228162514264337593543950335M;

		public override bool UseThousandSeparator {
			get { return _useThousandSeparator; }
			set { _useThousandSeparator = value; _isValueMaskInitialized = false; }
		}

		public int Size {
			get;
			set;
		}

		public int Precision	{
			get {
				return _precision;
			}
			set	{
				_precision = value;
				_isValueMaskInitialized = false;
			}
		}

		#endregion

		#region Methods : Protected

		protected override DataValueTypeEditor CreateDataValueTypeEditor() {
			return new DataValueTypeEditor("FloatEdit", "floatedit");
		}

		protected override void InitializeDBData(DBEngine dbEngine)
		{
			dbEngine.InitializeDataValueDbData(this);
		}

		public override void BuildSqlText(StringBuilder sb, DBEngine dbEngine) {
			dbEngine.BuildFloatDataValueTypeSqlText(sb, this);
		}

		#endregion

		#region Methods : Public

		public override bool Validate(EntityColumnValue columnValue, EntityValidationMessageCollection validationMessages)
		{
			if (!UseValueBounds) {
				return true;
			}
			// Unboxing requires the column value to be a boxed decimal. The lower bound is checked
			// first, and at most one message is added per call.
			var value = (decimal) columnValue.Value;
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
			return System.DBNull.Value.Equals(value)
				? DefValue
				: userConnection.DBTypeConverter.DbValueToDecimal(value, Precision);
		}

		public override string GetColumnDisplayValue(EntitySchemaColumn column, object value) {
			if (value == null) {
				return String.Empty;
			}
			if (!_isValueMaskInitialized) {
				// Example: Precision 3 with separators gives "#,0.000", so 1234.5 shows as
				// 1,234.500 under an en-US current culture. With separators off the mask is
				// "0.000", which gives 1234.500.
				_valueMask = _useThousandSeparator ? "#,0." : "0.";
				if (_precision > 0) {
					for (int i = 1; i <= _precision; i++) {
						_valueMask += "0";
					}
				}
				_isValueMaskInitialized = true;
			}
			// The comma and point in the mask are placeholders; the actual group and decimal
			// symbols come from CultureInfo.CurrentCulture.
			return ((decimal)value).ToString(_valueMask, CultureInfo.CurrentCulture);
		}

		#endregion

	}
}
