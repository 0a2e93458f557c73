namespace DorraVex.Common
{
	using System;
	using System.Collections.Generic;

	#region Class: ObjectList

	/// <summary>
	/// Список значений одного типа.
	/// </summary>
	/// <typeparam name="T">Тип значений.</typeparam>
	[Serializable]
	public class ObjectList<T> : List<T>, IObjectList
	{

		#region Constructors: Public

		/// <summary>
		/// Создает пустой список.
		/// </summary>
		public ObjectList() {
		}

		/// <summary>
		/// Создает список из значений.
		/// </summary>
		public ObjectList(IEnumerable<T> items) : base(items) {
		}

		#endregion

		#region Properties: Public

		/// <inheritdoc />
		public Type ItemType => typeof(T);

		#endregion

		#region Methods: Public

		/// <summary>
		/// Записывает значения списка коллекцией Items.
		/// </summary>
		public virtual void Serialize(DataWriter dataWriter) {
			dataWriter.WriteStartCollection(CompositeObjectList<CompositeObject>.ItemsPropertyName);
			foreach (T item in this) {
				dataWriter.WriteValue(item);
			}
			dataWriter.WriteFinishCollection();
		}

		/// <summary>
		/// Читает значения списка из коллекции Items.
		/// </summary>
		public virtual void Deserialize(DataReader dataReader) {
			for (string name = dataReader.CurrentName; !string.IsNullOrEmpty(name); name = dataReader.Read()) {
				if (name != CompositeObjectList<CompositeObject>.ItemsPropertyName) {
					continue;
				}
				while (dataReader.ReadNextCollectionItem()) {
					Add(typeof(ISerializableObject).IsAssignableFrom(typeof(T)) || typeof(T) == typeof(object)
						? (T)dataReader.GetSerializableObjectValue()
						: dataReader.GetValue<T>());
				}
			}
		}

		#endregion

	}

	#endregion

}
