namespace DorraVex.Core
{
	using System;
	using DorraVex.Common;
	using DorraVex.Core;

	/// <summary>
	/// Тип данных "Справочник".
	/// </summary>
	[DesignModeClass(ResourceManager = "DorraVex.Core", UsageType = DesignModeUsageType.General)]
	public class LookupDataValueType : GuidDataValueType {

	#region Constructors: Public

		/// <summary>
		/// Создает экземпляр класса <see cref="LookupDataValueType"/>.
		/// </summary>
		/// <param name="dataValueTypeManager">Менеджер типов данных.</param>
		public LookupDataValueType(DataValueTypeManager dataValueTypeManager) : base(dataValueTypeManager) {
			// Lookup keeps the GUID storage of its base and replaces only the identity, name and
			// caption.
			UId = new Guid("{B295071F-7EA9-4e62-8D1A-919BF3732FF2}");
			Name = LookupTypeName;
			Caption.SetResourceInfo("DorraVex.Core", "LookupDataValueType.Caption");
		}

	#endregion
	
	#region Properties: Public

		/// <summary>
		/// Возвращает тип элемента управления пользовательского интерфейса.
		/// </summary>
		public override string ClientDataValueType {
			get {
				return "DorraVex.DataValueType.LOOKUP";
			}
		}

		/// <summary>
		/// Признак типа данных - "Справочник".
		/// </summary>
		public override bool IsLookup {
			get {
				return true;
			}
		}

		public override bool UseClientEncoding {
			get {
				return true;
			}
		}

	#endregion

	#region Methods: Protected

		/// <summary>
		/// Метод, созающий объект редактора типа данных.
		/// </summary>
		/// <returns>Экземпляр класса<see cref="DataValueTypeEditor"/>.</returns>
		protected override DataValueTypeEditor CreateDataValueTypeEditor() {
			return new DataValueTypeEditor("LookupEdit", "lookupedit");
		}

	#endregion
		
	#region Methods: Public

		/// <summary>
		/// Возврящает отображаемое значение для загрузки.
		/// </summary>
		/// <param name="userConnection">Подключение к базе данных.</param>
		/// <param name="value">Значение, полученное из БД.</param>
		public override object GetDisplayValueForLoad(UserConnection userConnection, object value) {
			// For display, DBNull becomes an empty string and any other value is returned
			// unchanged.
			if (!DBNull.Value.Equals(value)) {
				return value;
			}
			return string.Empty;
		}
	#endregion

	}
}
