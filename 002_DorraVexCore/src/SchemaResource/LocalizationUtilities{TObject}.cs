namespace DorraVex.Core.SchemaResource
{
	using System;
	using System.Reflection;
	using System.Collections.Generic;
	using System.Linq;
	using System.Linq.Expressions;
	using DorraVex.Common;

	/// <summary>
	/// Per-type cache: the static constructor runs once for each closed TObject, so reflection and
	/// expression compilation happen once per type, not per call.
	/// </summary>
	internal static class LocalizationUtilities<TObject>
	{
		/// <summary>
		/// Локализованные значения мета-элемента.
		/// </summary>
		private static readonly List<LocalizablePropertyInfo> _properties = new List<LocalizablePropertyInfo>();

		/// <summary>
		/// Дочерние локализуемые мета-элементы мета-элемента.
		/// </summary>
		private static readonly List<LocalizableMetaItemInfo> _metaItems = new List<LocalizableMetaItemInfo>();

		/// <summary>
		/// Коллекции дочерних локализуемых мета-элементов мета-элемента.
		/// </summary>
		private static readonly List<LocalizableMetaItemInfoCollection> _metaItemCollections = new List<LocalizableMetaItemInfoCollection>();

		/// <summary>
		/// Тип мета-элемента.
		/// </summary>
		private static readonly Type _type = typeof(TObject);

		/// <summary>
		/// Конструктор класса <see cref="T:LocalizationUtilities`1" />.
		/// </summary>
		static LocalizationUtilities()
		{
			// Only properties declared directly on TObject are taken; inherited ones are left to
			// the base type's own LocalizationUtilities instance, so a property is never handled
			// twice.
			var properties = _type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
				.Where(propertyInfo => propertyInfo.DeclaringType == _type);
			foreach (PropertyInfo propertyInfo in properties) {
				// Classification order matters: a property matching more than one check lands only
				// in the first list that accepts it.
				if (LocalizationUtilities.IsLocalizableStringType(propertyInfo.PropertyType)) {
					var propertyName = propertyInfo.Name;
					var getValue = GetPropertyGetter<LocalizableString>(propertyName);
					// Only string properties get a setter, since InitializeLocalizableValues and
					// CopyLocalizableStrings assign new LocalizableString instances; meta-items
					// and collections are only read.
					var setValue = GetPropertySetter(propertyName);
					var localizablePropertyInfo = new LocalizablePropertyInfo(propertyName, getValue, setValue);
					_properties.Add(localizablePropertyInfo);
				} else if (LocalizationUtilities.IsLocalizableMetaItemType(propertyInfo.PropertyType)) {
					var propertyName = propertyInfo.Name;
					var getValue = GetPropertyGetter<ILocalizableMetaItem>(propertyName);
					var localizableMetaItemInfo = new LocalizableMetaItemInfo(propertyName, getValue);
					_metaItems.Add(localizableMetaItemInfo);
				} else if (LocalizationUtilities.IsLocalizableMetaItemCollectionType(propertyInfo.PropertyType)) {
					var propertyName = propertyInfo.Name;
					var getValue = GetPropertyGetter<IEnumerable<ILocalizableMetaItem>>(propertyName);
					var localizableMetaItemCollectionInfo = new LocalizableMetaItemInfoCollection(propertyName, getValue);
					_metaItemCollections.Add(localizableMetaItemCollectionInfo);
				}
			}
		}

		/// <summary>
		/// Возвращает функцию, получающую значение указанного свойства.
		/// </summary>
		/// <typeparam name="TPropertyType">Тип значения свойства.</typeparam>
		/// <param name="propertyName">Имя свойства.</param>
		/// <returns>Функция, получающая значение указанного свойства.</returns>
		private static Func<TObject, TPropertyType> GetPropertyGetter<TPropertyType>(string propertyName)
		{
			// Compiled lambda instead of PropertyInfo.GetValue, so later per-instance reads cost a
			// delegate call rather than reflection.
			var instance = Expression.Parameter(_type, "value");
			var property = Expression.Property(instance, propertyName);
			var lambda = Expression.Lambda<Func<TObject, TPropertyType>>(property, instance);
			return lambda.Compile();
		}

		/// <summary>
		/// Возвращает действие, устанавливающее значение указанного свойства.
		/// </summary>
		/// <param name="propertyName">Имя свойства.</param>
		/// <returns>Действие, устанавливающее значение указанного свойства.</returns>
		private static Action<TObject, LocalizableString> GetPropertySetter(string propertyName)
		{
			var instance = Expression.Parameter(_type);
			// The parameter name is only a label for the expression tree; the property is still
			// looked up by propertyName on the instance.
			var value = Expression.Parameter(typeof(LocalizableString), propertyName);
			var property = Expression.Property(instance, propertyName);
			var assign = Expression.Assign(property, value);
			var lambda = Expression.Lambda<Action<TObject, LocalizableString>>(assign, instance, value);
			return lambda.Compile();
		}

		/// <summary>
		/// Возвращает коллекцию локализуемых значений из указанного источника.
		/// </summary>
		/// <param name="source">Источник значений.</param>
		/// <param name="values">Коллекция локализуемых значений.</param>
		/// <param name="shouldIncludeInherited">Возвращаются локализуемые значения родительского объекта <paramref name="source" />.</param>
		private static void GetLocalizableValues(IEnumerable<ILocalizableMetaItem> source, ICollection<LocalizableValue> values, bool shouldIncludeInherited)
		{
			// A null collection counts as empty, so an unset collection property adds nothing.
			if (source == null) {
				return;
			}
			foreach (var item in source) {
				// Unlike the load and initialize variants, items are not null-checked here; a null
				// element in the collection throws.
				item.GetLocalizableValues(values, shouldIncludeInherited);
			}
		}

		/// <summary>
		/// Загружает локализованные значения из указанного источника.
		/// </summary>
		/// <param name="source">Источник локализованных значений.</param>
		private static void LoadLocalizableValues(IEnumerable<ILocalizableMetaItem> source)
		{
			if (source == null) {
				return;
			}
			foreach (var item in source) {
				// Null elements are skipped so one missing child does not stop loading the rest.
				item?.LoadLocalizableValues();
			}
		}

		/// <summary>
		/// Инициализирует локализуемые значения для указанного мета-элемента.
		/// </summary>
		/// <param name="source">Мета-элемент, локализуемые значения которого требуется инициализировать.</param>
		/// <param name="storage">Хранилище ресурсов, которое требуется использовать при инициализации локализуемых значений.</param>
		/// <param name="resourceManagerName">Имя менеджера ресурсов, которое требуется использовать при инициализации локализуемых значений.
		/// Если имя задано, то инициализированные локализуемые значения обязательно будут требовать наличия ресурсов
		/// в случае, если хотя бы одному из них потребуется получить культуроспецифичное значение.</param>
		/// <param name="resourceGroupName">Название группы ресурсов мета-элемента, которое требуется использовать при инициализации локализуемых значений.</param>
		/// <param name="resourceGroupPrefix">Префикс с именем группы ресурсов для мета-элемента.</param>
		private static void InitializeLocalizableValues(IEnumerable<ILocalizableMetaItem> source, IResourceStorage storage,
				string resourceManagerName, string resourceGroupName, string resourceGroupPrefix)
		{
			if (source == null) {
				return;
			}
			// The collection property name becomes part of the group; ConcatIfNotEmpty drops the
			// separator when a part is empty. Example: group "Page" and prefix "Columns" give
			// "Page.Columns", and an item named "Name" gets "Page.Columns.Name".
			string resourceGroupNameWithPrefix = StringUtilities.ConcatIfNotEmpty(resourceGroupName, resourceGroupPrefix, ".");
			foreach (var item in source) {
				// Every item must also implement IMetaItem; the cast throws for one that does not,
				// and a null element throws here as well.
				var metaItem = (IMetaItem)item;
				string resourceSchemeName = StringUtilities.ConcatIfNotEmpty(resourceGroupNameWithPrefix, metaItem.Name, ".");
				item.InitializeLocalizableValues(storage, resourceManagerName, resourceSchemeName);
			}
		}

		/// <summary>
		/// Загружает локализованные значения свойств указанного мета-элемента.
		/// </summary>
		/// <param name="instance">Локализуемый мета-элемент, чьи локализованные свойства необходимо загрузить..</param>
		public static void LoadLocalizableValues(TObject instance)
		{
			// Order is strings, then single children, then collections; each step only reads its
			// own kind, so the order does not change the result.
			foreach (var propertyInfo in _properties) {
				var cultureString = propertyInfo.GetValue(instance);
				cultureString?.LoadCultureValues();
			}

			foreach (var metaItemInfo in _metaItems) {
				var metaItem = metaItemInfo.GetValue(instance);
				metaItem?.LoadLocalizableValues();
			}

			foreach (var metaItemInfo in _metaItemCollections) {
				var metaItems = metaItemInfo.GetValue(instance);
				LoadLocalizableValues(metaItems);
			}
		}

		/// <summary>
		/// Возвращает коллекцию локализуемых значений для указанного мета-элемента.
		/// </summary>
		/// <param name="instance">Мета-элемент, для которого требуется получить локализуемые значения.</param>
		/// <param name="values">Коллекция локализуемых значений для указанного мета-элемента.</param>
		/// <param name="shouldIncludeInherited">Требуется возвращать локализуемые значения родительского объекта.</param>
		public static void GetLocalizableValues(TObject instance, ICollection<LocalizableValue> values, bool shouldIncludeInherited)
		{
			foreach (var propertyInfo in _properties) {
				var cultureString = propertyInfo.GetValue(instance);
				if (cultureString != null){
					// The LocalizableString itself is added, not its text, so callers get the live
					// object.
					values.Add(cultureString);
				}
			}

			foreach (var metaItemInfo in _metaItems) {
				var metaItem = metaItemInfo.GetValue(instance);
				metaItem?.GetLocalizableValues(values, shouldIncludeInherited);
			}

			foreach (var metaItemInfo in _metaItemCollections) {
				var metaItems = metaItemInfo.GetValue(instance);
				GetLocalizableValues(metaItems, values, shouldIncludeInherited);
			}
		}

		/// <summary>
		/// Инициализирует локализуемые значения свойств указанного мета-элемента.
		/// </summary>
		/// <param name="instance">Мета-элемент, локализуемые значения которого необходимо инициализировать</param>
		/// <param name="storage">Хранилище ресурсов, которое требуется использовать при инициализации локализуемых значений.</param>
		/// <param name="resourceManagerName">Имя менеджера ресурсов, которое требуется использовать при инициализации локализуемых значений.
		/// Если имя задано, то инициализированные локализуемые значения обязательно будут требовать наличия ресурсов
		/// в случае, если хотя бы одному из них потребуется получить культуроспецифичное значение.</param>
		/// <param name="resourceGroupName">Название группы ресурсов мета-элемента, которое требуется использовать при инициализации локализуемых значений.</param>
		public static void InitializeLocalizableValues(TObject instance, IResourceStorage storage, string resourceManagerName, string resourceGroupName)
		{
			// Each child's group name is the parent group plus the property name, e.g. "Page" and
			// "Caption" give "Page.Caption"; an empty parent group yields just "Caption".
			string GetResourceGroupName(string prefix) {
				return StringUtilities.ConcatIfNotEmpty(resourceGroupName, prefix, ".");
			}

			foreach (var propertyInfo in _properties) {
				var cultureString = propertyInfo.GetValue(instance);
				// A missing string is created so every localizable string property ends up with
				// resource info; the value is read back so the instance actually stored is the one
				// configured.
				if (cultureString == null) {
					propertyInfo.SetValue(instance, new LocalizableString());
					cultureString = propertyInfo.GetValue(instance);
				}
				cultureString.SetResourceInfo(storage, resourceManagerName, GetResourceGroupName(propertyInfo.Name));
			}

			foreach (var metaItemInfo in _metaItems) {
				var metaItem = metaItemInfo.GetValue(instance);
				// Null child meta-items are left null, unlike string properties, which are
				// created.
				metaItem?.InitializeLocalizableValues(storage, resourceManagerName, GetResourceGroupName(metaItemInfo.Name));
			}

			foreach (var metaItemInfo in _metaItemCollections) {
				var metaItems = metaItemInfo.GetValue(instance);
				InitializeLocalizableValues(metaItems, storage, resourceManagerName, resourceGroupName, metaItemInfo.Name);
			}
		}

		/// <summary>
		/// Копирует локализуемые строки.
		/// </summary>
		/// <param name="source">Источник для копирования локализуемых строк.</param>
		/// <param name="destination">Назначение для копирования локализуемых строк.</param>
		public static void CopyLocalizableStrings(TObject source, TObject destination)
		{
			// Only string properties are copied; child meta-items and collections are not touched.
			// Each copy is a new LocalizableString, so source and destination do not share an
			// instance.
			foreach (var propertyInfo in _properties) {
				var localizableString = propertyInfo.GetValue(source);
				// A null source string leaves the destination's current value in place rather than
				// clearing it.
				if (localizableString != null){
					var localizableStringClone = new LocalizableString(localizableString);
					propertyInfo.SetValue(destination, localizableStringClone);
				}
			}
		}

		/// <summary>
		/// Структура, содержащая информацию о свойстве локализуемого класса.
		/// </summary>
		private struct LocalizablePropertyInfo
		{
			/// <summary>
			/// Конструктор структуры <see cref="T:LocalizablePropertyInfo" />.
			/// </summary>
			/// <param name="name">Имя свойства.</param>
			/// <param name="getValue">Функция, возвращающая значение свойства.</param>
			/// <param name="setValue">Действия, устанавливающее значение свойства.</param>
			public LocalizablePropertyInfo(string name, Func<TObject, LocalizableString> getValue, Action<TObject, LocalizableString> setValue)
			{
				Name = name;
				GetValue = getValue;
				SetValue = setValue;
			}

			/// <summary>
			/// Имя свойства.
			/// </summary>
			public string Name { get; }

			/// <summary>
			/// Функция, возвращающая значение свойства.
			/// </summary>
			public Func<TObject, LocalizableString> GetValue { get; }

			/// <summary>
			/// Функция, устанавливающее значение свойства.
			/// </summary>
			public Action<TObject, LocalizableString> SetValue { get; }

		}

		/// <summary>
		/// Структура, содержащая информацию о дочерних локализуемых мета-элементах локализуемого класса.
		/// </summary>
		private struct LocalizableMetaItemInfo
		{
			/// <summary>
			/// Конструктор структуры <see cref="T:LocalizableMetaItemInfo" />.
			/// </summary>
			/// <param name="name">Имя дочернего локализуемого мета-элемента.</param>
			/// <param name="getValue">Функция, возвращающая значение дочернего локализуемого мета-элемента.</param>
			public LocalizableMetaItemInfo(string name, Func<TObject, ILocalizableMetaItem> getValue)
			{
				Name = name;
				GetValue = getValue;
			}

			/// <summary>
			/// Имя локализуемого дочернего мета-элемента.
			/// </summary>
			public string Name { get; }

			/// <summary>
			/// Функция, возвращающая значение дочернего локализуемого мета-элемента.
			/// </summary>
			public Func<TObject, ILocalizableMetaItem> GetValue { get; }
		}

		/// <summary>
		/// Структура, содержащая информацию о коллекции дочерних локализуемых мета-элементов локализуемого класса.
		/// </summary>
		private struct LocalizableMetaItemInfoCollection
		{
			/// <summary>
			/// Конструктор структуры <see cref="T:LocalizableMetaItemInfoCollection" />.
			/// </summary>
			/// <param name="name">Имя дочернего локализуемого мета-элемента.</param>
			/// <param name="getValue">Функция, возвращающая коллекцию дочерних локализуемых мета-элементов.</param>
			public LocalizableMetaItemInfoCollection(string name, Func<TObject, IEnumerable<ILocalizableMetaItem>> getValue)
			{
				Name = name;
				GetValue = getValue;
			}

			/// <summary>
			/// Имя локализуемого дочернего мета-элемента.
			/// </summary>
			public string Name { get; }

			/// <summary>
			/// Функция, возвращающая коллекцию дочерних локализуемых мета-элементов.
			/// </summary>
			public Func<TObject, IEnumerable<ILocalizableMetaItem>> GetValue { get; }
		}
	}
}
