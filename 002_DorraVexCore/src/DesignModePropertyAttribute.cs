namespace DorraVex.Core
{
	using System;
	using DorraVex.Core.Packages;

	#region Class: DesignModePropertyAttribute

	/// <summary>
	/// Описывает свойство класса для дизайнера и имя, под которым свойство хранится в метаданных.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Property,
		AllowMultiple = true, Inherited = true)]
	public sealed class DesignModePropertyAttribute : Attribute
	{

		#region Properties: Public

		/// <summary>
		/// Имя свойства.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Имя свойства в метаданных.
		/// </summary>
		public string MetaPropertyName { get; set; }

		/// <summary>
		/// Имя группы.
		/// </summary>
		public string Group { get; set; }

		/// <summary>
		/// Позиция в группе.
		/// </summary>
		public int Position { get; set; }

		/// <summary>
		/// Способ применения свойства при конструировании.
		/// </summary>
		public DesignModeUsageType UsageType { get; set; } = DesignModeUsageType.General;

		/// <summary>
		/// Значение по умолчанию.
		/// </summary>
		public object DefValue { get; set; }

		/// <summary>
		/// Признак возможности изменять унаследованное значение.
		/// </summary>
		public bool AllowEditInherited { get; set; } = true;

		/// <summary>
		/// Признак свойства только для чтения.
		/// </summary>
		public bool IsReadOnly { get; set; }

		/// <summary>
		/// Признак обязательного свойства.
		/// </summary>
		public bool IsRequired { get; set; }

		/// <summary>
		/// Признак допустимости пустого значения.
		/// </summary>
		public bool AllowEmpty { get; set; } = true;

		/// <summary>
		/// Имя поставщика допустимых значений.
		/// </summary>
		public string ValuesProvider { get; set; }

		/// <summary>
		/// Описание редактора значения.
		/// </summary>
		public string Editor { get; set; }

		/// <summary>
		/// Режим редактирования в чужом пакете.
		/// </summary>
		public ForeignPackageEditMode ForeignPackageEditMode { get; set; }

		/// <summary>
		/// Способ записи значения в клиентский скрипт.
		/// </summary>
		public DesignModePropertyScriptFormatType FormatType { get; set; }

		/// <summary>
		/// Формат записи значения в клиентский скрипт.
		/// </summary>
		public string ClientScriptFormat { get; set; }

		/// <summary>
		/// Имя менеджера ресурсов заголовка.
		/// </summary>
		public string ResourceManager { get; set; }

		/// <summary>
		/// Имя элемента ресурса заголовка.
		/// </summary>
		public string CaptionResourceItem { get; set; }

		/// <summary>
		/// The name of the resource item of the description.
		/// </summary>
		public string DescriptionResourceItem { get; set; }

		/// <summary>
		/// Whether the resources are read from the solution's storage.
		/// </summary>
		public bool UseSolutionStorage { get; set; }

		/// <summary>
		/// Признак замены ресурсов родительского класса своими.
		/// </summary>
		public bool OverrideResources { get; set; }

		/// <summary>
		/// Тип поставщика типов элементов коллекции из элементов разных типов.
		/// </summary>
		public Type MixedCollectionItemTypesProvider { get; set; }

		#endregion

	}

	#endregion

}
