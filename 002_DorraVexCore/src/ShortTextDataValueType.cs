namespace DorraVex.Core
{
	using System;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.Entities;

	#region Class: ShortTextDataValueType

	/// <summary>
	/// Тип данных "Короткий текст".
	/// </summary>
	[DesignModeClass(ResourceManager = "DorraVex.Core", UsageType = DesignModeUsageType.General)]
	public class ShortTextDataValueType : TextDataValueType
	{

		#region Constants: Public

		/// <summary>
		/// This is the length limit for short text, used as the column Size.
		/// </summary>
		public const int TextSize = 50;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Создает экземпляр класса <see cref="ShortTextDataValueType"/>.
		/// </summary>
		/// <param name="dataValueTypeManager">Менеджер типов данных.</param>
		public ShortTextDataValueType(DataValueTypeManager dataValueTypeManager) : base(dataValueTypeManager) {
			UId = new Guid("{325A73B8-0F47-44A0-8412-7606F78003AC}");
			Name = "ShortText";
			// Setting Size here overrides the size inherited from the base text type.
			Size = TextSize;
			Caption.SetResourceInfo("DorraVex.Core", "ShortTextDataValueType.Caption");
		}

		#endregion

	#region Properties: Public

		/// <summary>
		/// Возвращает тип элемента управления пользовательского интерфейса.
		/// </summary>
		public override string ClientDataValueType {
			get {
				return "DorraVex.DataValueType.TEXT";
			}
		}

		#endregion

	}

	#endregion

}
