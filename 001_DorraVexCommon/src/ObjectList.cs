namespace DorraVex.Common
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	#region Class: ObjectList

	/// <summary>
	/// Создание списков значений <see cref="ObjectList{T}"/>.
	/// </summary>
	public static class ObjectList
	{

		#region Methods: Public

		/// <summary>
		/// Создает пустой список значений заданного типа.
		/// </summary>
		/// <param name="itemType">Тип значений.</param>
		public static IObjectList Create(Type itemType) {
			return (IObjectList)Activator.CreateInstance(typeof(ObjectList<>).MakeGenericType(itemType));
		}

		/// <summary>
		/// Создает список из значений; тип списка - общий тип значений, иначе <see cref="object"/>.
		/// </summary>
		/// <param name="items">Значения.</param>
		public static IObjectList Create(IEnumerable<object> items) {
			List<object> values = items.ToList();
			List<Type> types = values.Where(value => value != null).Select(value => value.GetType()).Distinct().ToList();
			Type itemType = types.Count == 1 ? types[0] : typeof(object);
			IObjectList list = Create(itemType);
			foreach (object value in values) {
				list.Add(value);
			}
			return list;
		}

		#endregion

	}

	#endregion

}
