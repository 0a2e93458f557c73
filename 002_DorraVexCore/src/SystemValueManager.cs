/*
 * Registers the built-in system values and resolves them on demand. InitializeAllItemCollection
 * adds one item per value with a UId, name and type name. InitializeInstance later creates that
 * type by reflection, passing this manager to its constructor, and links instance and item.
 * GetValue finds an instance by name or UId and asks it for its value for a given user connection.
 * GetFilteredSystemValueList keeps the values whose database type has the same base type as a
 * requested one.
 */
namespace DorraVex.Core
{
	using System;
	using DorraVex.Common;
	using System.Collections.Generic;

	#region Class: SystemValueManager

	/// <summary>
	/// Represents manager of system values.
	/// </summary>
	public class SystemValueManager : Manager<SystemValueManagerItem, SystemValue>
	{
		#region Properties: Public

		/// <summary>
		/// Set in Initialize from the application-level manager provider, not from the provider
		/// passed in.
		/// </summary>
		private DataValueTypeManager _dataValueTypeManager;
		[SchemaManagerProvider("DataValueTypeManager")]
		public DataValueTypeManager DataValueTypeManager {
			get {
				return _dataValueTypeManager;
			}
			internal set {
				_dataValueTypeManager = value;
			}
		}

		#endregion

		#region Methods: Protected

		protected override IManagerItemCollection<IManagerItem> CreateItemCollection() {
			return new SystemValueManagerItemCollection();
		}

		/// <summary>
		/// The base collection is initialized first, then eight items are added. Each UId equals
		/// its RealUId, and the UIds of the time and user entries match those that the
		/// corresponding SystemValue constructors assign.
		/// </summary>
		protected override void InitializeAllItemCollection(IManagerItemCollection<IManagerItem> items) {
			base.InitializeAllItemCollection(items);
			Add(new SystemValueManagerItem() {
				UId = new System.Guid("{03FAC162-6A98-4F29-8D28-DC2F23AB48DA}"), RealUId = new System.Guid("{03FAC162-6A98-4F29-8D28-DC2F23AB48DA}"), Name = "AutoGuid",
				TypeName = "DorraVex.Core.AutoGuidSystemValue", Caption = new LocalizableString("DorraVex.Core", "AutoGuidSystemValue.Caption")
			});
			Add(new SystemValueManagerItem() {
				UId = new System.Guid("{4E8109A3-DFD7-45ED-BADD-6E8663EA7994}"), RealUId = new System.Guid("{4E8109A3-DFD7-45ED-BADD-6E8663EA7994}"), Name = "SequentialGuid",
				TypeName = "DorraVex.Core.SequentialGuidSystemValue", Caption = new LocalizableString("DorraVex.Core", "SequentialGuidSystemValue.Caption")
			});
			Add(new SystemValueManagerItem() {
				UId = new Guid("{D7C295D3-3146-4EE1-AC49-3A7BD0EDC45D}"), RealUId = new Guid("{D7C295D3-3146-4EE1-AC49-3A7BD0EDC45D}"), Name = "CurrentDateTime",
				TypeName = "DorraVex.Core.CurrentDateTimeSystemValue", Caption = new LocalizableString("DorraVex.Core", "CurrentDateTimeSystemValue.Caption")
			});
			Add(new SystemValueManagerItem() {
				UId = new Guid("{91BD3856-9686-4EB2-9E7C-99F1E6CA0F02}"), RealUId = new Guid("{91BD3856-9686-4EB2-9E7C-99F1E6CA0F02}"), Name = "CurrentDate",
				TypeName = "DorraVex.Core.CurrentDateSystemValue", Caption = new LocalizableString("DorraVex.Core", "CurrentDateSystemValue.Caption")
			});
			Add(new SystemValueManagerItem() {
				UId = new Guid("{0EC58691-F653-4C6B-927E-7CD26F7F5511}"), RealUId = new Guid("{0EC58691-F653-4C6B-927E-7CD26F7F5511}"), Name = "CurrentTime",
				TypeName = "DorraVex.Core.CurrentTimeSystemValue", Caption = new LocalizableString("DorraVex.Core", "CurrentTimeSystemValue.Caption")
			});
			Add(new SystemValueManagerItem() {
				UId = new Guid("{B70AFA32-18C9-4E69-949E-89DDAC35CA98}"), RealUId = new Guid("{B70AFA32-18C9-4E69-949E-89DDAC35CA98}"), Name = "CurrentUser",
				TypeName = "DorraVex.Core.CurrentUserSystemValue", Caption = new LocalizableString("DorraVex.Core", "CurrentUserSystemValue.Caption")
			});
			Add(new SystemValueManagerItem() {
				UId = new Guid("{4F367CA9-549B-4A1A-B64E-A40123F52AC0}"), RealUId = new Guid("{4F367CA9-549B-4A1A-B64E-A40123F52AC0}"), Name = "CurrentUserContact",
				TypeName = "DorraVex.Core.CurrentUserContactSystemValue", Caption = new LocalizableString("DorraVex.Core", "CurrentUserContactSystemValue.Caption")
			});
			Add(new SystemValueManagerItem() {
				UId = new Guid("{C9A1FA4A-0392-4DC0-887C-B6E3D67470B8}"), RealUId = new Guid("{C9A1FA4A-0392-4DC0-887C-B6E3D67470B8}"), Name = "CurrentUserAccount",
				TypeName = "DorraVex.Core.CurrentUserAccountSystemValue", Caption = new LocalizableString("DorraVex.Core", "CurrentUserAccountSystemValue.Caption")
			});
		}


