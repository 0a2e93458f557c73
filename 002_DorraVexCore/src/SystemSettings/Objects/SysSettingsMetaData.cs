/*
 * Holds the metadata of one system setting: id, name, code, description, value type name, the
 * personal, cacheable and self-service flags, and the reference schema. The object can be filled
 * from a data reader row, an entity, a cached copy or serialized data. Fetch looks the code up in
 * the settings data provider created for the instance's UserConnection and copies the found
 * entry's fields in. PutToCache and RemoveFromCache only ask that provider to reload a code. Clone
 * and the ISerializable members copy the same nine fields; Clone also carries UserConnection, but
 * serialization does not include it.
 */
namespace DorraVex.Core.SystemSettings.Objects
{
	using DorraVex.Common;
	using System;
	using System.Data;
	using System.Runtime.Serialization;
	using System.Security.Permissions;

	#region Class: SysSettingsMetaData

	[Serializable]
	internal class SysSettingsMetaData : ISysSettings, ICloneable, ISerializable
	{
		/// <summary>
		/// Used by Clone: takes the source's connection, then copies the nine public fields through
		/// CopyFrom.
		/// </summary>
		private SysSettingsMetaData(SysSettingsMetaData sysSettingsMetaData)
		{
			UserConnection = sysSettingsMetaData.UserConnection;
			CopyFrom(sysSettingsMetaData);
		}

		/// <summary>
		/// Reads back the nine values that GetObjectData wrote, under the same names.
		/// UserConnection is not restored.
		/// </summary>
		protected SysSettingsMetaData(SerializationInfo info, StreamingContext context)
		{
			Id = (Guid)info.GetValue("Id", typeof(Guid));
			Name = (string)info.GetValue("Name", typeof(string));
			Code = (string)info.GetValue("Code", typeof(string));
			Description = (string)info.GetValue("Description", typeof(string));
			ValueTypeName = (string)info.GetValue("ValueTypeName", typeof(string));
			IsPersonal = (bool)info.GetValue("IsPersonal", typeof(bool));
			IsCacheable = (bool)info.GetValue("IsCacheable", typeof(bool));
			IsSSPAvailable = (bool)info.GetValue("IsSSPAvailable", typeof(bool));
			ReferenceSchemaUId = (Guid)info.GetValue("ReferenceSchemaUId", typeof(Guid));
		}

		#region Constructors: Internal

