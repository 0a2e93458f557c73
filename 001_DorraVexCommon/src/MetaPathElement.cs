namespace DorraVex.Common
{

	#region Enum: MetaPathElement

	/// <summary>
	/// Элементы пути метаинформации; их имена - ключи шаблонов путей.
	/// </summary>
	public enum MetaPathElement
	{

		/// <summary>
		/// Схема.
		/// </summary>
		Schema,

		/// <summary>
		/// Схема-владелец.
		/// </summary>
		OwnerSchema,

		/// <summary>
		/// Элемент схемы.
		/// </summary>
		Element,

		/// <summary>
		/// Параметр.
		/// </summary>
		Parameter,

		/// <summary>
		/// Колонка сущности.
		/// </summary>
		EntityColumn,

		/// <summary>
		/// Экземпляр страницы.
		/// </summary>
		PageInstance,

		/// <summary>
		/// Экземпляр.
		/// </summary>
		Instance

	}

	#endregion

}
