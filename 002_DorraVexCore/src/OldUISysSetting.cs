/*
 * Reads and writes the boolean system setting "OldUI", which defaults to false when it has no
 * value. Setting it creates the setting record first if it does not exist. It also flips the
 * process-wide NetStandardCompatibilityMode flag to the opposite value, so Enabled = true turns
 * that mode off.
 */
namespace DorraVex.Core
{
    using System;
    using DorraVex.Core.Entities;
    using DorraVex.Core.Configuration;

    internal class OldUISysSetting
    {
        private const bool OldUISysSettingDefValue = false;

        public const string SysSettingName = "OldUI";

        private readonly UserConnection _userConnection;

        public OldUISysSetting(UserConnection userConnection)
        {
            _userConnection = userConnection;
        }


        public bool Enabled {
            get {
                return SysSettings.GetValue<bool>(_userConnection, SysSettingName, OldUISysSettingDefValue);
            }
            set {
                var sysSetting = new SysSettings(_userConnection) {
                    UseAdminRights = false
                };
                // Looks the setting up by its Code; when no record is found, a non-personal,
                // cacheable Boolean setting named after its code is created before the value is
                // stored.
                bool fetch = sysSetting.FetchFromDB("Code", SysSettingName, true);
                if (!fetch) {
                    sysSetting.SetDefColumnValues();
                    sysSetting.Id = Guid.NewGuid();
                    sysSetting.Code = SysSettingName;
                    sysSetting.SetColumnValue("Name", SysSettingName);
                    sysSetting.ValueTypeName = "Boolean";
                    sysSetting.IsPersonal = false;
                    sysSetting.IsCacheable = true;
                    sysSetting.Save(true, true);
                }
                // The value is stored as the setting's default value, not as a per-user value.
                SysSettings.SetDefValue(_userConnection, SysSettingName, value);
                GlobalAppSettings.NetStandardCompatibilityMode = !value;
            }
        }
    }
}
