/*
 * Models named system values, such as a new Guid or the current date and time, that can be read as
 * a .NET value or rendered as SQL. The abstract SystemValue holds identity (UId, Name, Caption)
 * and resolves its data type lazily from the type name passed by a subclass constructor. Computing
 * the value is left to GetSystemValue: GetValue checks the connection and delegates to it, and
 * GetSqlText asks the connection's DB engine for the SQL text. Each subclass fixes its UId, Name,
 * type name and caption resource in its constructor.
 */
using System;
using DorraVex.Common;
using DorraVex.Core.DB;

namespace DorraVex.Core
{
	/// <summary>
	/// Системное значение.
	/// </summary>
	public abstract class SystemValue : IManagerItemInstance
	{
		internal const string CurrentTimeSystemValueName = "CurrentTime";
		
		#region Fields: Private

		private readonly string _valueTypeName;
		private readonly SystemValueManager _systemValueManager;
		/// <summary>
		/// Lazily copied from the owning SystemValueManager on first access of
		/// DataValueTypeManager.
		/// </summary>
		private DataValueTypeManager _dataValueTypeManager;
		private string _name;
		private LocalizableString _caption;
		/// <summary>
		/// Cache for ValueType, looked up once by _valueTypeName and then reused.
		/// </summary>
		private DataValueType _valueType;

		#endregion

		#region Constructors: Protected

		/// <summary>
		/// valueTypeName is only stored here; it is resolved to a DataValueType on first read of
		/// ValueType.
		/// </summary>
		protected SystemValue(SystemValueManager systemValueManager, string valueTypeName) {
			_systemValueManager = systemValueManager;
			_valueTypeName = valueTypeName;
			// Caption is seeded through its merging setter, giving subclass constructors an object
			// to call SetResourceInfo on.
			Caption = new LocalizableString();
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Менеджер коллекции.
		/// </summary>
		public IManagerItem ManagerItem { get; set; }

		/// <summary>
		/// Менеджер системных значений.
		/// </summary>
		public IManager Manager => ManagerItem.Manager;

		/// <summary>
		/// Менеджер системных значений.
		/// </summary>
		public SystemValueManager SystemValueManager => _systemValueManager;

		/// <summary>
		/// Менеджер типов данных.
		/// </summary>
		public DataValueTypeManager DataValueTypeManager =>
			_dataValueTypeManager ?? (_dataValueTypeManager = _systemValueManager.DataValueTypeManager);

		/// <summary>
		/// Идентификатор.
		/// </summary>
		public Guid UId { get; set; }

		/// <summary>
		/// Имя.
		/// </summary>
		public string Name {
			get { return _name; }
			set {
				// Names failing IsValidIdentifierOrEmpty are rejected with ArgumentException
				// before _name changes.
				if (!value.IsValidIdentifierOrEmpty()) {
					throw new ArgumentException(string.Format(
						new LocalizableString("DorraVex.Core", "SystemValue.Exception.TypeNameIsNotValidIdentifier"),
						value));
				}
				_name = value;
			}
		}

		/// <summary>
		/// Заголовок.
		/// </summary>
		public LocalizableString Caption {
			get {
				return _caption;
			}
			set {
				// Assignment combines the new caption with the current one through
				// LocalizableString.Merge instead of replacing it.
				_caption = LocalizableString.Merge(_caption, value);
			}
		}

		/// <summary>
		/// Тип данных.
		/// </summary>
		public DataValueType ValueType =>
			_valueType ?? (_valueType = DataValueTypeManager.GetInstanceByName(_valueTypeName));

		#endregion

		/// <exclude/>
		/// <summary>
		/// Возвращает объект с соответствующим значением системного значения.
		/// </summary>
		/// <param name="userConnection">Объект контекста выполнения.</param>
		/// <returns>Объект с соответствующим значением системного значения.</returns>
		protected abstract object GetSystemValue(UserConnection userConnection);

		/// <summary>
		/// Возвращает значение системного значения.
		/// </summary>
		/// <param name="userConnection">Объект контекста выполнения.</param>
		/// <returns>Значение системного значения.</returns>
		public object GetValue(UserConnection userConnection) {
			// The connection is checked here so every GetSystemValue override receives a non-null
			// one.
			if (userConnection == null) {
				throw new ArgumentEmptyException("userConnection");
			}
			return GetSystemValue(userConnection);
		}

		/// <summary>
		/// Возвращает SQL представление системного значения.
		/// </summary>
		/// <param name="userConnection">Объект контекста выполнения.</param>
		public string GetSqlText(UserConnection userConnection) {
			if (userConnection == null) {
				throw new ArgumentEmptyException("userConnection");
			}
			// The SQL text comes from the connection's DB engine, which is given this whole
			// object.
			return userConnection.DBEngine.GetSystemValueSqlText(this);
		}
	}

	/// <summary>
	/// Uid.
	/// </summary>
	public class AutoGuidSystemValue : SystemValue
	{
		public AutoGuidSystemValue(SystemValueManager systemValueManager)
			: base(systemValueManager, "Guid"){
			UId = new Guid("{03FAC162-6A98-4F29-8D28-DC2F23AB48DA}");
			Name = "AutoGuid";
			Caption.SetResourceInfo("DorraVex.Core", "SystemValue.AutoGuid.Caption", true);
		}

		protected override object GetSystemValue(UserConnection userConnection) {
			// Each call yields a new Guid; nothing is cached.
			return Guid.NewGuid();
		}
	}

	public class SequentialGuidSystemValue : SystemValue
	{
		public SequentialGuidSystemValue(SystemValueManager systemValueManager)
			: base(systemValueManager, "Guid"){
			UId = new Guid("{4E8109A3-DFD7-45ED-BADD-6E8663EA7994}");
			Name = "SequentialGuid";
			Caption.SetResourceInfo("DorraVex.Core", "SystemValue.SequentialGuid.Caption", true);
		}

		protected override object GetSystemValue(UserConnection userConnection) {
			return Guid.NewGuid();
		}
	}

	/// <summary>
	/// Текущее время.
	/// </summary>
	public class CurrentDateTimeSystemValue : SystemValue
	{
		public CurrentDateTimeSystemValue(SystemValueManager systemValueManager)
			: base(systemValueManager, "DateTime"){
			UId = new Guid("{D7C295D3-3146-4EE1-AC49-3A7BD0EDC45D}");
			Name = "CurrentDateTime";
			Caption.SetResourceInfo("DorraVex.Core", "SystemValue.CurrentDateTime.Caption", true);
		}

		protected override object GetSystemValue(UserConnection userConnection) {
			// The time is taken from the connection's current user.
			return userConnection.CurrentUser.GetCurrentDateTime();
		}
	}

	/// <summary>
	/// Текущая дата.
	/// </summary>
	public class CurrentDateSystemValue : SystemValue
	{
		public CurrentDateSystemValue(SystemValueManager systemValueManager)
			: base(systemValueManager, "Date"){
			UId = new Guid("{91BD3856-9686-4EB2-9E7C-99F1E6CA0F02}");
			Name = "CurrentDate";
			Caption.SetResourceInfo("DorraVex.Core", "SystemValue.CurrentDate.Caption", true);
		}

		protected override object GetSystemValue(UserConnection userConnection) {
			// Only the date part is kept: a current time of 14:30 yields that day at 00:00.
			return userConnection.CurrentUser.GetCurrentDateTime().Date;
		}
	}
}
