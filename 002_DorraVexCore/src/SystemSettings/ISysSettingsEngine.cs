/*
 * Reads and writes system setting values by code, either for an admin unit or as the default. The
 * Try readers return the value through an out parameter, and the setters, the remover and the
 * actualizer each return a boolean.
 */
namespace DorraVex.Core.SystemSettings
{
	using System;

	internal interface ISysSettingsEngine
	{
		#region Methods: Public

		bool TryGetSettingsValue(string code, Guid adminUnitId, out object value);

		bool TryGetDefaultSettingsValue(string code, out object value);

		object GetSettingsValue(string code, Guid adminUnitId);

		object GetDefaultSettingsValue(string code);

		bool SetSettingsValue(string code, Guid adminUnitId, object value);

		bool SetDefaultSettingsValue(string code, object value);

		bool RemoveValues(string code);

		bool ActualizeValues(string code);

		#endregion
	}
}
