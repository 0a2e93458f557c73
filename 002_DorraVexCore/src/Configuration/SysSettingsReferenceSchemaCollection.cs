namespace DorraVex.Core.Configuration
{
	using System;
	using System.Collections.ObjectModel;
	using DorraVex.Common;
	using DorraVex.Core.DB;

	#region Class: SysSettingsReferenceSchemaCollection

	/// <summary>
	/// Entity schemas that a system setting refers to, read from the SysSettingsReferenceSchema table.
	/// </summary>
	public class SysSettingsReferenceSchemaCollection : Collection<SysSettingsReferenceSchema>
	{

		#region Fields: Private

		private SysSettings _parentSysSettings;

		#endregion

		#region Constructors: Public

		public SysSettingsReferenceSchemaCollection(UserConnection userConnection) {
			UserConnection = userConnection;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// User connection.
		/// </summary>
		public UserConnection UserConnection {
			get;
			private set;
		}

		/// <summary>
		/// System setting whose reference schemas the collection holds. Setting it reloads the collection.
		/// </summary>
		public SysSettings ParentSysSettings {
			get {
				return _parentSysSettings;
			}
			set {
				_parentSysSettings = value;
				Load();
			}
		}

		#endregion

		#region Methods: Private

		private void Load() {
			Clear();
			if (_parentSysSettings == null) {
				return;
			}
			var select = new Select(UserConnection)
				.Column("ReferenceSchemaUId")
				.From("SysSettingsReferenceSchema")
				.Where("SysSettingsId").IsEqual(Column.Parameter(_parentSysSettings.Id)) as Select;
			select.ExecuteReader(dataReader => {
				Guid referenceSchemaUId = dataReader.GetColumnValue<Guid>("ReferenceSchemaUId");
				Add(new SysSettingsReferenceSchema(UserConnection, referenceSchemaUId));
			});
		}

		#endregion

	}

	#endregion

}
