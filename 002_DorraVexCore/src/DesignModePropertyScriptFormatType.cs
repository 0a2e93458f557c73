namespace DorraVex.Core
{
	using System;

	#region Enum: Public

	/// <summary>
	/// Тип формата скрипта отображения и генерации внутреннего кода свойства на вкладке API.
	/// </summary>
	public enum DesignModePropertyScriptFormatType {

		/// <summary>
		/// Объявление.
		/// </summary>
		DefType, 

		/// <summary>
		/// Устанавливающий метод.
		/// </summary>
		SetMethod, 

		/// <summary>
		/// Формат задается пользователем.
		/// </summary>
		Custom
	}
	#endregion

}
