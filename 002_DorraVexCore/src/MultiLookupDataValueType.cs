namespace DorraVex.Core
{
	using System;
	using DorraVex.Common;
	using DorraVex.Core;

	/// <summary>
	/// Множественный справочник.
	/// </summary>
	[DesignModeClass(ResourceManager = "DorraVex.Core", UsageType = DesignModeUsageType.None)]
	public class MultiLookupDataValueType : GuidDataValueType
	{
		
		#region Constructors: Public

		/// <summary>
		/// Создает экземпляр класса <see cref="MultiLookupDataValueType"/>.
		/// </summary>
		/// <param name="dataValueTypeManager">Менеджер типов данных.</param>
		public MultiLookupDataValueType(DataValueTypeManager dataValueTypeManager) : base(dataValueTypeManager) {
			// This type is stored like a GUID but has its own identity, kept apart from single
			// lookups.
			UId = new Guid("{79D9399A-EE94-4E0D-ADAB-4998718864E9}");
			Name = "MultiLookup";
			Caption.SetResourceInfo("DorraVex.Core", "MultiLookupDataValueType.Caption");
		}

		#endregion
	
		#region Properties: Public

		/// <summary>
		/// Признак типа данных - "Множественный справочник".
		/// </summary>
		public override bool IsMultiLookup {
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
		/// DBNull gives null. A string is returned as a Guid only when it parses as one. Any other
		/// value, including a string that does not parse, is returned unchanged.
		/// </summary>
		public override object GetValueForLoad(UserConnection userConnection, object value) {
			if (DBNull.Value.Equals(value)) {
				return null;
			}
			String stringValue = value as String;
			Guid guidValue;
			if (stringValue != null && Guid.TryParse(stringValue, out guidValue)) {
				return guidValue;
			}
			return value;
		}

		#endregion

	}
}
