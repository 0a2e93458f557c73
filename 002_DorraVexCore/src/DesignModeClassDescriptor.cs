namespace DorraVex.Core
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using DorraVex.Common;

	#region Class: DesignModeClassDescriptor

	/// <summary>
	/// Описание класса для дизайнера: заголовок, префиксы имен новых элементов, свойства и события.
	/// </summary>
	public class DesignModeClassDescriptor
	{

		#region Constructors: Public

		/// <summary>
		/// Создает пустое описание класса.
		/// </summary>
		/// <param name="classType">Класс.</param>
		public DesignModeClassDescriptor(Type classType) {
			ClassType = classType;
			Properties = new DesignModePropertyDescriptorCollection();
			Events = new Collection<DesignModeEventDescriptor>();
			Caption = new LocalizableString();
			Description = new LocalizableString();
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Класс.
		/// </summary>
		public Type ClassType { get; }

		/// <summary>
		/// Имя менеджера ресурсов заголовков.
		/// </summary>
		public string ResourceManager { get; set; }

		/// <summary>
		/// Способ применения класса при конструировании.
		/// </summary>
		public DesignModeUsageType UsageType { get; set; }

		/// <summary>
		/// Префикс имени нового элемента.
		/// </summary>
		public string DefNamePrefix { get; set; }

		/// <summary>
		/// Префикс заголовка нового элемента.
		/// </summary>
		public string DefCaptionPrefix { get; set; }

		/// <summary>
		/// Заголовок класса.
		/// </summary>
		public LocalizableString Caption { get; set; }

		/// <summary>
		/// Описание класса.
		/// </summary>
		public LocalizableString Description { get; set; }

		/// <summary>
		/// Свойства класса.
		/// </summary>
		public DesignModePropertyDescriptorCollection Properties { get; }

		/// <summary>
		/// События класса.
		/// </summary>
		public Collection<DesignModeEventDescriptor> Events { get; }

		#endregion

		#region Methods: Private

		private void FillMetaPropertyNameMap(DesignModeClassResolver resolver,
				Dictionary<string, DesignModePropertyMapItem> metaPropertyNameMap, HashSet<Type> resolvedTypes) {
			if (!resolvedTypes.Add(ClassType)) {
				return;
			}
			foreach (DesignModePropertyDescriptor property in Properties) {
				if (!string.IsNullOrEmpty(property.MetaPropertyName) &&
						!metaPropertyNameMap.ContainsKey(property.MetaPropertyName)) {
					metaPropertyNameMap[property.MetaPropertyName] = new DesignModePropertyMapItem {
						Name = property.Name,
						MetaPropertyName = property.MetaPropertyName
					};
				}
				Type valueType = GetDescribedType(property.PropertyType);
				if (valueType != null) {
					resolver.ResolveClass(valueType, DesignModeItemKind.All, DesignModeUsageType.All)
						.FillMetaPropertyNameMap(resolver, metaPropertyNameMap, resolvedTypes);
				}
			}
		}

		/// <summary>
		/// The class of the value, or of the items of a collection value, when it is described for the
		/// designer itself; otherwise null.
		/// </summary>
		private static Type GetDescribedType(Type type) {
			if (type == null || type == typeof(string)) {
				return null;
			}
			Type itemType = type.GetInterfaces().Concat(new[] { type })
				.Where(item => item.IsGenericType && item.GetGenericTypeDefinition() == typeof(IEnumerable<>))
				.Select(item => item.GetGenericArguments()[0])
				.FirstOrDefault();
			Type describedType = itemType ?? type;
			return describedType.IsDefined(typeof(DesignModePropertyAttribute), true) ? describedType : null;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Заполняет соответствие имен свойств в метаданных читаемым именам для класса и классов
		/// значений его свойств.
		/// </summary>
		/// <param name="resolver">Построитель описаний классов.</param>
		/// <param name="metaPropertyNameMap">Соответствие имен.</param>
		public void GetMetaPropertyNameMap(DesignModeClassResolver resolver,
				Dictionary<string, DesignModePropertyMapItem> metaPropertyNameMap) {
			FillMetaPropertyNameMap(resolver, metaPropertyNameMap, new HashSet<Type>());
		}

		#endregion

	}

	#endregion

}
