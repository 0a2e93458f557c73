namespace DorraVex.Core
{
	using System;

	#region Enum: Public

	/// <summary>
	/// Действия при изменении свойства.
	/// </summary>
	public enum DesignModePropertyChangeHandlerAction {

		/// <summary>
		/// Задать доступность.
		/// </summary>
		SetIsEnabled,

		/// <summary>
		/// Задать видимость.
		/// </summary>
		SetIsVisible,

		/// <summary>
		/// Задать значение.
		/// </summary>
		SetValue,
		
		/// <summary>
		/// Обновить список доступных значений.
		/// </summary>
		RefreshList
	}
	#endregion

}
