/*
 * Describes a rule on a system setting value (key, rule value as text, value type and operation)
 * and checks values against it in two ways. The utilities convert both the rule's text and the
 * incoming value to int, bool, string or Guid according to the rule's ValueType, then compare them
 * with Max, Min or equality. CheckSysSettingRules throws a SecurityException with a localized
 * message on a mismatch, while TryCheckSysSettingRules only reports the result.
 * GetValidSettingValue uses the latter to replace a failing value with the rule's own value. A
 * rule whose Key is null counts as no rule and passes both checks.
 */
using System;
using System.Linq;
using DorraVex.Common;

namespace DorraVex.Core
{
	/// <summary>
	/// Fields are set only by the constructor; default(SysSettingRule) has a null Key, which the
	/// checks treat as no rule.
	/// </summary>
	public struct SysSettingRule
	{

		#region Fields:

		private readonly string _key;
		/// <summary>
		/// The rule operand is kept as text and converted according to ValueType at check time.
		/// </summary>
		private readonly string _value;
		private readonly SysSettingRuleType _valueType;
		private readonly SysSettingRuleOperation _operation;

		#endregion

		#region Constructors: Public

		public SysSettingRule(string key, string value, SysSettingRuleType valueType,
			SysSettingRuleOperation operation) {
			_key = key;
			_value = value;
			_valueType = valueType;
			_operation = operation;
		}

		#endregion

		#region Properties: Public

		public string Key {
			get {
				return _key;
			}
		}

		public string Value {
			get {
				return _value;
			}
		}

		public SysSettingRuleType ValueType {
			get {
				return _valueType;
			}
		}

		public SysSettingRuleOperation Operation {
			get {
				return _operation;
			}
		}

	#endregion

}

	public static class SysSettingRuleUtilities
	{
		#region Fields: Private

		/// <summary>
		/// Logger used for the warning written when GetValidSettingValue replaces a value.
		/// </summary>
		private static readonly global::Common.Logging.ILog _log = global::Common.Logging.LogManager.GetLogger(typeof(AppConnection));

		/// <summary>
		/// These are the names accepted by CheckIfTypeIsContainsInSysSettingRuleTypes; matching is
		/// exact and case-sensitive.
		/// </summary>
		private static readonly string[] _sysSettingRuleValueTypeNames = new[] {
			"Integer",
			"Boolean",
			"LongText",
			"MediumText",
			"ShortText",
			"MaxSizeText",
			"Text"
		};

		#endregion

		#region Methods: Private
		/// <summary>
		/// Max passes when the value does not exceed the rule: rule 10 with value 10 passes, with
		/// 11 fails.
		/// </summary>
		private static bool TryCheckMaxRule(int sysSettingRuleValue, int sysSettingValue) {
			return sysSettingValue <= sysSettingRuleValue;
		}
		/// <summary>
		/// Throwing counterpart of TryCheckMaxRule; the message is formatted with the rule's limit.
		/// </summary>
		private static void CheckMaxRule(int sysSettingRuleValue, int sysSettingValue) {
			if (sysSettingValue > sysSettingRuleValue) {
				throw new System.Security.SecurityException(string.Format(
					new LocalizableString("DorraVex.Core", "SysSettingsRuleUtilities.SecurityOperation.Max"),
					sysSettingRuleValue));
			}

		}
		/// <summary>
		/// Min passes at or above the limit: rule 5 with value 4 fails.
		/// </summary>
		private static bool TryCheckMinRule(int sysSettingRuleValue, int sysSettingValue) {
			return sysSettingValue >= sysSettingRuleValue;
		}
		private static void CheckMinRule(int sysSettingRuleValue, int sysSettingValue) {
			if (sysSettingValue < sysSettingRuleValue) {
				throw new System.Security.SecurityException(string.Format(
					new LocalizableString("DorraVex.Core", "SysSettingsRuleUtilities.SecurityOperation.Min"),
					sysSettingRuleValue));
			}

		}

		/// <summary>
		/// Const passes only on exact equality.
		/// </summary>
		private static bool TryCheckConstRule(int sysSettingRuleValue, int sysSettingValue) {
			return sysSettingValue == sysSettingRuleValue;
		}