		internal SysSettingsMetaData(UserConnection userConnection, IDataReader dataReader) {
			Id = dataReader.GetColumnValue<Guid>("Id");
			Name = dataReader.GetColumnValue<string>("Name");
			Code = dataReader.GetColumnValue<string>("Code");
			Description = dataReader.GetColumnValue<string>("Description");
			ValueTypeName = dataReader.GetColumnValue<string>("ValueTypeName");
			IsPersonal = dataReader.GetColumnValue<bool>("IsPersonal");
			IsCacheable = dataReader.GetColumnValue<bool>("IsCacheable");
			IsSSPAvailable = dataReader.GetColumnValue<bool>("IsSSPAvailable");
			ReferenceSchemaUId = dataReader.GetColumnValue<Guid>("ReferenceSchemaUId");
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Leaves all fields at their defaults until Fetch fills them.
		/// </summary>
		public SysSettingsMetaData(UserConnection userConnection) {
			UserConnection = userConnection;
		}

		/// <summary>
		/// Each column falls back through GetEntityColumnValue, so an entity with only some columns
		/// loaded still yields a full set of values.
		/// </summary>
		public SysSettingsMetaData(DorraVex.Core.Configuration.SysSettings sysSettings)
		{
			UserConnection = sysSettings.UserConnection;
			Id = GetEntityColumnValue<Guid>(sysSettings, "Id");
			Name = GetEntityColumnValue<string>(sysSettings, "Name");
			Code = GetEntityColumnValue<string>(sysSettings, "Code");
			Description = GetEntityColumnValue<string>(sysSettings, "Description");
			ValueTypeName = GetEntityColumnValue<string>(sysSettings, "ValueTypeName");
			IsPersonal = GetEntityColumnValue<bool>(sysSettings, "IsPersonal");
			IsCacheable = GetEntityColumnValue<bool>(sysSettings, "IsCacheable");
			IsSSPAvailable = GetEntityColumnValue<bool>(sysSettings, "IsSSPAvailable");
			ReferenceSchemaUId = GetEntityColumnValue<Guid>(sysSettings, "ReferenceSchemaUId");
		}

		#endregion

		#region Properties: Protected

		protected UserConnection UserConnection { get; set; }

		#endregion

		#region Properties: Public

		public Guid Id { get; private set; }

		public string Name { get; private set; }

		public string ValueTypeName { get; private set; }

		public bool IsPersonal { get; private set; }

		public bool IsCacheable { get; private set; }

		public Guid ReferenceSchemaUId { get; private set; }

		public bool IsSSPAvailable { get; private set; }

		public string Code { get; private set; }

		public string Description { get; private set; }

		#endregion

		#region Methods : Private

		private static DataProvider.ISysSettingsDataProvider GetDataProvider(UserConnection userConnection) {
			return DataProvider.SysSettingsDataProviderFactory.Instance.Create(userConnection);
		}

		/// <summary>
		/// Prefers the loaded entity value, then the schema column's default converted to T, then
		/// default(T). Example: an IsCacheable column that is not loaded and has no default gives
		/// false; a Guid column in the same state gives Guid.Empty.
		/// </summary>
		private T GetEntityColumnValue<T>(Entities.Entity sysSettings, string columnName) {
			if (sysSettings.GetIsColumnValueLoaded(columnName)) {
				return sysSettings.GetTypedColumnValue<T>(columnName);
			}
			var column = sysSettings.Schema.Columns.GetByName(columnName);
			if (!column.HasDefValue) {
				return default(T);
			}
			return DataTypeUtilities.ValueAsType<T>(column.DefValue.Value);
		}

		private void CopyFrom(ISysSettings source) {
			Id = source.Id;
			Name = source.Name;
			Code = source.Code;
			Description = source.Description;
			ValueTypeName = source.ValueTypeName;
			IsPersonal = source.IsPersonal;
			IsCacheable = source.IsCacheable;
			IsSSPAvailable = source.IsSSPAvailable;
			ReferenceSchemaUId = source.ReferenceSchemaUId;
		}

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Reloads the code's cache entry through the provider and returns true whatever TryReload
		/// reports.
		/// </summary>
		internal static bool PutToCache(UserConnection userConnection, DorraVex.Core.Configuration.SysSettings sysSettings) {
			GetDataProvider(userConnection).SysSettings.TryReload(sysSettings.Code);
			return true;
		}

		/// <summary>
		/// Performs the same reload as PutToCache; this call does not distinguish removing from
		/// adding.
		/// </summary>
		internal static bool RemoveFromCache(UserConnection userConnection, string code) {
			GetDataProvider(userConnection).SysSettings.TryReload(code);
			return true;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns null, not an empty object, when the provider has no setting with this code.
		/// </summary>
		public static ISysSettings Fetch(UserConnection userConnection, string code) {
			var sysSettingsMetaData = new SysSettingsMetaData(userConnection);
			if (!sysSettingsMetaData.Fetch(code)) {
				return null;
			}
			return sysSettingsMetaData;
		}

		/// <summary>
		/// Requires UserConnection to be set, because the provider is created for it. If the code
		/// is not found, the fields keep their earlier values.
		/// </summary>
		public bool Fetch(string code) {
			ISysSettings sysSettings;
			if (GetDataProvider(UserConnection).SysSettings.TryGet(code, out sysSettings)) {
				CopyFrom(sysSettings);
				return true;
			}
			return false;
		}

		[SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Id", Id);
			info.AddValue("Name", Name);
			info.AddValue("Code", Code);
			info.AddValue("Description", Description);
			info.AddValue("ValueTypeName", ValueTypeName);
			info.AddValue("IsPersonal", IsPersonal);
			info.AddValue("IsCacheable", IsCacheable);
			info.AddValue("IsSSPAvailable", IsSSPAvailable);
			info.AddValue("ReferenceSchemaUId", ReferenceSchemaUId);
		}

		public object Clone() {
			return new SysSettingsMetaData(this);
		}

		#endregion
	}
	#endregion
}
