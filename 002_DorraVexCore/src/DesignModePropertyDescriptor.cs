namespace DorraVex.Core
{
	using System;
	using System.Reflection;
	using DorraVex.Common;

	#region Class: DesignModePropertyDescriptor

	/// <summary>
	/// Описание свойства класса для дизайнера, собранное из <see cref="DesignModePropertyAttribute"/>.
	/// </summary>
	public class DesignModePropertyDescriptor
	{

		#region Properties: Public

		/// <summary>
		/// Атрибут, из которого собрано описание.
		/// </summary>
		public DesignModePropertyAttribute Attribute { get; set; }

		/// <summary>
		/// Свойство класса; null, если у класса нет такого свойства.
		/// </summary>
		public PropertyInfo PropertyInfo { get; set; }

		/// <summary>
		/// Имя свойства.
		/// </summary>
		public string Name => Attribute.Name;

		/// <summary>
		/// Имя свойства в метаданных.
		/// </summary>
		public string MetaPropertyName => Attribute.MetaPropertyName;

		/// <summary>
		/// Позиция в группе.
		/// </summary>
		public int Position => Attribute.Position;

		/// <summary>
		/// Тип значения свойства.
		/// </summary>
		public Type PropertyType => PropertyInfo?.PropertyType;

		/// <summary>
		/// Заголовок свойства.
		/// </summary>
		public LocalizableString Caption { get; set; }

		#endregion

		#region Methods: Public

		/// <summary>
		/// Устанавливает значение свойства объекта.
		/// </summary>
		public void SetValue(object item, object value) {
			if (PropertyInfo == null || !PropertyInfo.CanWrite) {
				throw new InvalidOperationException(string.Format("Property {0} of {1} cannot be set.", Name,
					item?.GetType().FullName));
			}
			PropertyInfo.SetValue(item, value);
		}

		#endregion

	}

	#endregion

}
