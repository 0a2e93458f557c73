namespace DorraVex.Core
{
	using System;

	/// <summary>
	/// Режим редактирования элементов чужого пакета.
	/// </summary>
	[Flags]
	public enum ForeignPackageEditMode {
		/// <summary>
		/// Нет доступа ни к каким возможностям чужого пакета.
		/// </summary>
		None = 0,

		/// <summary>
		/// Полный доступ на чтение элементов чужого пакета.
		/// </summary>
		Read	 = 1,

		/// <summary>
		/// Доступ на редактирование элементов чужого пакета.
		/// </summary>
		Edit  = 2,

		/// <summary>
		/// Доступ на добавление элементов в чужой пакет.
		/// </summary>
		ItemsAdd	 = 4,

		/// <summary>
		/// Доступ на удаление элементов из чужого пакета.
		/// </summary>
		ItemsDelete = 8,

		/// <summary>
		/// Доступ на изменение порядка элементов чужого пакета.
		/// </summary>
		ItemsMove	 = 16
	}
}