		private static void CheckConstRule(int sysSettingRuleValue, int sysSettingValue) {
			if (sysSettingValue != sysSettingRuleValue) {
				throw new System.Security.SecurityException(string.Format(
					new LocalizableString("DorraVex.Core", "SysSettingsRuleUtilities.SecurityOperation.Const"),
					sysSettingRuleValue));
			}
		}

		/// <summary>
		/// Both sides are converted to int before comparing; an unknown operation passes here,
		/// whereas CheckIntRule throws UnsupportedTypeException for it.
		/// </summary>
		private static bool TryCheckIntRule(string sysSettingRuleValue, object sysSettingValue,
			SysSettingRuleOperation sysSettingRuleOperation) {
			var ruleValue = DataTypeUtilities.ValueAsType<int>(sysSettingRuleValue);
			var sysValue = DataTypeUtilities.ValueAsType<int>(sysSettingValue);

			switch (sysSettingRuleOperation) {
				case SysSettingRuleOperation.Max:
					return TryCheckMaxRule(ruleValue, sysValue);
				case SysSettingRuleOperation.Min:
					return TryCheckMinRule(ruleValue, sysValue);
				case SysSettingRuleOperation.Const:
					return TryCheckConstRule(ruleValue, sysValue);
				default:
					return true;
			}
		}

		private static void CheckIntRule(string sysSettingRuleValue, object sysSettingValue,
			SysSettingRuleOperation sysSettingRuleOperation) {
			var ruleValue = DataTypeUtilities.ValueAsType<int>(sysSettingRuleValue);
			var sysValue = DataTypeUtilities.ValueAsType<int>(sysSettingValue);

			switch (sysSettingRuleOperation) {
				case SysSettingRuleOperation.Max:
					CheckMaxRule(ruleValue, sysValue);
					break;
				case SysSettingRuleOperation.Min:
					CheckMinRule(ruleValue, sysValue);
					break;
				case SysSettingRuleOperation.Const:
					CheckConstRule(ruleValue, sysValue);
					break;
				default:
					throw new UnsupportedTypeException(sysSettingRuleOperation.ToString());
			}
		}

		/// <summary>
		/// Bool rules compare for equality only; the rule's Operation is ignored.
		/// </summary>
		private static bool TryCheckBoolRule(string sysSettingRuleValue, object sysSettingValue) {
			var ruleValue = DataTypeUtilities.ValueAsType<bool>(sysSettingRuleValue);
			var sysValue = DataTypeUtilities.ValueAsType<bool>(sysSettingValue);
			return sysValue == ruleValue;
		}

		private static void CheckBoolRule(string sysSettingRuleValue, object sysSettingValue) {
			var ruleValue = DataTypeUtilities.ValueAsType<bool>(sysSettingRuleValue);
			var sysValue = DataTypeUtilities.ValueAsType<bool>(sysSettingValue);
			if (sysValue != ruleValue) {
				throw new System.Security.SecurityException(string.Format(
					new LocalizableString("DorraVex.Core", "SysSettingsRuleUtilities.SecurityOperation.Const"), ruleValue));
			}
		}

		/// <summary>
		/// Only the value is converted; the rule text is compared as is with the ordinal,
		/// case-sensitive == operator.
		/// </summary>
		private static bool TryCheckStringRule(string sysSettingRuleValue, object sysSettingValue) {
			return DataTypeUtilities.ValueAsType<string>(sysSettingValue) == sysSettingRuleValue;
		}

		private static void CheckStringRule(string sysSettingRuleValue, object sysSettingValue) {
			if (DataTypeUtilities.ValueAsType<string>(sysSettingValue) != sysSettingRuleValue) {
				throw new System.Security.SecurityException(string.Format(
					new LocalizableString("DorraVex.Core", "SysSettingsRuleUtilities.SecurityOperation.Const"),
					sysSettingRuleValue));
			}
		}

