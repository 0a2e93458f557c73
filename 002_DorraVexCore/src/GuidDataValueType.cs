namespace DorraVex.Core
{
	using System;
	using System.Text;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.DB;

	/// <summary>
	/// Тип данных "Уникальный идентификатор".
	/// </summary>
	[DesignModeClass(ResourceManager = "DorraVex.Core", UsageType = DesignModeUsageType.Advanced)]
	[IsBaseDBType]
	public class GuidDataValueType : DBDataValueType
	{
		#region Constructors: Public

		/// <summary>
		/// Создает экземпляр класса <see cref="GuidDataValueType"/>.
		/// </summary>
		/// <param name="dataValueTypeManager">Менеджер типов данных.</param>
		public GuidDataValueType(DataValueTypeManager dataValueTypeManager) : base(dataValueTypeManager) {
			// This fixed UId identifies the type. Subclasses such as lookups replace it in their
			// own constructors.
			UId = new Guid("{23018567-A13C-4320-8687-FD6F9E3699BD}");
			Name = GuidTypeName;
			Caption.SetResourceInfo("DorraVex.Core", "GuidDataValueType.Caption");
			ValueType = typeof(Guid);
		}
		#endregion

		#region Properties: Public

		/// <summary>
		/// Возвращает тип элемента управления пользовательского интерфейса.
		/// </summary>
		public override string ClientDataValueType {
			get {
				return "DorraVex.DataValueType.GUID";
			}
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Создает объект редактора типа данных.
		/// </summary>
		/// <returns>Тип данных колонки.</returns>
		protected override DataValueTypeEditor CreateDataValueTypeEditor() {
			// Identifiers are edited as plain text.
			return new DataValueTypeEditor("TextEdit", "textedit");
		}

		protected override void InitializeDBData(DBEngine dbEngine) {
			dbEngine.InitializeDataValueDbData(this);
		}

		#endregion

		#region Methods: Public

		public override void BuildSqlText(StringBuilder sb, DBEngine dbEngine) {
			dbEngine.BuildGuidDataValueTypeSqlText(sb, this);
		}

		/// <summary>
		/// Возвращает значение для загрузки.
		/// </summary>
		/// <param name="userConnection">Подключение к базе данных.</param>
		/// <param name="value">Значение, полученное из БД.</param>
		/// <returns>Типизированное значение.</returns>
		public override object GetValueForLoad(UserConnection userConnection, object value) {
			// DBNull becomes null rather than Guid.Empty, so a missing reference stays different
			// from the zero GUID.
			if (DBNull.Value.Equals(value)) {
				return null;
			}
			// The conversion goes through the connection's converter because providers store
			// identifiers in different forms.
			return userConnection.DBTypeConverter.DBValueToGuid(value);
		}
		#endregion

	}

}
