namespace DorraVex.Core
{
	using System;

	/// <summary>
	/// Предоставляет информацию о способах применения элемента при конструировании изнутри и снаружи.
	/// </summary>
	[Flags]
	public enum DesignModeUsageType {

		/// <summary>
		/// Внутреннее конструирование.
		/// </summary>
		None = 1,

		/// <summary>
		/// Внешнее конструирование.
		/// </summary>
		General = 2,

		/// <summary>
		/// Расширенное конструирование.
		/// </summary>
		Advanced = 4,

		/// <summary>
		/// Не отображается.
		/// </summary>
		NotVisible = 8,

		/// <summary>
		/// Доступно для конструирования.
		/// </summary>
		Available = 6,

		/// <summary>
		/// Конструктор NUI.
		/// </summary>
		NuiDesigner = 14,

		/// <summary>
		/// Все.
		/// </summary>
		All = 15
	}
}
