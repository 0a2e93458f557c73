/*
 * Supplies a setting's stored values from the data provider's AllSettingsValues store, keyed by
 * setting code. Each entry of a SecureText or DateTime setting is converted through that data
 * value type's load conversion before the base reader picks a role's value.
 */
using System;
using System.Linq;
using DorraVex.Core.SystemSettings.DataProvider;
using DorraVex.Core.SystemSettings.Objects;

namespace DorraVex.Core.SystemSettings.Readers
{
	/// <inheritdoc cref="ISysSettingsValueReader"/>
	internal class CacheSysSettingsValueReader : BaseSysSettingsValueReader
	{
		#region Properties: Private

		private ISysSettingsDataProvider DataProvider { get; }

		#endregion

		#region Constructors: Internal

		internal CacheSysSettingsValueReader(UserConnection userConnection, ISysSettingsDataProvider dataProvider) 
			: base(userConnection)
		{
			DataProvider = dataProvider;
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Only the SecureText and DateTime value type names are converted, each through its own
		/// DataValueTypeManager instance; any other type name returns the value as stored.
		/// </summary>
		private object NormalizeValue(ISysSettings settings, object value)
		{
			switch (settings.ValueTypeName)
			{
				case "SecureText":
				{
					var dataValueType = UserConnection.DataValueTypeManager.GetInstanceByName("SecureText");
					return dataValueType.GetValueForLoad(UserConnection, value);
				}

				case "DateTime":
				{
					var dataValueType = UserConnection.DataValueTypeManager.GetInstanceByName("DateTime");
					return dataValueType.GetValueForLoad(UserConnection, value);
				}
			}

			return value;
		}
		
		private SysSettingsValues NormalizeValues(ISysSettings settings, SysSettingsValues values)
		{
			// Builds a new SysSettingsValues with each Guid key and its order kept, rather than
			// writing converted values back into the provider's entry.
			return new SysSettingsValues(values.Data.Select(x => 
				new System.Collections.Generic.KeyValuePair<Guid, object>(x.Key, NormalizeValue(settings, x.Value))).ToArray());
		}

		#endregion

		#region Methods: Protected

		/// <inheritdoc cref="BaseSysSettingsValueReader.TryGetAllValues"/>
		protected override bool TryGetAllValues(ISysSettings settings, out SysSettingsValues result)
		{
			if (DataProvider.AllSettingsValues.TryGet(settings.Code, out SysSettingsValues baseValues))
			{
				result = NormalizeValues(settings, baseValues);

				return true;
			}

			result = null;

			return false;
		}

		#endregion
	}
}
