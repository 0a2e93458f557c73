namespace DorraVex.Core
{
	using System;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.Entities;

	/// <summary>
	/// Тип данных "Цвет".
	/// </summary>
	[DesignModeClass(ResourceManager = "DorraVex.Core", UsageType = DesignModeUsageType.Advanced)]
	public class ColorDataValueType : TextDataValueType
	{
	#region Constructors: Public

		/// <summary>
		/// Создает экземпляр класса <see cref="ColorDataValueType"/>.
		/// </summary>
		/// <param name="dataValueTypeManager">Менеджер типов данных.</param>
		public ColorDataValueType(DataValueTypeManager dataValueTypeManager) : base(dataValueTypeManager) {
			// Color values are stored as text but handled as System.Drawing.Color.
			UId = new Guid("{DAFB71F9-EE9F-4e0b-A4D7-37AA15987155}");
			Name = "Color";
			Caption.SetResourceInfo("DorraVex.Core", "ColorDataValueType.Caption");
			ValueType = typeof(System.Drawing.Color);
		}

	#endregion

	#region Properties: Public

		/// <summary>
		/// Возвращает тип элемента управления пользовательского интерфейса.
		/// </summary>
		public override string ClientDataValueType {
			get {
				return "DorraVex.DataValueType.COLOR";
			}
		}

		/// <summary>
		/// Признак локализуемости данных, хранимых с данным типом данных.
		/// </summary>
		public override bool IsLocalizableText {
			// Colors are not localized, so each value is stored once rather than once per
			// language.
			get {
				return false;
			}
		}

	#endregion
		
	#region Methods: Protected

		/// <summary>
		/// Метод, созающий объект редактора типа данных.
		/// </summary>
		/// <returns>Экземпляр класса<see cref="DataValueTypeEditor"/>.</returns>
		protected override DataValueTypeEditor CreateDataValueTypeEditor() {
			return new DataValueTypeEditor("ColorEdit", "coloredit");
		}

		#endregion
		
	}

}