		/// <summary>
		/// Initializes system value instance.
		/// </summary>
		/// <param name="item">Manager item</param>
		/// <returns>Instance of system value.</returns>
		protected override SystemValue InitializeInstance(SystemValueManagerItem item) {
			// Type.GetType gets an unqualified name such as
			// "DorraVex.Core.CurrentTimeSystemValue", which is searched in the calling assembly
			// and the core library. The type needs a constructor taking a SystemValueManager, as
			// the shown value classes have. The item keeps the instance and the instance points
			// back to the item.
			SystemValue systemValue = (SystemValue)Activator.CreateInstance(Type.GetType(item.TypeName), this);
			item.Instance = systemValue;
			item.Instance.ManagerItem = item;
			return systemValue;
		}

		/// <summary>
		/// Same as InitializeInstance except the back-link is set only when an instance exists; the
		/// item receives the result either way.
		/// </summary>
		protected override SystemValue InitializeSafeInstance(SystemValueManagerItem item) {
			SystemValue systemValue = (SystemValue)Activator.CreateInstance(Type.GetType(item.TypeName), this);
			item.Instance = systemValue;
			if (systemValue != null) {
				item.Instance.ManagerItem = item;
			}
			return systemValue;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Base initialization runs first. The data value type manager is then taken from the app
		/// connection's manager provider, and is null if that manager is not a
		/// DataValueTypeManager.
		/// </summary>
		public override void Initialize(ManagerProvider provider, ManagerProviderConfigurationElement configuration) {
			base.Initialize(provider, configuration);
			ManagerProvider managerProvider = provider.AppConnection.AppManagerProvider;
			_dataValueTypeManager = managerProvider.GetManager("DataValueTypeManager") as DataValueTypeManager;
		}

		/// <summary>
		/// Returns system value.
		/// </summary>
		/// <param name="userConnection">User connection.</param>
		/// <param name="valueName">Value name.</param>
		/// <returns>Instance of system value value.</returns>
		public object GetValue(UserConnection userConnection, string valueName) {
			// The value is computed per call for the given connection, so user-dependent values
			// such as CurrentUser reflect that connection's user.
			if (userConnection == null) {
				throw new ArgumentEmptyException("userConnection");
			}
			if (String.IsNullOrEmpty(valueName)) {
				throw new ArgumentNullOrEmptyException("valueName");
			}
			SystemValue systemValue = GetInstanceByName(valueName);
			return systemValue.GetValue(userConnection);
		}

		/// <summary>
		/// Returns system value.
		/// </summary>
		/// <param name="userConnection">User connection.</param>
		/// <param name="valueUId">Value unique identifier.</param>
		/// <returns>Instance of system value value.</returns>
		public object GetValue(UserConnection userConnection, Guid valueUId) {
			if (userConnection == null) {
				throw new ArgumentEmptyException("userConnection");
			}
			// Guid.Empty is rejected just as an empty name is in the other overload.
			if (valueUId.IsEmpty()) {
				throw new ArgumentNullOrEmptyException("valueUId");
			}
			SystemValue systemValue = GetInstanceByUId(valueUId);
			return systemValue.GetValue(userConnection);
		}

		public ICollection<SystemValue> GetFilteredSystemValueList(DataValueType dataValueType)
		{
			var filteredSystemValues = new System.Collections.ObjectModel.Collection<SystemValue>();
			// A type that is not a database type gives an empty collection, not null.
			var dbDataValueType = dataValueType as DBDataValueType;
			if (dbDataValueType == null)
			{
				return filteredSystemValues;
			}
			// Both sides are reduced to their base database type before comparing, so distinct
			// types sharing a base type count as equal.
			dbDataValueType = dbDataValueType.GetBaseDBType();
			foreach(SystemValueManagerItem systemValueManagerItem in GetItems())
			{
				// Every registered item is instantiated to read its ValueType, and values whose
				// type is not a database type are skipped.
				SystemValue systemValue = GetInstanceByUId(systemValueManagerItem.UId);
				var systemDBType = systemValue.ValueType as DBDataValueType;
				if ((systemDBType != null) && dbDataValueType.Equals(systemDBType.GetBaseDBType())) {
					filteredSystemValues.Add(systemValue);
				}
			}
			return filteredSystemValues;
		}
		#endregion
	}

	#endregion

}
