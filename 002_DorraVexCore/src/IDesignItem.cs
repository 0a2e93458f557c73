namespace DorraVex.Core
{
	using DorraVex.Common;

	/// <summary>
	/// Предоставляет доступ к информации, необходимой для отображения объекта в дизайнере.
	/// </summary>
	public interface IDesignItem
	{

		/// <summary>
		/// Текстовый идентификатор.
		/// </summary>
		string ID { get; set; }

		/// <summary>
		/// Уникальный идентификатор.
		/// </summary>
		System.Guid UId { get; set; }

		/// <summary>
		/// Системное имя.
		/// </summary>
		string Name { get; set; }

		/// <summary>
		/// Локализованное имя.
		/// </summary>
		LocalizableString Caption { get; set; }

		/// <summary>
		/// Элемент дизайна в цепочке конфигурационных элементов является наследником.
		/// </summary>
		bool IsInherited { get; }

		/// <summary>
		/// Элемент дизайна в цепочке конфигурационных элементов является переопределением.
		/// </summary>
		bool IsOverride { get; }

		/// <summary>
		/// Идентификатор изначального пакета для данного объекта.
		/// </summary>
		System.Guid CreatedInSchemaUId { get; set; }

		/// <summary>
		/// Идентификатор пакета, в котором данный объект переопределяется.
		/// </summary>
		System.Guid ModifiedInSchemaUId { get; set; }

		/// <summary>
		/// Схема родителя этого элемента дизайна.
		/// </summary>
		IMetaSchema ParentSchema { get; set; }

		/// <summary>
		/// Режим дизайна. True - сконфигурированные значения не будут заменены значениями по умолчанию для текущего режима работы приложения.
		/// </summary>
		bool IsDesignMode { get; set; }
		
	}
}