		/// <summary>
		/// Both sides are turned into Guids and must match exactly.
		/// </summary>
		private static void CheckLookupRule(string sysSettingRuleValue, object sysSettingValue) {
			var sysValue = DataTypeUtilities.ValueAsType<Guid>(sysSettingValue);
			var ruleValue = DataTypeUtilities.ValueAsType<Guid>(sysSettingRuleValue);
			if (sysValue != ruleValue) {
				throw new System.Security.SecurityException(string.Format(
					new LocalizableString("DorraVex.Core", "SysSettingsRuleUtilities.SecurityOperation.Const"),
					sysSettingRuleValue));
			}

		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Unknown value types throw UnsupportedTypeException; a passing check returns without
		/// effect.
		/// </summary>
		public static void CheckSysSettingRules(SysSettingRule sysSettingRule, object sysSettingValue) {

			if (null == sysSettingRule.Key) {
				return;
			}

			var sysSettingRuleOperation = sysSettingRule.Operation;
			var sysSettingRuleType = sysSettingRule.ValueType;

			switch (sysSettingRuleType) {
				case SysSettingRuleType.Int:
					CheckIntRule(sysSettingRule.Value, sysSettingValue, sysSettingRuleOperation);
					break;
				case SysSettingRuleType.Bool:
					CheckBoolRule(sysSettingRule.Value, sysSettingValue);
					break;
				case SysSettingRuleType.String:
					CheckStringRule(sysSettingRule.Value, sysSettingValue);
					break;
				case SysSettingRuleType.Lookup:
					CheckLookupRule(sysSettingRule.Value, sysSettingValue);
					break;
				default:
					throw new UnsupportedTypeException(sysSettingRuleType.ToString());
			}
		}

		public static bool TryCheckSysSettingRules(SysSettingRule sysSettingRule, object sysSettingValue) {

			if (null == sysSettingRule.Key) {
				return true;
			}

			SysSettingRuleOperation sysSettingRuleOperation = sysSettingRule.Operation;
			// Lookup and any other type fall through to true, so this method never rejects them.
			switch (sysSettingRule.ValueType) {
				case SysSettingRuleType.Int:
					return TryCheckIntRule(sysSettingRule.Value, sysSettingValue, sysSettingRuleOperation);
				case SysSettingRuleType.Bool:
					return TryCheckBoolRule(sysSettingRule.Value, sysSettingValue);
				case SysSettingRuleType.String:
					return TryCheckStringRule(sysSettingRule.Value, sysSettingValue);
			}
			return true;
		}

		/// <summary>
		/// Rules are tried in order and the first failure decides: with a Min rule of "5" and value
		/// 3, TryCheckMinRule(5, 3) fails, a warning naming code and 5 is logged, and 5 is
		/// returned. If every rule passes, or rules is empty, value comes back unchanged.
		/// </summary>
		public static object GetValidSettingValue(
			System.Collections.Generic.IEnumerable<SysSettingRule> rules, string code, object value) {
			foreach (SysSettingRule rule in rules) {
				if (!TryCheckSysSettingRules(rule, value)) {
					object settingValue = null;
					// The replacement is the rule's own value converted to its type; only Int,
					// String and Bool rules can fail the check, so one of these cases always sets
					// settingValue.
					switch (rule.ValueType) {
						case SysSettingRuleType.Int:
							settingValue = DataTypeUtilities.ValueAsType<int>(rule.Value);
							break;
						case SysSettingRuleType.String:
							settingValue = DataTypeUtilities.ValueAsType<string>(rule.Value);
							break;
						case SysSettingRuleType.Bool:
							settingValue = DataTypeUtilities.ValueAsType<bool>(rule.Value);
							break;
					}
					_log.WarnFormat(new LocalizableString("DorraVex.Core", "ValidateAction.Error.ValueOutOfRange"), code, settingValue);
					return settingValue;
				}
			}
			return value;
		}

		public static bool CheckIfTypeIsContainsInSysSettingRuleTypes(this string source) {
			// Types possible for "Validation Rule" and "Deny Change Rule".
			return _sysSettingRuleValueTypeNames.Contains(source);
		}

		#endregion
	}
}
