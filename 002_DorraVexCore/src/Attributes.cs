namespace DorraVex.Core
{
	using System.Collections.ObjectModel;
	using DorraVex.Common;
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Linq;

	#region Class: BaseExtraPropertyCollection<TProperty>

	/// <summary>
	/// A collection of extra properties addressed by name. Get* members throw when the name is
	/// missing, while Find*, TryFind* and SafeGet* fall back to a default.
	/// </summary>
	public class BaseExtraPropertyCollection<TProperty> : Collection<TProperty> where TProperty : ExtraProperty
	{

		public TProperty FindByName(string name) {
			foreach (TProperty info in this) {
				// The comparison is ordinal and case-sensitive, and the scan is linear. With
				// duplicate names, the first one added wins.
				if (string.CompareOrdinal(info.Name, name) == 0) {
					return info;
				}
			}
			return default(TProperty);
		}

		public TProperty GetByName(string name) {
			// Unlike FindByName, this rejects a null or empty name and throws
			// ItemNotFoundException when nothing matches.
			ValidateUtilities.CheckArgumentNullOrEmpty(name, "name");
			var info = FindByName(name);
			if (info != null) {
				return info;
			}
			throw new ItemNotFoundException(
				new LocalizableString("DorraVex.Core", "Common.Exception.ItemByNameNotFound"), name);
		}

		public T GetValueByName<T>(string extraPropertyName, T defValue) {
			return GetByName(extraPropertyName).GetValue(defValue);
		}

		public T FindValueByName<T>(string extraPropertyName, T defValue) {
			var info = FindByName(extraPropertyName);
			return info == null ? defValue : info.GetValue(defValue);
		}

		/// <summary>
		/// Returns false with default(TValue) when the name is missing. Otherwise the property's
		/// own TryFindValue decides the result.
		/// </summary>
		public bool TryFindValueByName<TValue>(string name, out TValue value) {
			var info = FindByName(name);
			var defValue = default(TValue);
			if (info == null) {
				value = defValue;
				return false;
			}
			return info.TryFindValue(defValue, out value);
		}

		public T GetValueByName<T>(string extraPropertyName) {
			return GetByName(extraPropertyName).GetValue<T>();
		}

		public object GetValueByName(string extraPropertyName) {
			return GetByName(extraPropertyName).Value;
		}

		public void SetValueByName(string name, object value) {
			GetByName(name).Value = value;
		}

		public void SetValues<T>(IDictionary<string, T> values) {
			ValidateUtilities.CheckArgumentNull(values, "values");
			// Values are assigned one at a time. An unknown name throws, and any values assigned
			// before it stay set.
			values.ForEach(nameValue => {
				SetValueByName(nameValue.Key, nameValue.Value);
			});
		}

		public void ParseObject(object parsingObject) {
			ValidateUtilities.CheckArgumentNull(parsingObject, "parsingObject");
			foreach (var propertyInfo in this) {
				// Every property in the collection is overwritten from the same-named property of
				// the given object.
				propertyInfo.Value = ReflectionUtilities.GetPropertyValue(parsingObject, propertyInfo.Name);
			}
		}

		public T SafeGetExtraPropertyValue<T>(string name) {
			return SafeGetExtraPropertyValue(name, default(T));
		}

		/// <summary>
		/// Возвращает <see cref="ExtraProperty.GetValue{T}()">Значение окружения</see> свойства со указанным именем <paramref name="name"/>,
		/// либо указанное значение по умолчанию, если свойство с указанным именем не определено, или не удается выполнить приведение
		/// к указанному типу.
		/// </summary>
		/// <typeparam name="T">Тип свойства даншка.</typeparam>
		/// <param name="name">Имя свойства <see cref="ExtraProperty">дополнительного свойства данных</see>.</param>
		/// <param name="defaultValue">Значение по-умолчанию, которое будет возвращено, если свойство с указанным именем
		/// <paramref name="name"/> не найдено, или его
		/// <see cref="ExtraProperty.GetValue{T}()">Значение окружения</see> не возможно привести к указанному типу
		/// <typeparamref name="T"/>.</param>
		/// <returns>Если <see cref="BaseExtraPropertyCollection{TProperty}">Коллекция дополнительных свойств</see> содержит дополнительное
		/// свойство данных с указанным именем <paramref name="name"/>, и его
		/// <see cref="ExtraProperty.GetValue{T}()">Значение окружения</see> возможно привести к указанному типу
		/// <typeparamref name="T"/>, то функция вернет
		/// <see cref="ExtraProperty.GetValue{T}()">Значение окружения</see>, иначе вернет значение по
		/// умолчанию <paramref name="defaultValue"/>.</returns>
		/// <remarks>Если возникнет исключительная ситуация при выполнении операции приведения
		/// <see cref="ExtraProperty.GetValue{T}()">Значения окружения</see> к указанному типу <typeparamref name="T"/>,
		/// исключительная ситуация не будет обработана, и будет проброшена далее по цепочке вызывающих методов.</remarks>
		public T SafeGetExtraPropertyValue<T>(string name, T defaultValue) {
			var value = (ExtraProperty)FindByName(name);
			return value == null ? defaultValue : value.GetValue(defaultValue);
		}

		public bool Contains(string name) {
			return FindByName(name) != null;
		}

	}

	#endregion

	#region Class: BasePropertyResolver<TProperty>

	/// <summary>
	/// Builds extra properties from a type's public properties whose MetaTypePropertyAttribute the
	/// subclass accepts. The filtered list is cached per type.
	/// </summary>
	public abstract class BasePropertyResolver<TProperty> where TProperty : ExtraProperty
	{

		#region Static fields & properties

		/// <summary>
		/// A static field in a generic class exists once per TProperty. Resolver subclasses with
		/// the same TProperty share these entries, so the first one to resolve a type decides its
		/// filtered list.
		/// </summary>
		private static readonly ConcurrentDictionary<Type, ExtraPropertyInfo[]> _propertyInfos =
			new ConcurrentDictionary<Type, ExtraPropertyInfo[]>();

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Создает экземпляр специфичного дочернего класса <typeparamref name="TProperty"/>, содержащего схему 
		/// значения свойства объекта. Схема значения определяется согласно указанному имени <paramref name="name"/>
		/// и типу <paramref name="propertyType"/>.
		/// </summary>
		/// <param name="name">Имя свойства объекта.</param>
		/// <param name="propertyType">Тип свойства объекта.</param>
		/// <returns>Экземпляр специфичного дочернего класса <typeparamref name="TProperty"/> для свойства объекта со указанными именем <paramref name="name"/> и типом
		/// <paramref name="propertyType"/>.</returns>
		protected abstract TProperty CreateProperty(string name, Type propertyType);

		protected abstract bool CheckPropertyAttribute(MetaTypePropertyAttribute propertyAttribute);

		private ExtraPropertyInfo[] FilterProperties(IEnumerable<ExtraPropertyInfo> propertyInfos) {
			return
				propertyInfos.Where(info => info.MetaTypeAttribute != null && CheckPropertyAttribute(info.MetaTypeAttribute))
				.ToArray();
		}

		protected virtual bool TryGetPropertyInfosFromStorage(Type key, out ExtraPropertyInfo[] propertyInfos) {
			return _propertyInfos.TryGetValue(key, out propertyInfos);
		}

		protected virtual void SetPropertyInfosToStorage(Type key, ExtraPropertyInfo[] propertyInfos) {
			_propertyInfos[key] = propertyInfos;
		}

		protected virtual TProperty CreateProperty(ExtraPropertyInfo info) {
			TProperty result = CreateProperty(info.PropertyInfo.Name, info.PropertyInfo.PropertyType);
			result.PropertyInfo = info.PropertyInfo;
			if (GlobalAppSettings.FeatureUseDefValueInitializationForExtraProperty) {
				var defValue = info.MetaTypeAttribute?.DefValue;
				// The attribute default is used only when it is an instance of the property's
				// Type. For example, an int default on a string property is ignored.
				if (defValue != null && result.Type.IsInstanceOfType(defValue)) {
					result.Value = defValue;
				}
			}
			return result;
		}

		protected virtual ExtraPropertyInfo[] GetProperties(Type sourceType) {
			// Type.GetProperties() returns public instance and static properties.
			return sourceType.GetProperties().Select(s => new ExtraPropertyInfo(s)).ToArray();
		}

		#endregion

		#region Methods: Public

		public void ResolveProperties(Type sourceType, Collection<TProperty> extraProperties) {
			ValidateUtilities.CheckArgumentNull(sourceType, "sourceType");
			ValidateUtilities.CheckArgumentNull(extraProperties, "extraProperties");
			ExtraPropertyInfo[] swapPropertyInfos;
			// Concurrent first calls for one type may both scan it. Both store equal lists.
			if (!TryGetPropertyInfosFromStorage(sourceType, out swapPropertyInfos)) {
				swapPropertyInfos = GetProperties(sourceType);
				ExtraPropertyInfo[] resolvedProperties = FilterProperties(swapPropertyInfos);
				extraProperties.AddRange(resolvedProperties.Select(CreateProperty));
				// A type with no matching properties is cached as null. TryGetValue then succeeds,
				// and later calls add nothing without scanning again.
				SetPropertyInfosToStorage(sourceType, resolvedProperties.Length != 0
							? resolvedProperties.ToArray()
							: null);
			} else if (swapPropertyInfos != null) {
				// New TProperty instances are created on every call, so separate collections never
				// share property objects.
				extraProperties.AddRange(swapPropertyInfos.Select(CreateProperty));
			}
		}
		#endregion

	}

	#endregion

}
