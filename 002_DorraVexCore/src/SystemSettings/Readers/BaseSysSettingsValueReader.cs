/*
 * Reads a system setting's value for one admin unit. A subclass supplies all stored values for the
 * setting through TryGetAllValues, and TryGetValue then picks the value keyed by one of the unit's
 * roles. That value is passed through the connection's setting rules before it is returned.
 */
using System.Collections.Generic;
using System.Linq;
using DorraVex.Core.SystemSettings.Objects;

namespace DorraVex.Core.SystemSettings.Readers
{
	/// <inheritdoc cref="ISysSettingsValueReader"/>
	internal abstract class BaseSysSettingsValueReader : ISysSettingsValueReader
	{
		#region Properties: Protected

		protected UserConnection UserConnection { get; }

		#endregion

		#region Constructors: Protected

		protected BaseSysSettingsValueReader(UserConnection userConnection)
		{
			UserConnection = userConnection;
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Matches stored values to the unit's roles by Guid key. The result follows the order of
		/// values.Data, so when several roles have values, the earliest matching entry in Data wins
		/// rather than the first role.
		/// </summary>
		private bool ReduceValuesByAdminUnit(SysSettingsValues values, SysAdminUnit adminUnit, out object value)
		{
			IEnumerable<object> adminUnitValues = values.Data.Join(adminUnit.Roles, x => x.Key, y => y,
				(x, y) => x.Value);

			if (adminUnitValues.Any())
			{
				value = adminUnitValues.First();

				return true;
			}

			value = null;

			return false;
		}

		private object ValidateAndSwap(ISysSettings settings, object value)
		{
			IEnumerable<SysSettingRule> rules = UserConnection.AppConnection.SysSettingRules;
			string code = settings.Code;

			// When there are no rules, or none for this code, the value is returned unchanged.
			// Otherwise only the rules whose Key equals the setting code are handed on.
			if (rules == null || rules.All(x => x.Key != code))
			{
				return value;
			}

			return SysSettingRuleUtilities.GetValidSettingValue(rules.Where(x => x.Key == code), code, value);
		}

		private bool TryProcessValues(ISysSettings settings, SysAdminUnit adminUnit, SysSettingsValues values,
			out object value)
		{
			// Rules are applied only when a role value was found; a miss returns null and false
			// without consulting them.
			if (ReduceValuesByAdminUnit(values, adminUnit, out object reducedValue))
			{
				value = ValidateAndSwap(settings, reducedValue);

				return true;
			}

			value = null;

			return false;
		}

		#endregion

		#region Methods: Protected

		protected abstract bool TryGetAllValues(ISysSettings settings, out SysSettingsValues result);

		#endregion

		#region Methods: Public

		/// <inheritdoc cref="ISysSettingsValueReader.TryGetValue"/>
		public bool TryGetValue(ISysSettings settings, SysAdminUnit adminUnit, out object value)
		{
			if (TryGetAllValues(settings, out SysSettingsValues values))
			{
				return TryProcessValues(settings, adminUnit, values, out value);
			}

			value = null;

			return false;
		}

		#endregion
	}
}
