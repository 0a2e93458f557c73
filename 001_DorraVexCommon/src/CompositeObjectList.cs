namespace DorraVex.Common
{
	using System;
	using System.Collections.Generic;

	#region Class: CompositeObjectList

	/// <summary>
	/// Список объектов из именованных значений.
	/// </summary>
	/// <typeparam name="T">Тип объекта.</typeparam>
	[Serializable]
	public class CompositeObjectList<T> : List<T>, ICompositeObjectList<T> where T : ICompositeObject
	{

		#region Constants: Internal

		internal const string ItemsPropertyName = "Items";

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Создает пустой список.
		/// </summary>
		public CompositeObjectList() {
		}

		/// <summary>
		/// Создает список из объектов.
		/// </summary>
		public CompositeObjectList(IEnumerable<T> items) : base(items) {
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Записывает объекты списка коллекцией Items.
		/// </summary>
		public virtual void Serialize(DataWriter dataWriter) {
			dataWriter.WriteStartCollection(ItemsPropertyName);
			foreach (T item in this) {
				dataWriter.WriteValue(item);
			}
			dataWriter.WriteFinishCollection();
		}

		/// <summary>
		/// Читает объекты списка из коллекции Items.
		/// </summary>
		public virtual void Deserialize(DataReader dataReader) {
			for (string name = dataReader.CurrentName; !string.IsNullOrEmpty(name); name = dataReader.Read()) {
				if (name != ItemsPropertyName) {
					continue;
				}
				while (dataReader.ReadNextCollectionItem()) {
					Add((T)dataReader.GetSerializableObjectValue());
				}
			}
		}

		#endregion

	}

	#endregion

}
